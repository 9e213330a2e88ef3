/*
 * Runs the terminal program end to end with scripted commands and captured output, inside a
 * temporary directory that holds the game and user JSON files. It then checks both the last board
 * drawn and the saved game file. Program.Run takes the arguments, a reader for commands and a
 * writer for the screen, and returns an exit code.
 */
using System.IO;
using System.Threading.Tasks;
using AllGames.Terminal;
using AllGames_Together.Models;
using AllGames_Together.Services;
using Xunit;

namespace AllGames.Tests
{
    public class TerminalTests
    {
        /// <summary>
        /// The terminal starts a new local game, plays the user's king's pawn 4,1 -> 4,3 by taps and
        /// the confirm button, saves the turn and hands the next turn to Player 2.
        /// </summary>
        [Fact]
        public async Task ConfirmedMoveIsShownAndSaved()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            try
            {
                string gameFile = Path.Combine(dir, "game.json");
                var output = new StringWriter();
                // One command per line; "quit" ends the session so Run can return.
                var input = new StringReader("tap 450 150\ntap 450 350\nconfirm\nquit\n");

                int exit = await Program.Run(new[] { "--game", gameFile, "--user", Path.Combine(dir, "user.json") }, input, output);

                Assert.Equal(0, exit);
                string text = output.ToString();
                // Each redraw prints this rank-7 line, so cutting at its last occurrence keeps
                // only the final board. Black pieces are lowercase and White's uppercase, brackets
                // mark the moved pawn on rank 3, and rank 1 shows the gap at column 4.
                string screen = text.Substring(text.LastIndexOf("7  r  n  b  q  k  b  n  r  7"));
                Assert.Contains("6  p  p  p  p  p  p  p  p  6", screen);
                Assert.Contains("3  .  .  .  . [P] .  .  .  3", screen);
                Assert.Contains("1  P  P  P  P  .  P  P  P  1", screen);
                Assert.Contains("Status: Select your piece!, Player 2.", screen);

                var turns = SerializeService.Deserialize<ChessGame>(File.ReadAllText(gameFile)).Turns;
                // Two turns: the confirmed move and the next turn, which is opened for player2.
                Assert.Equal(2, turns.Count);
                Assert.Equal(new[] { 4, 1 }, turns[0].MovedPiece);
                Assert.Equal(new[] { 4, 3 }, turns[0].SetPiece);
                Assert.Equal("player2", turns[1].UserId);
            }
            finally
            {
                // The recursive delete in the finally block removes both JSON files even when an
                // assertion fails.
                Directory.Delete(dir, true);
            }
        }
    }
}
