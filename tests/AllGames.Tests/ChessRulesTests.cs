/*
 * Drives chess games through GameFixture. Each test replays stored turns, taps squares, then
 * checks the offered squares, the figures' frame names, the stored turn and the status text. The
 * turn being played is the user's after an even number of stored moves and Player 2's after an odd
 * one. A tapped move stays unconfirmed until Scene.Confirm stores it. Scene.Refresh with the game
 * shows whether the stored turns reproduce the board.
 */
using System.Linq;
using System.Threading.Tasks;
using AllGames_Together;
using AllGames_Together.Cocos;
using AllGamesLib.Enums;
using CocosSharp;
using Xunit;

namespace AllGames.Tests
{
    /// <summary>The chess rules as the board offers and judges moves.</summary>
    public class ChessRulesTests
    {
        // Clears the user's back row between king and rooks; the b1 knight moves last.
        private static readonly string[] Castling =
        {
            "4,1 4,3", "0,6 0,5", "3,1 3,3", "0,5 0,4", "6,0 5,2", "7,6 7,5", "5,0 3,2", "7,5 7,4",
            "2,0 4,2", "1,6 1,5", "3,0 3,1", "6,6 6,5", "1,0 2,2", "2,6 2,5",
        };

        /// <summary>
        /// Local play with AutoConfirm off, so a move waits for Scene.Confirm and the confirm
        /// button's state can be checked.
        /// </summary>
        private static GameFixture Local(params string[] moves) => new GameFixture(MultiplayerVariant.Local, false, moves);

        [Fact]
        public void Pawn_StepsDoubleStepsAndCaptures()
        {
            // Tapping the 3,1 pawn offers one and two steps. Tapping another own figure, the 4,3
            // pawn, selects it instead: it is offered the diagonal capture on 3,4 beside the
            // straight step.
            var f = Local("4,1 4,3", "3,6 3,4");

            f.Tap("3,1");
            Assert.Equal(new[] { "3,2", "3,3" }, f.Marked());
            f.Tap("4,3");
            Assert.Equal(new[] { "3,4", "4,4" }, f.Marked());
            f.Tap("3,4");

            Assert.Equal("WhiteBauer", f.Figure("3,4"));
            Assert.Null(f.Figure("4,3"));
        }

        [Fact]
        public void Pawn_EnPassantTakesThePassedPawn_LiveAndFromStoredTurns()
        {
            // The fourth move is Player 2's double step to 3,4, beside the user's pawn on 4,4, so
            // en passant to 3,5 is open on the very next turn.
            var moves = new[] { "4,1 4,3", "0,6 0,5", "4,3 4,4", "3,6 3,4" };
            var f = Local(moves);

            f.Tap("4,4");
            Assert.Equal(new[] { "3,5", "4,5" }, f.Marked());
            f.Tap("3,5");
            Assert.Equal("WhiteBauer", f.Figure("3,5"));
            Assert.Null(f.Figure("3,4"));

            // Stored turns here carry only MovedPiece and SetPiece, so replaying them must itself
            // work out that 4,4 to 3,5 takes the pawn on 3,4.
            var g = Local(moves.Concat(new[] { "4,4 3,5", "0,5 0,4" }).ToArray());
            Assert.Equal("WhiteBauer", g.Figure("3,5"));
            Assert.Null(g.Figure("3,4"));
        }

        [Fact]
        public async Task Castling_ShortAndLong_RookJumps()
        {
            var f = Local(Castling);

            f.Tap("4,0");
            Assert.Equal(new[] { "2,0", "3,0", "4,1", "5,0", "6,0" }, f.Marked());
            f.Tap("6,0");
            Assert.Equal("WhiteKonig", f.Figure("6,0"));
            Assert.Equal("WhiteTurm", f.Figure("5,0"));
            Assert.Null(f.Figure("7,0"));

            // Back takes the unconfirmed short castling off the board, so long castling can be
            // tried from the same position.
            await f.Scene.Back();
            f.Move("4,0", "2,0");
            Assert.Equal("WhiteKonig", f.Figure("2,0"));
            Assert.Equal("WhiteTurm", f.Figure("3,0"));
            Assert.Null(f.Figure("0,0"));

            // After confirming, the refreshed board must still show the rook on 3,0, so the stored
            // turn has to replay the rook's jump as well.
            await f.Scene.Confirm();
            await f.Scene.Refresh(f.Game, false);
            Assert.Equal("WhiteTurm", f.Figure("3,0"));
            Assert.Null(f.Figure("0,0"));
        }

        [Fact]
        public void Castling_FigureOnColumn1ForbidsLongOnly()
        {
            // Dropping the last two moves leaves the knight on 1,0. Squares 2,0 and 3,0 are still
            // free, yet 2,0 must not be offered while the rook's path is blocked.
            var f = Local(Castling.Take(Castling.Length - 2).ToArray());

            f.Tap("4,0");

            Assert.Equal(new[] { "3,0", "4,1", "5,0", "6,0" }, f.Marked());
        }

        [Fact]
        public void Check_OnlyMovesThatSaveTheKingAreOffered()
        {
            // Player 2's queen on 7,3 checks the king on 4,0 along the diagonal opened by 5,1 to
            // 5,2. The 6,1 pawn may only block on 6,2, and the 0,2 pawn gets nothing.
            var f = Local("5,1 5,2", "4,6 4,5", "0,1 0,2", "3,7 7,3");

            f.Tap("6,1");
            Assert.Equal(new[] { "6,2" }, f.Marked());
            f.Tap("0,2");
            Assert.Empty(f.Marked());
        }

