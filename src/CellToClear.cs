/*
 * Pairs a cell position with a timer that Decrease lowers by the elapsed time.
 */
namespace MELLAFEN
{
    public struct CellToClear
    {
        public float timeToClear;
        public float duration;
        public CellPosition position;

        public void Decrease(float dt)
        {
            timeToClear -= dt;
        }
    }
}
