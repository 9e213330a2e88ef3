using System.Threading.Tasks;
using AllGames_Together.Models;
using AllGamesLib;
using AllGamesLib.Enums;
using CocosSharp;

namespace AllGames_Together.Cocos
{
    /// <summary>
    /// The layer a game is played on.
    /// </summary>
    internal abstract class OneLayer : CCLayer
    {
        internal OneScene OneScene { get; set; }

        protected CCSpriteSheet SpriteSheet { get; set; }

        protected CCSize WindowSize { get; set; }

        internal abstract Task Confirm();

        internal abstract bool Unconfirmed { get; }

        /// <summary>
        /// True while a move waits for confirmation and can be undone.
        /// </summary>
        internal virtual bool RevertVisible => Unconfirmed;

        internal abstract Task Revert();

        internal abstract Task Refresh(bool animate);

        internal abstract Task Redo();

        protected abstract Task<string> GetTurnText();

        internal void PauseGame()
        {
            Pause();
        }

        internal void ResumeGame()
        {
            Resume();
        }

        /// <summary>
        /// Hands the screen the status text: what to do while the game is played, else the game's state.
        /// </summary>
        protected async void RefreshStatusText()
        {
            CocosGame game = OneScene.Game;
            string text;
            switch (game.Status)
            {
                case GameStatus.ReadyToPlay:
                    text = await GetTurnText();
                    break;
                case GameStatus.WaitingForOtherPlayers:
                    text = AppResources.Waiting_for_opponent;
                    break;
                case GameStatus.WaitingForPlayerToConnect:
                    text = AppResources.Waiting_for_opponent_to_connect;
                    break;
                default:
                    text = game.LastTurn?.SpecialTurn == SpecialTurn.Win
                        ? string.Format(AppResources._0__has_won_, game.LastTurn.GetName(game))
                        : AppResources.Ended_in_a_draw;
                    break;
            }

            OneScene.Callback.ShowStatusText(text);
        }
    }
}
