/*
 * Holds a game's state for the scene and for storage: id, status, multiplayer variant and the
 * players, turns and messages as observable collections. Each setter raises PropertyChanged only
 * when the value differs; for collections that means another reference, so changes inside a
 * collection raise nothing here. With opt-in serialization only the JsonProperty members are
 * stored, the collections through their own converters, while the LastTurn helpers are computed
 * from Turns each time.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using AllGames_Together.Helpers;
using AllGamesLib.Enums;
using CocosSharp;
using Newtonsoft.Json;

namespace AllGames_Together.Models
{
    /// <summary>
    /// A game played on a Cocos scene, with its players, turns and messages. The turn being played
    /// is the last one in Turns. Opt-in serialization.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class CocosGame : INotifyPropertyChanged
    {
        private string _id;
        private GameStatus _status;
        private MultiplayerVariant _multiplayerVariant;
        /// <summary>
        /// The collections start empty, so players and turns can be added to a new game at once.
        /// </summary>
        private ObservableCollection<Player> _players = new ObservableCollection<Player>();
        private ObservableCollection<Turn> _turns = new ObservableCollection<Turn>();
        private ObservableCollection<Message> _messages = new ObservableCollection<Message>();

        [JsonProperty]
        public string Id
        {
            get { return _id; }
            set { if (value == _id) return; _id = value; OnPropertyChanged(); }
        }

        [JsonProperty]
        public GameStatus Status
        {
            get { return _status; }
            set { if (value == _status) return; _status = value; OnPropertyChanged(); }
        }

        [JsonProperty]
        public MultiplayerVariant MultiplayerVariant
        {
            get { return _multiplayerVariant; }
            set { if (value == _multiplayerVariant) return; _multiplayerVariant = value; OnPropertyChanged(); }
        }

        [JsonProperty]
        [JsonConverter(typeof(PlayersJsonConverter))]
        public ObservableCollection<Player> Players
        {
            get { return _players; }
            set { if (value == _players) return; _players = value; OnPropertyChanged(); }
        }

        [JsonProperty]
        [JsonConverter(typeof(TurnsJsonConverter))]
        public ObservableCollection<Turn> Turns
        {
            get { return _turns; }
            // Assigning the same collection does nothing; assigning the stored turns on reload
            // raises PropertyChanged.
            set { if (value == _turns) return; _turns = value; OnPropertyChanged(); }
        }

        [JsonProperty]
        [JsonConverter(typeof(MessagesJsonConverter))]
        public ObservableCollection<Message> Messages
        {
            get { return _messages; }
            set { if (value == _messages) return; _messages = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// The size of the scene the game is drawn on, in design units.
        /// </summary>
        public abstract CCSize DesignResolution { get; }

        /// <summary>
        /// The turn being played; null when there are no turns.
        /// </summary>
        public Turn LastTurn => Turns.LastOrDefault();

        /// <summary>
        /// The latest turn whose HasValidData is true, or null.
        /// </summary>
        public Turn LastTurnWithData => Turns.LastOrDefault(t => t.HasValidData);

        /// <summary>
        /// IsUser reads User.Current.Id, so User.Current must be set before this is read.
        /// </summary>
        public Turn LastTurnFromOpponent => Turns.LastOrDefault(t => !t.IsUser);

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the setter's property, e.g. "Status".
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
