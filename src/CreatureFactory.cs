/*
 * Builds monsters, players, their 3D views and AI behaviours, and keeps Addressables handles so
 * they can be released together. Each creature starts as an empty GameObject with a Monster or
 * Player component that is passed to _state.Resolve. The fuller overloads then apply creature
 * data, attach a Creature3dView built from an actor record and set the look angle and map
 * position; for monsters they also attach an AI behaviour and a HUD bar. Awake registers
 * LoadFromJSON activators so that loaded Player, Monster and AiBehaviour objects are created by
 * the bare creation methods here.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace MELLAFEN
{
    [RegisterInState]
    public class CreatureFactory : SingletonMonoBehaviour<CreatureFactory>
    {
        /// <summary>
        /// Filled by RegisterBundleHandleToRelease and emptied by ReleaseAllAssets.
        /// </summary>
        private readonly List<AsyncOperationHandle> _assetsToRelease = new List<AsyncOperationHandle>();
        
        [SerializeField] private Creature3dView _creature3dViewPrefab;
        [SerializeField] private GameObject _playerLightPrefab;
        [InjectState] private readonly State _state;

        public AiBehaviour CreateBehaviour()
        {
            AiBehaviour aiBehaviour = new AiBehaviour();
            _state.Resolve(aiBehaviour);
            return aiBehaviour;
        }

        /// <summary>
        /// The new behaviour is resolved first and given a maneuver machine from AIFactory, and
        /// only then is it configured by AiBehaviourSystem with the creature, map obstacle and grid
        /// services from _state.
        /// </summary>
        public AiBehaviour CreateBehaviour(Monster controller, string aiPresetId)
        {
            AiBehaviour aiBehaviour = new AiBehaviour(controller, aiPresetId);
            _state.Resolve(aiBehaviour);
            aiBehaviour.CreateAiManeuverMachine(_state.Get<AIFactory>());
            AiBehaviourSystem.ConfigureBehaviour(controller, aiBehaviour, 
                _state.Get<AIFactory>(), _state.Get<Creatures>(), _state.Get<MapObstacles>(), _state.Get<MapGrid>());
            return aiBehaviour;
        }

        public AIVision CreateAIVision(AiBehaviour aiBehaviour)
        {
            AIVision aiVision = new AIVision(aiBehaviour);
            _state.Resolve(aiVision);
            return aiVision;
        }

        public Monster CreateMonster()
        {
            Monster monster = new GameObject().AddComponent<Monster>();
            _state.Resolve(monster);
            return monster;
        }

        /// <summary>
        /// Generates fresh creature data for a mob class and applies the optional overrides:
        /// skinIndex -1 and an empty hairType or hairColor keep the generated look. A random look
        /// direction other than centre is always chosen. The 3D view is built from the data after
        /// the overrides, and the difficulty damage multiplier is written to the data object after
        /// ConfigureData is called.
        /// </summary>
        public Monster CreateMonsterFromMobClass(Difficulty difficulty, string mobClassId, CellPosition position, int groupIndex = -1, bool isLeader = false, string specificBodyTypeId = null, int skinIndex = -1, string hairType = "", string hairColor = "", string factionId = "")
        {
            Monster monster = CreateMonster();
            MobClassRecord mobClassRecord = Data.MobClasses.GetRecord(mobClassId, true);
            CreatureData monsterCreatureData = CreatureSystem.GenerateMonster(difficulty, mobClassId, factionId, specificBodyTypeId, false);
            if (skinIndex != -1)
                monsterCreatureData.SkinIndex = skinIndex;
            if (!string.IsNullOrEmpty(hairType))
                monsterCreatureData.HairType = hairType;
            if (!string.IsNullOrEmpty(hairColor))
                monsterCreatureData.HairColorHex = hairColor;
            monsterCreatureData.LookDirection = CellPosition.RandomDirectionWithoutCenter();
            monster.ConfigureData(monsterCreatureData);
            monster.Configure3dView(CreateCreature3dView(monster.transform, monsterCreatureData.ActorId, monsterCreatureData.SkinIndex, monsterCreatureData.HairType, monsterCreatureData.HairColorHex));
            monster.ConfigureAIGroup(groupIndex, isLeader);
            monsterCreatureData.BaseOverallDmgMult = _state.Get<Difficulty>().Preset.EnemyDamageMult;
            
            CreatureSystem.UpdateLookAngle(monster);
            CreatureSystem.UpdatePosition(_state.Get<MapRenderer>(), monster, position, true);
            // The AI preset comes from the mob class record, not from the generated data.
            monster.ConfigureBehaviour(CreateBehaviour(monster, mobClassRecord.AiPresetId));

            UI.Get<DungeonHudScreen>().TrackMonsterBar(monster);

            return monster;
        }

        /// <summary>
        /// Builds a monster from existing data without the look overrides, AI group setup or damage
        /// multiplier that CreateMonsterFromMobClass applies; here the behaviour is attached before
        /// the look angle and position are set.
        /// </summary>
        public Monster CreateMonster(CreatureData creatureData)
        {
            Monster monster = CreateMonster();
            MobClassRecord mobClassRecord = Data.MobClasses.GetRecord(creatureData.MobClassId, true);
            monster.ConfigureData(creatureData);
            monster.Configure3dView(CreateCreature3dView(monster.transform, creatureData.ActorId, creatureData.SkinIndex, creatureData.HairType, creatureData.HairColorHex));
            monster.ConfigureBehaviour(CreateBehaviour(monster, mobClassRecord.AiPresetId));

            CreatureSystem.UpdateLookAngle(monster);
            CreatureSystem.UpdatePosition(_state.Get<MapRenderer>(), monster, creatureData.Position, true);
            
            UI.Get<DungeonHudScreen>().TrackMonsterBar(monster);

            return monster;
        }

        /// <summary>
        /// Each player gets its own light instance, parented with worldPositionStays false so the
        /// prefab's local offset is kept relative to the player.
        /// </summary>
        public Player CreatePlayer()
        {
            GameObject playerGo = new GameObject();
            Player player = playerGo.AddComponent<Player>();
            GameObject playerLightGo = Instantiate(_playerLightPrefab);
            playerLightGo.transform.SetParent(playerGo.transform, false);
            _state.Resolve(player);
            return player;
        }

        public Player CreatePlayer(Mercenary mercenary, MercenaryProfileRecord profileRecord, CellPosition position)
        {
            Player player = CreatePlayer();
            player.ConfigureMercenary(mercenary);

            player.CreatureData.CreatureAlliance = CreatureAlliance.PlayerAlliance;
            player.CreatureData.LocalizationId = mercenary.ProfileId;

            // Movement state is read from the mercenary's creature data before the view and
            // position calls and assigned back to the player after Configure3dView, so the player
            // ends up with the mercenary's value whatever those calls set.
            var movementState = player.Mercenary.CreatureData.MovementState;
            // The actor id comes from the profile record, while skin and hair come from the
            // creature data set up by ConfigureMercenary.
            Creature3dView view = CreateCreature3dView(player.transform, profileRecord.ActorId, player.CreatureData.SkinIndex, player.CreatureData.HairType, player.CreatureData.HairColorHex);
            CreatureSystem.UpdateLookAngle(player);
            CreatureSystem.UpdatePosition(_state.Get<MapRenderer>(), player, position, true);
            player.Configure3dView(view);
            player.MovementState = movementState;

            return player;
        }

        /// <summary>
        /// Logs and returns null if the actor id is unknown. Every CreatureAnimation on the new
        /// view is resolved and bound to rootMotionBone and the view transform before Init, and the
        /// view sits at local zero under rootMotionBone. Init always receives true as its last
        /// argument, the value ConfigureCreature3dView exposes as firstInit.
        /// </summary>
        public Creature3dView CreateCreature3dView(Transform rootMotionBone, string actorId, int skinIndex = 0, string hairType = "", string hairColor = "", bool isCorpse = false, bool uiShader = false)
        {
            var actor = Data.Actors.GetRecord(actorId, true);
            if (actor == null)
            {
                Debug.LogError("Failed to create Creature3dView, actor " + actorId + " not found.");
                return null;
            }
            var descriptor = actor.ContentDescriptor as ActorDescriptor;
            Creature3dView instance = Instantiate(_creature3dViewPrefab, rootMotionBone, false);
            Creature3dView component = instance.GetComponent<Creature3dView>();
            foreach (CreatureAnimation creatureAnimation in instance.GetComponents<CreatureAnimation>())
            {
                _state.Resolve(creatureAnimation);
                creatureAnimation.ConfigureBones(rootMotionBone, instance.transform);
            }
            instance.transform.localPosition = new Vector3(0f, 0f, 0f);
            component.Init(descriptor, skinIndex, hairType, hairColor, isCorpse, uiShader, true);
            return instance;
        }

        /// <summary>
        /// Does the same setup as CreateCreature3dView on an existing view, without instantiating
        /// or moving it, and lets the caller choose firstInit; an unknown actor id leaves the view
        /// untouched.
        /// </summary>
        public void ConfigureCreature3dView(Creature3dView creature3DView, Transform rootMotionBone, string actorId, int skinIndex = 0, string hairType = "", string hairColor = "", bool isCorpse = false, bool uiShader = false, bool firstInit = true)
        {
            var actor = Data.Actors.GetRecord(actorId, true);
            if (actor == null)
            {
                Debug.LogError("Failed to create Creature3dView, actor " + actorId + " not found.");
                return;
            }
            var descriptor = actor.ContentDescriptor as ActorDescriptor;
            foreach (CreatureAnimation creatureAnimation in creature3DView.GetComponents<CreatureAnimation>())
            {
                _state.Resolve(creatureAnimation);
                creatureAnimation.ConfigureBones(rootMotionBone, creature3DView.transform);
            }
            creature3DView.Init(descriptor, skinIndex, hairType, hairColor, isCorpse, uiShader, firstInit);
        }
        
        /// <summary>
        /// Static entry point for code that has no factory reference; if no instance exists the
        /// handle is only logged, not tracked, so ReleaseAllAssets never releases it.
        /// </summary>
        public static void RegisterBundleHandleToRelease(AsyncOperationHandle handle)
        {
            if (CreatureFactory.Instance != null) 
                CreatureFactory.Instance.RegisterAsset(handle);
            else
                Debug.LogError("Failed register asset to unload, creature factory is null. Handle is " + handle.ToString());
        }
        
        private void RegisterAsset(AsyncOperationHandle handle)
        {
            _assetsToRelease.Add(handle);
        }

        public void ReleaseAllAssets()
        {
            // Walks backwards so RemoveAt never shifts an entry not yet visited; handles that are
            // no longer valid are dropped without calling Addressables.Release.
            for (var i = _assetsToRelease.Count - 1; i >= 0; i--)
            {
                AsyncOperationHandle handle = _assetsToRelease[i];
                _assetsToRelease.RemoveAt(i);

                if (handle.IsValid())
                    Addressables.Release(handle);
            }

            _assetsToRelease.Clear();
        }

        protected override void Awake()
        {
            base.Awake();
            // Each activator ignores the requested type and JSON node and returns a bare, resolved
            // creature or behaviour.
            LoadFromJSON.AddCustomActivator(typeof(Player), (t, n) => CreatePlayer());
            LoadFromJSON.AddCustomActivator(typeof(Monster), (t, n) => CreateMonster());
            LoadFromJSON.AddCustomActivator(typeof(AiBehaviour), (t, n) => CreateBehaviour());
        }
    }
}
