/*
 * Drives the chess scene through a GameFixture the way the screen does. Squares are written as
 * "column,row", and each test checks the pieces on the board, the marked target squares, the last
 * status text, save counts and the confirm control. Each test builds a fresh fixture, sometimes
 * with a multiplayer variant, an auto-confirm flag and earlier turns given as "from to" pairs. It
 * then calls scene members such as Confirm, Back, Redo, Refresh, PauseGame and the sensor starters
 * directly. Audio, motion and microphone come from shared instances that record loaded and played
 * effects or accept fed readings.
 */
using System.Linq;
using System.Threading.Tasks;
using AllGames_Together;
using AllGames_Together.Cocos;
using AllGamesLib.Enums;
using CocosSharp;
using DeviceMotion.Plugin;
using DeviceMotion.Plugin.Abstractions;
using Stubs;
using Xunit;

namespace AllGames.Tests
{
    /// <summary>The scene as the screen uses it.</summary>
    public class SceneTests
    {
        [Fact]
        public void Start_ShowsFirstBoardAndSelectText()
        {
            // Row 0 holds White's back rank and row 7 Black's, so "4,0" is White's king and "3,7"
            // is Black's queen, while 3,4 lies in the empty middle.
            var f = new GameFixture();

            Assert.Equal("WhiteKonig", f.Figure("4,0"));
            Assert.Equal("WhiteTurm", f.Figure("0,0"));
            Assert.Equal("BlackDame", f.Figure("3,7"));
            Assert.Equal("WhiteBauer", f.Figure("2,1"));
            Assert.Equal("BlackBauer", f.Figure("5,6"));
            Assert.Null(f.Figure("3,4"));
            // A full black side is eight pawns plus eight back-rank pieces.
            Assert.Equal(16, f.Sprites("Black").Count());
            Assert.Equal("Select your piece!, Player 1.", f.Status.Last());
        }

        [Fact]
        public void Select_OwnPieceMarksItsSquares()
        {
            var f = new GameFixture();

            // 1,0 is a white knight; at the start its only open targets are 0,2 and 2,2, because
            // its other jumps land on squares held by White's own pawns.
            f.Tap("1,0");

            Assert.Equal(new[] { "0,2", "2,2" }, f.Marked());
            Assert.Equal("Move your piece!, Player 1.", f.Status.Last());
        }

        [Fact]
        public void Select_AgainUnselects_OtherOwnSwitches_OpponentIgnored()
        {
            var f = new GameFixture();
            // 4,6 is a black pawn and Player 1 plays White, so this tap selects nothing.
            f.Tap("4,6");
            Assert.Empty(f.Marked());

            f.Tap("1,0");
            // A second tap on the selected piece clears the selection and sets the status back to
            // the select prompt.
            f.Tap("1,0");
            Assert.Empty(f.Marked());
            Assert.Equal("Select your piece!, Player 1.", f.Status.Last());

            f.Tap("1,0");
            // Tapping another own piece while one is selected switches to it, here the other
            // knight with targets 5,2 and 7,2; the later tap on an opponent piece leaves that
            // selection as it is.
            f.Tap("6,0");
            Assert.Equal(new[] { "5,2", "7,2" }, f.Marked());
            f.Tap("4,6");
            Assert.Equal(new[] { "5,2", "7,2" }, f.Marked());
        }

        [Fact]
        public async Task Confirm_StoresTurnAndSaves()
        {
            var f = new GameFixture();
            // Without auto-confirm the move waits on the confirm control, so nothing is saved yet.
            f.Move("4,1", "4,3");
            Assert.True(f.ConfirmShown);
            Assert.Equal("Confirm your turn!", f.Status.Last());
            Assert.Equal(0, f.Saves);

            await f.Scene.Confirm();

            // The stored turn keeps the from and to squares as [column, row] arrays.
            var turn = f.Game.Turns.Last();
            Assert.Equal(new[] { 4, 1 }, turn.MovedPiece);
            Assert.Equal(new[] { 4, 3 }, turn.SetPiece);
            Assert.Equal(SpecialTurn.None, turn.SpecialTurn);
            Assert.Equal(1, f.Saves);
            Assert.False(f.ConfirmShown);
        }

