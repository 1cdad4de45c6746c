/*
 * Acts as a scene-wide singleton catalogue of music, interface and gameplay audio assigned in the
 * inspector, plus two lookups. GetVoiceLine picks an intro voice clip by index and language, and
 * GetQmorphosTracksById picks a set of three phase clips for an id, falling back to a shared
 * entry.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class SoundsStorage : SingletonMonoBehaviour<SoundsStorage>
    {        
        public QmorphosTracks[] QTracks;

        public AudioClip MainMenuOst1;
        public AudioClip EndgameMusic;
        public AudioClip GameOverMusic;
        public AudioClip IntroMusic;
        public AudioClip SpaceModeMusic;
        
        public AudioClip EffectReceived;
        public AudioClip ButtonClick;
        public AudioClip EquipWeapon;
        public AudioClip TakeItem;
        public AudioClip EmptyAttack;
        public AudioClip PortalIn;
        public AudioClip PortalOut;
        public AudioClip OpenTheDoor;
        public AudioClip CloseTheDoor;
        public AudioClip BlockTheDoor;
        public AudioClip DoorFailOpen;
        public AudioClip DoorDestroyed;
        public AudioClip ElevatorBroken;
        public AudioClip UseMedkit;
        public AudioClip Repair;        
        public AudioClip ItemHover;        
        public AudioClip CritClip;
        public AudioClip AmmoReceived;        
        public AudioClip SearchCorpse;
        public AudioClip EatSound;
        public AudioClip DrinkSound;
        public AudioClip ReceveWoundFeedback;        
        public AudioClip FiremodeSwitch;
        public AudioClip WeaponRepairTotalFailure;
        public AudioClip DeployTurret;
      

        /// <summary>
        /// Parallel per-language arrays read with the same bubble index in GetVoiceLine; the index
        /// is used directly, so each array needs an entry at every index a caller passes.
        /// </summary>
        public AudioClip[] IntroVoiceRu;
        public AudioClip[] IntroVoiceEn;

        public SoundBank BrokenLampSoundBank;
        public SoundBank EccolapseSoundBank;
        public AudioClip Amputation;
        
        public SoundBank SpaceToOrbit;
        public SoundBank OrbitToSpace;

        public SoundBank MagnumEngineSound;
        public AudioClip DeathDemonLaugh;

        public SoundBank NewsDepartmentCreateMission;
        public SoundBank TrainingCenterOpen;
        public SoundBank TradeShuttleOpen;
        public SoundBank StartItemProduction;
        public SoundBank HyperwaveScannerScan;
        public SoundBank CallAutonomousCapsule;
        public SoundBank MagnumMinorUpgrade;
        public SoundBank MagnumMajorUpgrade;
        public SoundBank RecycleStart;
        public SoundBank MagnumStartClassProject;
        public SoundBank MagnumStartMercProject;
        public SoundBank GenomeDepartmentForceClone;
        public SoundBank MagnumStartWeaponProject;
        public SoundBank MagnumStartArmorProject;
        public SoundBank TutorialExplosion1;
        public SoundBank TutorialExplosion2;
        public SoundBank TutorialExplosion3;
        public SoundBank SkullApply;
        public SoundBank SkullCancel;
        public SoundBank SkullUsage;
        public SoundBank JamIsDown;
        public SoundBank LightsOn;
        public SoundBank RockShaking;

        /// <summary>
        /// Only Russian selects the Ru array and every other language value reads the En array,
        /// e.g. bubble 2 in any non-Russian language returns IntroVoiceEn[2].
        /// </summary>
        public AudioClip GetVoiceLine(int bubbleIndex, Localization.Lang lang)            
        {
            if (lang == Localization.Lang.Russian)
            {
                return IntroVoiceRu[bubbleIndex];
            }            
            return IntroVoiceEn[bubbleIndex];
        }

        /// <summary>
        /// Returns the first entry whose id matches ignoring case, so "Alpha" finds an entry stored
        /// as "alpha"; with no match it returns the first entry with id "common", and if that is
        /// absent too, a default struct whose id and three clips are all null.
        /// </summary>
        public QmorphosTracks GetQmorphosTracksById(string bramfaturaId)
        {
            foreach (var track in QTracks)
            {
                if (string.Equals(track.bramfaturaId, bramfaturaId, System.StringComparison.OrdinalIgnoreCase))
                {
                    return track;
                }
            }

            // This second pass runs only when no id matched, so an explicit entry wins over the
            // common fallback even when common comes earlier in the array.
            foreach (var track in QTracks)
            {
                if (string.Equals(track.bramfaturaId, "common", System.StringComparison.OrdinalIgnoreCase))
                {
                    return track;
                }
            }
            return new QmorphosTracks();
        }

        /// <summary>
        /// Serializable so the QTracks array can be edited in the inspector; because it is a
        /// struct, each returned value is a copy of the array element.
        /// </summary>
        [System.Serializable] public struct QmorphosTracks
        {
            public string bramfaturaId;
            public AudioClip Phase1;
            public AudioClip Phase2;
            public AudioClip Phase3;
        }
    }
}
