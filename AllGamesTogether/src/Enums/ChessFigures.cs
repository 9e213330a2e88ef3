namespace AllGames_Together
{
    /// <summary>
    /// The chess figures; None marks that no promotion was chosen.
    /// </summary>
    public enum ChessFigures { None, Bauer, Turm, Laufer, Pferd, Dame, Konig }
}
