namespace AllGamesLib.Enums
{
    /// <summary>
    /// MultiplayerVariant describes how the game is played with multiple players
    /// </summary>

    public enum MultiplayerVariant { None, Local, Online}
}
