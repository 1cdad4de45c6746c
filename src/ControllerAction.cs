namespace MELLAFEN
{
    /// <summary>
    /// Gamepad inputs a game key can be bound to. Each value is the id of the controller action
    /// read from the input player (GetButton/GetAxis); None means not bound.
    /// </summary>
    public enum ControllerAction
    {
        None,
        LeftStickXPos,
        LeftStickXNeg,
        LeftStickYPos,
        LeftStickYNeg,
        RightStickXPos,
        RightStickXNeg,
        RightStickYPos,
        RightStickYNeg,
        ActionBottomRow1,
        ActionBottomRow2,
        ActionBottomRow3,
        ActionTopRow1,
        ActionTopRow2,
        ActionTopRow3,
        LeftShoulder1,
        LeftShoulder2,
        RightShoulder1,
        RightShoulder2,
        Center1,
        Center2,
        Center3,
        LeftStickButton,
        RightStickButton,
        DPadUp,
        DPadRight,
        DPadDown,
        DPadLeft
    }
}
