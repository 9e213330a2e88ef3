namespace AllGames_Together
{
    /// <summary>
    /// How a game stands after a move: still playable, won by the mover or even.
    /// </summary>
    public enum CocosGameStatus { Playable, Won, Even }
}
