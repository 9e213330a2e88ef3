using System.Threading.Tasks;
using AllGames_Together.Models;

namespace AllGames_Together.Interfaces
{
    /// <summary>
    /// What the screen that shows a game can ask of its scene.
    /// </summary>
    public interface IScene
    {
        Task Confirm();

        Task Back();

        Task Refresh(CocosGame cocosGame, bool animate);

        Task Redo();

        void PauseGame();

        void ResumeGame();
    }
}
