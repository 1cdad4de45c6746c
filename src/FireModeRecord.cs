/*
 * Config table row with a fire mode's numbers: ammo per shot, cast count, accuracy, damage
 * multiplier, scatter and shot delay.
 */
namespace MELLAFEN
{
	public class FireModeRecord : ConfigTableRecord
	{
		public int AmmoPerShot { get; set; }
		public int WeaponCastsCount { get; set; }
		public bool RequiredAllAmmoToShot { get; set; }
		public float Accuracy { get; set; }
		public float DamageMult { get; set; }
		public float ScatterAngle { get; set; }
		public float DelayInSecsBetweenShots { get; set; }

		/// <summary>
		/// Direct cast: this throws if the content descriptor is some other type.
		/// </summary>
		public FireModeDescriptor FireModeView => (FireModeDescriptor)this.ContentDescriptor;
	}
}
