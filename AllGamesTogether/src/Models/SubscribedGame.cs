/*
 * Records one game the user follows, by id and GameType, as a bindable object whose two
 * JsonProperty members are the only ones serialized. Setters ignore equal values and raise
 * PropertyChanged. The two-argument constructor assigns the fields directly, so building one
 * raises no notifications.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace AllGames_Together.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public class SubscribedGame : INotifyPropertyChanged
    {
        private string _gameId;
        private GameType _type;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Leaves GameId null and Type at the enum's default value until the properties are set.
        /// </summary>
        public SubscribedGame()
        {
        }

        public SubscribedGame(string gameId, GameType type)
        {
            _gameId = gameId;
            _type = type;
        }

        [JsonProperty]
        public string GameId
        {
            get { return _gameId; }
            set
            {
                if (value == _gameId) return;
                _gameId = value;
                OnPropertyChanged();
            }
        }

        [JsonProperty]
        public GameType Type
        {
            get { return _type; }
            set
            {
                if (value == _type) return;
                _type = value;
                OnPropertyChanged();
            }
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