        [Fact]
        public void Confirm_AutoConfirmStoresAtOnce()
        {
            // With auto-confirm the move is stored and saved at once, and the confirm control
            // never stays shown.
            var f = new GameFixture(autoConfirm: true);

            f.Move("4,1", "4,3");

            Assert.Equal(new[] { 4, 3 }, f.Game.Turns.Last().SetPiece);
            Assert.Equal(1, f.Saves);
            Assert.False(f.ConfirmShown);
        }

        [Fact]
        public async Task Back_UndoesCapture_AlsoByBackKey()
        {
            // The replayed turns are White 4,1 to 4,3 and Black 3,6 to 3,4, which leaves the two
            // pawns diagonal, so 4,3 can capture on 3,4.
            var f = new GameFixture(MultiplayerVariant.Local, false, "4,1 4,3", "3,6 3,4");
            f.Move("4,3", "3,4");
            Assert.Equal("WhiteBauer", f.Figure("3,4"));

            // Back restores both the captured black pawn and the capturing pawn's square.
            await f.Scene.Back();

            Assert.Equal("BlackBauer", f.Figure("3,4"));
            Assert.Equal("WhiteBauer", f.Figure("4,3"));
            Assert.False(f.ConfirmShown);

            f.Move("4,3", "4,4");
            // Releasing the hardware Back key undoes the move the same way and clears the open
            // turn's SetPiece to null.
            f.View.ReleaseKey(CCKeys.Back);

            Assert.Null(f.Figure("4,4"));
            Assert.Equal("WhiteBauer", f.Figure("4,3"));
            Assert.Null(f.Game.Turns.Last().SetPiece);
        }

        [Fact]
        public async Task Refresh_OnlineShowsOpponentsMirroredTurn()
        {
            // The online view mirrors rows. The opponent's 4,1 to 4,3 becomes 7−1=6 to 7−3=4, so a
            // black pawn moves from 4,6 to 4,4, while the own earlier 3,1 to 3,3 stays as it is;
            // the online status text carries no player number.
            var f = new GameFixture(MultiplayerVariant.Online, false, "3,1 3,3");
            var turn = f.Game.Turns.Last();
            turn.MovedPiece = new[] { 4, 1 };
            turn.SetPiece = new[] { 4, 3 };
            f.NextTurn();

            await f.Scene.Refresh(f.Game, true);

            Assert.Equal("BlackBauer", f.Figure("4,4"));
            Assert.Null(f.Figure("4,6"));
            Assert.Equal("WhiteBauer", f.Figure("3,3"));
            Assert.Equal("Select your piece!.", f.Status.Last());
        }

        [Fact]
        public async Task Redo_HoldsBoardBeforeOpponentsTurn_ThenCompletesIt()
        {
            var f = new GameFixture(MultiplayerVariant.Local, false, "4,1 4,3", "4,6 4,4");

            // Redo first shows the board from before Black's 4,6 to 4,4 and then replays that move
            // later. The loop polls every 100 ms for at most 100 rounds, about ten seconds, until
            // 4,6 is empty.
            await f.Scene.Redo();
            Assert.Equal("BlackBauer", f.Figure("4,6"));
            Assert.Null(f.Figure("4,4"));

            for (int i = 0; i < 100 && f.Figure("4,6") != null; i++)
                await Task.Delay(100);
            Assert.Equal("BlackBauer", f.Figure("4,4"));
            Assert.Null(f.Figure("4,6"));
            Assert.Equal("WhiteBauer", f.Figure("4,3"));
        }

        [Fact]
        public void Pause_IgnoresTapsUntilResumed()
        {
            var f = new GameFixture();

            f.Scene.PauseGame();
            f.Tap("4,1");
            Assert.Empty(f.Marked());

            f.Scene.ResumeGame();
            f.Tap("4,1");
            // A pawn on its start row may go one or two squares, so 4,1 marks 4,2 and 4,3.
            Assert.Equal(new[] { "4,2", "4,3" }, f.Marked());
        }

