// The start of the program: it plays the phone's part (screen, taps, buttons, vibration, storage)
// in a terminal. It uses the real classes of AllGamesLib and AllGamesTogether and the stand-ins of
// stubs/; it holds no game logic that AllGamesTogether already has. It runs OneScene with itself as
// the screen (IGameActivty), reads commands from stdin and prints the board from the engine's node
// tree after each.
// Start: dotnet run --project AllGames.Terminal -- --game game.json --user user.json
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using AllGames_Together;
using AllGames_Together.Cocos;
using AllGames_Together.Interfaces;
using AllGames_Together.Models;
using AllGames_Together.Models.Turns;
using AllGames_Together.Services;
using AllGamesLib;
using AllGamesLib.Enums;
using CocosSharp;
using Newtonsoft.Json;
using Stubs;

namespace AllGames.Terminal
{
    /// <summary>
    /// Plays the screen for OneScene: it keeps what the scene hands it (the last status text,
    /// whether the confirm button shows, how many vibrations) and prints these with the board after
    /// each accepted command.
    /// </summary>
    public class Program : IGameActivty
    {
        private const string Commands = "Commands: tap X Y, confirm, back, redo, pause, resume, reload, quit.";
        /// <summary>
        /// Maps the middle of a figure's frame name to its board letter for Letter; a frame
        /// starting with White or Black whose middle is not a key makes Letter throw
        /// KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<string, char> Letters = new Dictionary<string, char>
            { ["Konig"] = 'K', ["Dame"] = 'Q', ["Turm"] = 'R', ["Laufer"] = 'B', ["Pferd"] = 'N', ["Bauer"] = 'P' };

        /// <summary>
        /// Taps and the back key reach the scene only through this view, which hands them to the
        /// scene's unpaused listeners.
        /// </summary>
        private readonly CCGameView _view = new CCGameView();
        private string _gameFile;
        private TextWriter _out;
        private ChessGame _game;
        private OneScene _scene;
        private string _status;
        private bool _confirmShown;
        /// <summary>
        /// _vibrations counts Vibrate calls since the last Print; _effectsSeen is how many played
        /// effects are already printed, so Print shows only newer ones.
        /// </summary>
        private int _vibrations, _effectsSeen;

        public static Task<int> Main(string[] args) => Run(args, Console.In, Console.Out);

        public static async Task<int> Run(string[] args, TextReader input, TextWriter output)
        {
            // Gives the word after the named flag, else the fallback; a flag that is the last
            // argument also falls back, e.g. "--game" alone gives "game.json".
            string Arg(string name, string fallback) =>
                Array.IndexOf(args, name) is int i && i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
            string userFile = Arg("--user", "user.json");
            var screen = new Program { _gameFile = Arg("--game", "game.json"), _out = output };
            PhonePlatform.Init();
            try
            {
                // A missing user file, or a read that gives null, leads to a new user written to
                // that path; only IOException and JsonException end in the catch below with exit
                // code 1, others propagate.
                User.Current = File.Exists(userFile) ? SerializeService.Deserialize<User>(File.ReadAllText(userFile)) : null;
                if (User.Current == null)
                {
                    User.Current = new User { Id = Guid.NewGuid().ToString(), Username = AppResources.Player_1, AppVersion = 1, Sound = true, Vibrate = true, AutoConfirm = false };
                    File.WriteAllText(userFile, SerializeService.Serialize(User.Current));
                }
                // Play reads and writes the game file, so its IO and JSON errors reach the same
                // catch.
                await screen.Play(input);
                return 0;
            }
            catch (Exception e) when (e is IOException || e is JsonException)
            {
                output.WriteLine($"Cannot use the user or game file, {e.Message}");
                return 1;
            }
        }

