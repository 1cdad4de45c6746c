namespace MELLAFEN
{
    /// <summary>
    /// State of a ray walked cell by cell from StartPosition toward TargetPosition. CurrentX and
    /// CurrentY are the exact point (cell centres at +0.5), moved by DeltaX and DeltaY each step;
    /// VisionRayMath creates and steps it.
    /// </summary>
    public struct VisionRay
    {
        public CellPosition StartPosition;
        public CellPosition TargetPosition;
        public CellPosition PreviousPosition;
        public CellPosition CurrentPosition;

        public double CurrentX;
        public double CurrentY;
        public double DeltaX;
        public double DeltaY;

        public int XDirection;
        public int YDirection;

        public int StepCount;
        public int TotalSteps;

        /// <summary>
        /// An overshooting ray goes on past its target instead of completing there.
        /// </summary>
        public bool IsOvershooting;
        public bool IsCompleted;
    }
}
