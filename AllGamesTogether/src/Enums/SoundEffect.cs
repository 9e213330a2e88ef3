namespace AllGames_Together
{
    /// <summary>
    /// The sound effects; each name is the name of its audio asset.
    /// </summary>
    public enum SoundEffect { drop, won }
}