        private async Task Play(TextReader input)
        {
            // An existing file must hold a game with a last turn or Load throws JsonException;
            // without a file a new local game is made and saved.
            _game = File.Exists(_gameFile) ? Load() : NewGame();
            // Counted before the scene is built, so effects it plays while being set up show in
            // the first Print.
            _effectsSeen = CCAudioEngine.SharedEngine.PlayedEffects.Count;
            _scene = new OneScene(_view, _game, this);
            // Must come before any command: Tap and ReleaseKey read the view's scene.
            _view.RunWithScene(_scene);
            _out.WriteLine("Upper case: your side, lower case: the opponent's. K king, Q queen, R rook, B bishop, N knight, P pawn.");
            _out.WriteLine("[x] selected or last moved, (x) can move there. Square c,r is at X = c*100+50, Y = r*100+50.");
            _out.WriteLine(Commands);
            Print();

            string line;
            // Ends at end of input or a line that trims to "quit"; "quit now" goes to Do and is
            // reported unknown.
            while ((line = input.ReadLine()) != null && line.Trim() != "quit")
            {
                var words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;
                // The board is printed only after an accepted command; an error prints just the
                // message.
                string error = await Do(words);
                if (error != null)
                    _out.WriteLine(error);
                else
                    Print();
            }
            // Reached on quit and end of input, not when an exception leaves Play.
            CocosHelper.UnloadSoundEffects();
        }

        // Carries out one command; returns a message when it is wrong.
        private async Task<string> Do(string[] w)
        {
            // Picks the switch key: a single word as it stands, "tap" for exactly three words led
            // by tap, else "" which lands in default, e.g. "tap 1" or "confirm now".
            switch (w.Length == 1 ? w[0] : w.Length == 3 && w[0] == "tap" ? "tap" : "")
            {
                case "tap":
                    // Invariant culture so "450.5" parses the same under any locale.
                    bool Number(string text, out float n) => float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out n);
                    if (!Number(w[1], out var x) || !Number(w[2], out var y))
                        return "Bad numbers: tap X Y, e.g. tap 450 150.";
                    // The board is 800 by 800 design units; 800 is excluded so a tap's column and
                    // row stay 0 to 7.
                    if (x < 0 || x >= 800 || y < 0 || y >= 800)
                        return "Off the board: X and Y go from 0 to 799.";
                    _view.Tap(new CCPoint(x, y));
                    break;
                case "confirm":
                    // Reflects the last ShowConfirmButton call from the scene.
                    if (!_confirmShown)
                        return "No confirm button shows.";
                    await _scene.Confirm();
                    break;
                case "back":
                    // Passes Back to the scene's keyboard listeners; a paused layer's listeners
                    // get nothing.
                    _view.ReleaseKey(CCKeys.Back);
                    break;
                case "redo":
                    await _scene.Redo();
                    await Task.Delay(1200); // the board holds a second before the opponent's last turn is replayed
                    break;
                case "pause":
                    _scene.PauseGame();
                    break;
                case "resume":
                    _scene.ResumeGame();
                    break;
                case "reload":
                    ChessGame stored;
                    try
                    {
                        stored = Load();
                    }
                    catch (Exception e) when (e is IOException || e is JsonException)
                    {
                        return $"Cannot read the game file, {e.Message}";
                    }
                    // The scene keeps its game object while the Id is the same: the stored state goes into it.
                    _game.Status = stored.Status;
                    _game.Players = stored.Players;
                    _game.Messages = stored.Messages;
                    ((CocosGame)_game).Turns = ((CocosGame)stored).Turns;
                    // Redraws from the restored turns on the same game object.
                    await _scene.Refresh(_game, true);
                    break;
                default:
                    return $"Unknown command: {string.Join(" ", w)}. {Commands}";
            }
            return null;
        }

        /// <summary>
        /// A null result or a game without turns fails the property pattern and becomes a
        /// JsonException, so the callers' catches report it.
        /// </summary>
        private ChessGame Load() => SerializeService.Deserialize<ChessGame>(File.ReadAllText(_gameFile)) is { LastTurn: not null } game
            ? game : throw new JsonException("it holds no game with a turn being played.");

        /// <summary>
        /// Overwrites the whole file with the current game.
        /// </summary>
        private void Save() => File.WriteAllText(_gameFile, SerializeService.Serialize(_game));

        private ChessGame NewGame()
        {
            // The user is the first player and gets turn 0, so the user moves first; saving at
            // once lets reload find the file.
            _game = new ChessGame { Id = Guid.NewGuid().ToString(), MultiplayerVariant = MultiplayerVariant.Local, Status = GameStatus.ReadyToPlay };
            _game.Players.Add(Player.FromUser());
            _game.Players.Add(Player.GetPlayer2());
            ((CocosGame)_game).Turns.Add(new ChessTurn(User.Current.Id, DateTimeOffset.UtcNow, 0));
            Save();
            return _game;
        }

        public void Vibrate() => _vibrations++;

        public void ShowConfirmButton(bool show) => _confirmShown = show;

        public void ShowStatusText(string text) => _status = text;

