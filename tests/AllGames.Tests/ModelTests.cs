/*
 * Round-trips the app's models through SerializeService and Newtonsoft.Json. It also checks how
 * Player recognises the user, how messages sort and what an operation writes. The constructor sets
 * User.Current, and the players built from it carry "user" and 3 into the expectations.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using AllGames_Together;
using AllGames_Together.Models;
using AllGames_Together.Models.Operations;
using AllGames_Together.Models.Turns;
using AllGames_Together.Services;
using AllGamesLib;
using AllGamesLib.Enums;
using AllGamesLib.Extensions;
using Newtonsoft.Json;
using Stubs;
using Xunit;

namespace AllGames.Tests
{
    public class ModelTests
    {
        /// <summary>
        /// A fixed time makes the compared times exact across the round trip.
        /// </summary>
        private static readonly DateTimeOffset Time = new DateTimeOffset(2020, 5, 1, 12, 0, 0, TimeSpan.FromHours(2));

        public ModelTests()
        {
            PhonePlatform.Init();
            User.Current = new User { Id = "user", Username = "Player 1", AppVersion = 3 };
        }

        [Fact]
        public void ChessGameComesBackFromJsonWithPlayersTurnsAndMessages()
        {
            var game = new ChessGame { Id = "g", Status = GameStatus.Finished, MultiplayerVariant = MultiplayerVariant.Online };
            game.Players.Add(Player.FromUser());
            game.Players.Add(Player.GetPlayer2());
            // Turns are added through the CocosGame view of the game.
            CocosGame cocos = game;
            cocos.Turns.Add(new ChessTurn("user", Time, 0) { MovedPiece = new[] { 3, 6 }, SetPiece = new[] { 3, 7 }, RemovedPiece = new[] { 3, 7 }, TransformedPiece = "Dame", SpecialTurn = SpecialTurn.Win });
            cocos.Turns.Add(new ChessTurn("player2", Time.AddMinutes(1), 1));
            game.Messages.Add(new Message("hi", "Player 1", "user", Time) { Read = true });

            // Each value set above is then compared on the copy read back from the serialized
            // text.
            var back = SerializeService.Deserialize<ChessGame>(SerializeService.Serialize(game));

            Assert.Equal(("g", GameStatus.Finished, MultiplayerVariant.Online), (back.Id, back.Status, back.MultiplayerVariant));
            // The players must come back in the order they were added.
            Assert.Equal(new[] { "Player 1 user 3", "Player 2 player2 3" }, back.Players.Select(p => $"{p.Username} {p.UserId} {p.AppVersion}"));
            var turns = back.Turns;
            Assert.Equal(2, turns.Count);
            var t = turns[0];
            Assert.Equal(("user", Time, 0, SpecialTurn.Win, "Dame"), (t.UserId, t.Time, t.Index, t.SpecialTurn, t.TransformedPiece));
            Assert.Equal(new[] { 3, 6, 3, 7, 3, 7 }, t.MovedPiece.Concat(t.SetPiece).Concat(t.RemovedPiece));
            // A turn with no moved or set piece reports HasValidData as false.
            Assert.Equal(("player2", 1, false), (turns[1].UserId, turns[1].Index, turns[1].HasValidData));
            var m = Assert.Single(back.Messages);
            Assert.Equal(("hi", "Player 1", "user", Time, true), (m.Content, m.Username, m.SenderId, m.Time, m.Read));
        }

        [Fact]
        public async Task UserComesBackFromJsonWithSettingsAndSubscribedGames()
        {
            var user = new User { Id = "u", Username = "Ann", AppVersion = 2, Sound = true, Vibrate = true, AutoConfirm = true };
            user.SubscribedGames.Add(new SubscribedGame("g1", GameType.Chess));

            // The async serialize and deserialize pair must keep the settings and the subscribed
            // game.
            var back = await SerializeService.DeserializeAsync<User>(await SerializeService.SerializeAsync(user));

            Assert.Equal(("u", "Ann", 2, true, true, true), (back.Id, back.Username, back.AppVersion, back.Sound, back.Vibrate, back.AutoConfirm));
            Assert.Equal("g1", Assert.Single(back.SubscribedGames).GameId);
        }

        [Fact]
        public async Task DeserializeOfEmptyTextGivesTheDefault()
        {
            var fallback = new User();
            // Empty text gives back the very default object passed in, not a new one.
            Assert.Same(fallback, SerializeService.Deserialize("", fallback));
            Assert.Same(fallback, await SerializeService.DeserializeAsync("", fallback));
        }

        [Fact]
        public void PlayerIsUserOnlyForTheCurrentUsersIdAndPlayer2IsTheSecondPlayer()
        {
            var p2 = Player.GetPlayer2();
            Assert.Equal(("player2", "Player 2", 3, true, false), (p2.UserId, p2.Username, p2.AppVersion, p2.IsPlayer2, p2.IsUser));
            // A player carrying User.Current's id "user" counts as the user.
            Assert.True(new Player("x", "user", 1).IsUser);
        }

        [Fact]
        public void MessagesSortNewestFirst()
        {
            var list = new ObservableCollection<Message>();
            // Inserted at 1, 3 and 2 minutes, the messages end up latest first, reading "321".
            foreach (var minutes in new[] { 1, 3, 2 })
                list.AddSorted(new Message(minutes.ToString(), "a", "u", Time.AddMinutes(minutes)));
            Assert.Equal("321", string.Concat(list.Select(m => m.Content)));
        }

        [Fact]
        public void UpdateAppVersionOperationWritesItsKindButNotItsErrorMessage()
        {
            var op = new UpdateAppVersionOperation("g");
            var json = JsonConvert.SerializeObject(op);
            Assert.Equal(AppResources.ErrorUpdateAppVersionOperation, op.ErrorMessage);
            Assert.Equal(OperationKind.UpdateAppVersion, op.Kind);
            // Kind is written as its number, 0 for UpdateAppVersion. ErrorMessage, though set from
            // AppResources, stays out of the JSON.
            Assert.Contains("\"Kind\":0", json);
            Assert.DoesNotContain("ErrorMessage", json);
        }
    }
}
