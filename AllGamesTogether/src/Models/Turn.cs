using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using AllGames_Together.Models.Turns;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AllGames_Together.Models
{
    /// <summary>
    /// One player's turn in a game. Opt-in serialization; each kind of game adds its move's data.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class Turn : INotifyPropertyChanged
    {
        private string _userId;
        private DateTimeOffset _time;
        private int _index;
        private SpecialTurn _specialTurn;

        protected Turn()
        {
        }

        protected Turn(string userId, DateTimeOffset time, int index)
        {
            _userId = userId;
            _time = time;
            _index = index;
        }

        [JsonProperty]
        public abstract GameType Type { get; }

        [JsonIgnore]
        public abstract bool HasValidData { get; }

        [JsonProperty]
        public string UserId
        {
            get { return _userId; }
            set { if (value == _userId) return; _userId = value; OnPropertyChanged(); }
        }

        [JsonProperty]
        public DateTimeOffset Time
        {
            get { return _time; }
            set { if (value.Equals(_time)) return; _time = value; OnPropertyChanged(); }
        }

        [JsonProperty]
        public int Index
        {
            get { return _index; }
            set { if (value == _index) return; _index = value; OnPropertyChanged(); }
        }

        [JsonProperty]
        public SpecialTurn SpecialTurn
        {
            get { return _specialTurn; }
            set { if (value == _specialTurn) return; _specialTurn = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// True when the current user made this turn.
        /// </summary>
        [JsonIgnore]
        public bool IsUser => string.Equals(UserId, User.Current.Id);

        /// <summary>
        /// The name of the game's player who made this turn.
        /// </summary>
        public string GetName(CocosGame game)
        {
            return game.Players.FirstOrDefault(p => string.Equals(p.UserId, UserId))?.Username;
        }

        /// <summary>
        /// Reads a stored turn as the turn of its kind of game.
        /// </summary>
        public static Turn FromJToken(JToken jToken, GameType type)
        {
            switch (type)
            {
                case GameType.Chess:
                    return jToken.ToObject<ChessTurn>();
                default:
                    throw new ArgumentOutOfRangeException(nameof(type));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
