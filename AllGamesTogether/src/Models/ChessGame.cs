using System.Collections.Generic;
using System.Linq;
using AllGames_Together.Models.Turns;
using CocosSharp;

namespace AllGames_Together.Models
{
    /// <summary>
    /// A game of chess on an 800 x 800 board.
    /// </summary>
    public class ChessGame : CocosGame
    {
        public override CCSize DesignResolution => new CCSize(800, 800);

        /// <summary>
        /// The turns as chess turns.
        /// </summary>
        public new IReadOnlyList<ChessTurn> Turns => base.Turns.Cast<ChessTurn>().ToList();

        public ChessTurn LastTurnFromOpponentWithData => Turns.LastOrDefault(t => !t.IsUser && t.HasValidData);

        public ChessTurn LastTurnFromUserWithData => Turns.LastOrDefault(t => t.IsUser && t.HasValidData);
    }
}
