/*
 * Saved state of one burning cell; ShowAt is not saved.
 */
namespace MELLAFEN
{
    public class FireInCell
    {
        [Save]
        public EFireType type;
        [Save]
        public int duration;
        [Save]
        public CellPosition pos;

        [Save]
        public bool isPlayerFire;
        
        public float ShowAt;
    }
}
