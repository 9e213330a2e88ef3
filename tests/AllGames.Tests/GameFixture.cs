using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AllGames_Together;
using AllGames_Together.Cocos;
using AllGames_Together.Interfaces;
using AllGames_Together.Models;
using AllGames_Together.Models.Turns;
using AllGamesLib.Enums;
using CocosSharp;
using Stubs;
using Xunit;

// The tests share User.Current, the platform and the audio engine: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AllGames.Tests
{
    /// <summary>
    /// A chess game on OneScene as the screen starts it, the screen's part played by the test.
    /// Moves are given as squares "c,r" (column, row), the user's side at rows 0 and 1.
    /// </summary>
    internal class GameFixture : IGameActivty
    {
        internal readonly CCGameView View = new CCGameView();
        internal readonly ChessGame Game;
        internal OneScene Scene;
        internal readonly List<string> Status = new List<string>();
        internal bool ConfirmShown;
        internal int Vibrations;
        internal int Saves;

        /// <param name="moves">Confirmed turns, alternating user and Player 2, before the turn being played.</param>
        internal GameFixture(MultiplayerVariant variant = MultiplayerVariant.Local, bool autoConfirm = false, params string[] moves)
        {
            PhonePlatform.Init();
            User.Current = new User { Id = "user", Username = "Player 1", AppVersion = 1, Sound = true, Vibrate = true, AutoConfirm = autoConfirm };
            Game = new ChessGame { Id = "game", MultiplayerVariant = variant, Status = GameStatus.ReadyToPlay };
            Game.Players.Add(Player.FromUser());
            Game.Players.Add(Player.GetPlayer2());
            foreach (var move in moves)
            {
                var turn = NextTurn();
                var squares = move.Split(' ').Select(Square).ToArray();
                turn.MovedPiece = squares[0];
                turn.SetPiece = squares[1];
            }
            NextTurn();
            Scene = new OneScene(View, Game, this);
            View.RunWithScene(Scene);
        }

        internal static int[] Square(string s) => s.Split(',').Select(int.Parse).ToArray();

        /// <summary>Appends the next player's empty turn, the turn being played.</summary>
        internal ChessTurn NextTurn()
        {
            bool user = Game.Turns.Count % 2 == 0;
            var turn = new ChessTurn(user ? User.Current.Id : "player2", DateTimeOffset.UtcNow, Game.Turns.Count);
            ((CocosGame)Game).Turns.Add(turn);
            return turn;
        }

        internal void Tap(string square)
        {
            var s = Square(square);
            View.Tap(new CCPoint(s[0] * 100 + 50, s[1] * 100 + 50));
        }

        internal void Move(string from, string to)
        {
            Tap(from);
            Tap(to);
        }

        internal IEnumerable<CCSprite> Sprites(string framePrefix) =>
            Scene.Children.SelectMany(layer => layer.Children).OfType<CCSprite>()
                .Where(s => s.SpriteFrame.TextureFilename.StartsWith(framePrefix));

        /// <summary>The frame name of the figure on a square, or null.</summary>
        internal string Figure(string square)
        {
            var s = Square(square);
            return Sprites("White").Concat(Sprites("Black"))
                .Where(x => (int)(x.PositionX / 100) == s[0] && (int)(x.PositionY / 100) == s[1])
                .Select(x => x.SpriteFrame.TextureFilename.Replace(".png", "")).SingleOrDefault();
        }

        /// <summary>The squares marked moveable, sorted.</summary>
        internal List<string> Marked() =>
            Sprites("move").Select(x => $"{(int)(x.PositionX / 100)},{(int)(x.PositionY / 100)}").OrderBy(x => x).ToList();

        public void Vibrate() => Vibrations++;

        public void ShowConfirmButton(bool show) => ConfirmShown = show;

        public void ShowStatusText(string text) => Status.Add(text);

        public Task TrySafeGame()
        {
            Saves++;
            return Task.CompletedTask;
        }
    }
}
