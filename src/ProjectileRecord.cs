/*
 * Config table row with a projectile's speed and blood decal flag.
 */
namespace MELLAFEN
{
    public class ProjectileRecord : ConfigTableRecord
    {
        public float Speed { get; set; }
        public bool MakeBloodDecals { get; set; }
    }
}