        [Fact]
        public async Task Promotion_ChosenFigureReplacesPawnAndIsStored()
        {
            // The user's pawn ends on 0,6 by taking there; moving it to 1,7 takes again, onto the
            // last row.
            var f = Local("1,1 1,3", "7,6 7,5", "1,3 1,4", "7,5 7,4", "1,4 1,5", "7,4 7,3", "1,5 0,6", "6,6 6,5");

            f.Move("0,6", "1,7");
            Assert.Single(f.Scene.Children.SelectMany(l => l.Children).OfType<PromotionLayer>());
            Assert.Equal("Choose your promotion, Player 1.", f.Status.Last());
            Assert.False(f.ConfirmShown);

            // The tap at this point must pick the Pferd. Choosing removes the promotion layer, and
            // only then is the confirm button shown.
            f.View.Tap(new CCPoint(640, 400));
            Assert.Equal("WhitePferd", f.Figure("1,7"));
            Assert.Empty(f.Scene.Children.SelectMany(l => l.Children).OfType<PromotionLayer>());
            Assert.True(f.ConfirmShown);

            await f.Scene.Confirm();
            Assert.Equal("Pferd", f.Game.Turns.Last().TransformedPiece);
            Assert.Equal("Select your piece!, Player 1.", f.Status.Last());
            await f.Scene.Refresh(f.Game, false);
            Assert.Equal("WhitePferd", f.Figure("1,7"));
        }

        [Fact]
        public async Task Checkmate_IsWin_PlaysWon_AndNamesWinner()
        {
            var f = Local("5,1 5,2", "4,6 4,4", "6,1 6,3");
            CCAudioEngine.SharedEngine.PlayedEffects.Clear();

            // Player 2's queen from 3,7 to 7,3 mates the king on 4,0 along the diagonal left open
            // by the user's 5,1 and 6,1 pawn moves.
            f.Move("3,7", "7,3");
            await f.Scene.Confirm();

            Assert.Equal(SpecialTurn.Win, f.Game.Turns.Last().SpecialTurn);
            Assert.Equal(new[] { "drop", "won" }, CCAudioEngine.SharedEngine.PlayedEffects);
            // The test marks the game finished itself, so the refresh shows the end text.
            f.Game.Status = GameStatus.Finished;
            await f.Scene.Refresh(f.Game, false);
            Assert.Equal("Player 2 has won", f.Status.Last());
        }

        [Fact]
        public async Task Stalemate_IsAcceptEven_AndEndsInDraw()
        {
            // The ten-move stalemate; the h4 pawn guards g5, the last escape of the black king.
            var f = Local("4,1 4,2", "0,6 0,4", "3,0 7,4", "0,7 0,5", "7,4 0,4", "7,6 7,4", "7,1 7,3", "0,5 7,5",
                "0,4 2,6", "5,6 5,5", "2,6 3,6", "4,7 5,6", "3,6 1,6", "3,7 3,2", "1,6 1,7", "3,2 7,6",
                "1,7 2,7", "5,6 6,5");

            // The user's queen from 2,7 to 4,5 leaves Player 2 with no legal move while not in
            // check.
            f.Move("2,7", "4,5");
            await f.Scene.Confirm();

            Assert.Equal(SpecialTurn.AcceptEven, f.Game.Turns.Last().SpecialTurn);
            f.Game.Status = GameStatus.Finished;
            await f.Scene.Refresh(f.Game, false);
            Assert.Equal("Ended in a draw", f.Status.Last());
        }

        [Fact]
        public async Task UserPawn_MateFromBelowIsWin()
        {
            var f = Local("4,1 4,3", "5,6 5,4", "4,3 5,4", "0,6 0,5", "5,0 2,3", "0,5 0,4", "5,4 5,5", "0,4 0,3");

            // Player 2's king on 4,7 could only take on 5,6. The bishop on 2,3 guards that square
            // along 3,4 and 4,5.
            f.Move("5,5", "5,6");
            await f.Scene.Confirm();

            Assert.Equal(SpecialTurn.Win, f.Game.Turns.Last().SpecialTurn);
        }

        [Fact]
        public void UserPawn_ChecksOpponentKingFromBelowOnly()
        {
            // Player 2's king on 5,6: the pawn on 5,4 guards 4,5 and 6,5; the pawn on 6,6 does not guard 5,5.
            var f = Local("4,1 4,3", "5,6 5,4", "4,3 5,4", "4,7 5,6", "7,1 7,3", "0,6 0,5", "7,3 7,4", "0,5 0,4",
                "7,4 7,5", "0,4 0,3", "7,5 6,6");

            // Eleven stored turns make this Player 2's turn, so the tap selects Player 2's king.
            f.Tap("5,6");

            Assert.Equal(new[] { "4,7", "5,5", "6,6" }, f.Marked());
        }

        [Fact]
        public async Task Checkmate_NotWhenEnPassantEscapes()
        {
            // Black king h5 hemmed by its g6/h6 pawns and the f3 knight; g2-g4 checks, f4xg3 e.p. is the only reply.
            var f = Local("6,0 5,2", "5,6 5,4", "7,1 7,2", "5,4 5,3", "0,1 0,2", "4,7 5,6", "0,2 0,3", "5,6 6,5",
                "1,1 1,2", "6,5 7,4", "1,2 1,3", "6,6 6,5", "2,1 2,2", "7,6 7,5");

            // The user's double step from 6,1 to 6,3 gives check. A mate test that ignored the en
            // passant reply would record Win instead of None.
            f.Move("6,1", "6,3");
            await f.Scene.Confirm();

            Assert.Equal(SpecialTurn.None, f.Game.Turns.Last().SpecialTurn);
        }
    }
}
