using System.Threading.Tasks;

namespace AllGames_Together.Interfaces
{
    /// <summary>
    /// The screen that shows a game, as its scene calls it.
    /// </summary>
    public interface IGameActivty
    {
        void Vibrate();

        void ShowConfirmButton(bool show);

        void ShowStatusText(string text);

        /// <summary>
        /// Saves the game after a confirmed turn and carries it on.
        /// </summary>
        Task TrySafeGame();
    }
}
