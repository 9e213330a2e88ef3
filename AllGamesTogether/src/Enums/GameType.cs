namespace AllGames_Together
{
    /// <summary>
    /// The kinds of game; a stored turn names its kind.
    /// </summary>
    public enum GameType { Chess }
}
