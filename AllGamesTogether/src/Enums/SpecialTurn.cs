namespace AllGames_Together
{
    /// <summary>
    /// What a turn means beside its move: nothing, the mover's win or a draw.
    /// </summary>
    public enum SpecialTurn { None, Win, AcceptEven }
}
