namespace AllGames_Together
{
    /// <summary>
    /// The step of a chess turn that the player is at.
    /// </summary>
    public enum OneChessTurn { Select, Move, Choose, Confirm }
}
