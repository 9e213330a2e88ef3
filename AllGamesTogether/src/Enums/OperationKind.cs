namespace AllGames_Together
{
    /// <summary>
    /// The kinds of operation on a game.
    /// </summary>
    public enum OperationKind { UpdateAppVersion }
}