        [Fact]
        public async Task Status_WaitingTextsAndNoTapsWhileNotReady()
        {
            var f = new GameFixture();

            // Each waiting status shows its own text, and taps are ignored until the game is
            // ready.
            f.Game.Status = GameStatus.WaitingForOtherPlayers;
            await f.Scene.Refresh(f.Game, false);
            Assert.Equal("Waiting for opponent", f.Status.Last());
            f.Tap("4,1");
            Assert.Empty(f.Marked());

            f.Game.Status = GameStatus.WaitingForPlayerToConnect;
            await f.Scene.Refresh(f.Game, false);
            Assert.Equal("Waiting for opponent to connect", f.Status.Last());
        }

        [Fact]
        public async Task Sound_MovePlaysDropAndVibratesEachBySetting()
        {
            var audio = CCAudioEngine.SharedEngine;
            // LoadedEffects is cleared before the fixture is built, which shows the fixture itself
            // loads exactly "drop" and "won"; PlayedEffects is then cleared so only the move's
            // sound is counted.
            audio.LoadedEffects.Clear();
            var f = new GameFixture();
            Assert.Equal(new[] { "drop", "won" }, audio.LoadedEffects.OrderBy(x => x));
            audio.PlayedEffects.Clear();

            f.Move("4,1", "4,3");
            Assert.Equal(new[] { "drop" }, audio.PlayedEffects);
            Assert.Equal(1, f.Vibrations);

            // Back puts the pawn back so the same move can repeat. Sound and vibration follow
            // separate User.Current settings: with sound off the played count stays at one while
            // vibrations rise to two, and with vibrate off the sounds reach two while vibrations
            // stay at two.
            await f.Scene.Back();
            AllGames_Together.Models.User.Current.Sound = false;
            f.Move("4,1", "4,3");
            Assert.Single(audio.PlayedEffects);
            Assert.Equal(2, f.Vibrations);

            await f.Scene.Back();
            AllGames_Together.Models.User.Current.Sound = true;
            AllGames_Together.Models.User.Current.Vibrate = false;
            f.Move("4,1", "4,3");
            Assert.Equal(2, audio.PlayedEffects.Count);
            Assert.Equal(2, f.Vibrations);
        }

        [Fact]
        public void Sensors_MotionReadingPassedUntilStopped()
        {
            var f = new GameFixture();
            SensorValueChangedEventArgs got = null;
            // The scene hands on the very same event-args object that was fed in.
            f.Scene.MotionSensorValueChanged += (s, e) => got = e;
            var reading = new SensorValueChangedEventArgs(MotionSensorType.Accelerometer, 1, 2, 3);

            f.Scene.StartMotionSensor(MotionSensorDelay.Ui);
            CrossDeviceMotion.Current.Feed(reading);
            Assert.Same(reading, got);

            got = null;
            // After stopping, fed readings no longer reach the handler.
            f.Scene.StopMotionSensor();
            CrossDeviceMotion.Current.Feed(reading);
            Assert.Null(got);
        }

        [Fact]
        public async Task Sensors_AudioLevelPassedUntilStopped()
        {
            var f = new GameFixture();
            var mic = PhonePlatform.Microphone;
            mic.Level = 0.5;
            var heard = new TaskCompletionSource<double>();
            int count = 0;
            // TrySetResult keeps later readings from throwing once the task is already completed,
            // while count tallies every reading.
            f.Scene.AudioSensorValueChanged += (s, v) => { count++; heard.TrySetResult(v); };

            f.Scene.StartAudioSensor(10);
            // WhenAny returns heard.Task only if a level arrived within five seconds.
            Assert.Same(heard.Task, await Task.WhenAny(heard.Task, Task.Delay(5000)));
            Assert.Equal(0.5, await heard.Task);

            f.Scene.StopAudioSensor();
            // This polls up to 250 × 20 ms, about five seconds, for the microphone to stop. A
            // further 100 ms with count unchanged then shows that no events arrive after the stop.
            for (int i = 0; i < 250 && mic.IsStarted; i++)
                await Task.Delay(20);
            Assert.False(mic.IsStarted);
            int stopped = count;
            await Task.Delay(100);
            Assert.Equal(stopped, count);
        }
    }
}