        // Stores the confirmed turn and carries the game on, as the phone's screen does.
        public async Task TrySafeGame()
        {
            // The first Save stores the confirmed turn as played; the second stores the new status
            // or the next turn.
            Save();
            var last = _game.LastTurn;
            if (_game.MultiplayerVariant == MultiplayerVariant.Online)
                _game.Status = GameStatus.WaitingForOtherPlayers;
            else if (last.SpecialTurn == SpecialTurn.Win || last.SpecialTurn == SpecialTurn.AcceptEven)
                _game.Status = GameStatus.Finished;
            else
            {
                // Takes the first player whose id differs from the last mover's; First throws if
                // none does. The next turn's index is the turn count, e.g. after turns 0 and 1 it
                // gets 2.
                string other = _game.Players.First(p => p.UserId != last.UserId).UserId;
                ((CocosGame)_game).Turns.Add(new ChessTurn(other, DateTimeOffset.UtcNow, _game.Turns.Count));
            }
            Save();
            await _scene.Refresh(_game, true);
        }

        // The letter of a figure's frame ("WhiteBauer.png" P, "BlackDame.png" q), else null.
        private static char? Letter(string frame)
        {
            // Board, marker and any other frames not named by colour give null.
            if (!frame.StartsWith("White") && !frame.StartsWith("Black"))
                return null;
            // Drops the five-letter colour and the four-character ".png": "WhiteBauer.png" has 14
            // characters, Substring(5, 5) is "Bauer", giving 'P'; "BlackDame.png" gives "Dame" and
            // then 'q'.
            char letter = Letters[frame.Substring(5, frame.Length - 9)];
            return frame.StartsWith("White") ? letter : char.ToLowerInvariant(letter);
        }

        private void Print()
        {
            // Only layers and their direct children; promotion sprites one level deeper are read
            // below. Order is front-most first.
            var nodes = _scene.Children.SelectMany(layer => layer.Children).ToList();
            const string columns = "   0  1  2  3  4  5  6  7";
            _out.WriteLine(columns);
            // Row 7 is printed first so row 0 sits at the bottom, as Y grows upward.
            for (int r = 7; r >= 0; r--)
            {
                var row = new StringBuilder($"{r} ");
                for (int c = 0; c < 8; c++)
                {
                    // A sprite's square is its position over 100, truncated: a sprite at (450,
                    // 150) lands on column 4, row 1.
                    var here = nodes.OfType<CCSprite>().Where(s => (int)(s.PositionX / 100) == c && (int)(s.PositionY / 100) == r)
                        .Select(s => s.SpriteFrame.TextureFilename).ToList();
                    // The front-most figure on the square wins; '.' when there is none.
                    char p = here.Select(Letter).FirstOrDefault(l => l != null) ?? '.';
                    // A darklayer frame gives brackets, a move frame parentheses; darklayer wins
                    // when both lie on the square.
                    row.Append(here.Any(f => f.StartsWith("darklayer")) ? $"[{p}]" : here.Any(f => f.StartsWith("move")) ? $"({p})" : $" {p} ");
                }
                _out.WriteLine(row.Append($" {r}"));
            }
            _out.WriteLine(columns);

            // Lists each promotion choice left to right by X with its letter.
            foreach (var promotion in nodes.OfType<PromotionLayer>())
                _out.WriteLine("Promotion, tap at Y 400: " + string.Join(", ", promotion.Children.OfType<CCSprite>()
                    .OrderBy(s => s.PositionX).Select(s => $"X {s.PositionX} {Letter(s.SpriteFrame.TextureFilename)}")));
            // Any paused layer is reported, since a paused node passes no taps to its listeners.
            if (_scene.Children.Any(layer => layer.IsPaused))
                _out.WriteLine("Paused: taps are ignored until resume.");
            var played = CCAudioEngine.SharedEngine.PlayedEffects;
            // Only effects played since the last print; "-" when none.
            string sounds = played.Count > _effectsSeen ? string.Join(" ", played.Skip(_effectsSeen)) : "-";
            _out.WriteLine($"Status: {_status}");
            _out.WriteLine($"Confirm button: {(_confirmShown ? "shown" : "hidden")}   Sounds: {sounds}   Vibrations: {_vibrations}");
            // Resetting here makes the next print show only what the next command caused.
            _effectsSeen = played.Count;
            _vibrations = 0;
        }
    }
}
