/*
 * Descriptor asset for weapons holding view data: a prefab, a texture, an override-ammo icon,
 * muzzles, the hand grip (BareHands by default), a reach duration and an overlay flag. Each sound
 * category is stored as an array of banks rather than a single bank.
 */
using UnityEngine;

namespace MELLAFEN
{
	[CreateAssetMenu(fileName = "New Weapon", menuName = "Data/Descriptors/Weapon")]
	public class WeaponDescriptor : ItemContentDescriptor
	{
		[SerializeField] private GameObject   _prefab;
		[SerializeField] private Texture      _texture;
		[SerializeField] private Sprite       _overrideAmmoIcon;

		[SerializeField] private SoundBank[] _attackSoundBanks;
		[SerializeField] private SoundBank[] _reloadSoundBanks;
		[SerializeField] private SoundBank[] _dryShotSoundBanks;
		[SerializeField] private SoundBank[] _failedAttackSoundBanks;

		[Tooltip("префаб вспышки от выстрела")]
		[SerializeField] private Muzzle[]    _muzzles;
		
		[Tooltip("тип хвата")]
		[SerializeField] 
		private HandsGrip _grip = HandsGrip.BareHands; 
		[SerializeField] private float _visualReachCellDuration;
		[SerializeField] private bool _hasHFGOverlay;

		public GameObject Prefab => _prefab;
		public Texture      Texture       => _texture;
		public Sprite       OverrideAmmoIcon => _overrideAmmoIcon;

		/// <summary>
		/// Every read of these properties calls SoundBank.GetRandomSoundBank on the matching array
		/// instead of returning a stored choice.
		/// </summary>
		public SoundBank RandomAttackSoundBank => SoundBank.GetRandomSoundBank(_attackSoundBanks);
		public SoundBank RandomReloadSoundBank => SoundBank.GetRandomSoundBank(_reloadSoundBanks);
		public SoundBank RandomDryShotSoundBank => SoundBank.GetRandomSoundBank(_dryShotSoundBanks);
		public SoundBank RandomFailedAttackSoundBank => SoundBank.GetRandomSoundBank(_failedAttackSoundBanks);

		public Muzzle[] Muzzles => _muzzles;
		public HandsGrip Grip => _grip;
		public float VisualReachCellDuration => _visualReachCellDuration;
		public bool HasHFGOVerlay => _hasHFGOverlay;
	}
}
