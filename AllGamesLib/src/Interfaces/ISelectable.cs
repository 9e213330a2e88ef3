namespace AllGamesLib.Interfaces
{
    /// <summary>
    /// An item that can be selected in a list.
    /// </summary>
    public interface ISelectable
    {
        bool IsSelected { get; set; }
    }
}
