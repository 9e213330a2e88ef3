/*
 * Holds the device user's id, name, settings and subscribed games, plus the static Current user
 * that other code reads, e.g. Turn.IsUser compares a turn's UserId with Current.Id. Each setter
 * raises PropertyChanged only when the value differs, by reference for the collection. Opt-in
 * serialization writes only the JsonProperty members, so Current itself is never stored.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using AllGames_Together.Helpers;
using Newtonsoft.Json;

namespace AllGames_Together.Models
{
    /// <summary>
    /// The user of this device with its settings and subscribed games. Opt-in serialization.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class User : INotifyPropertyChanged
    {
        /// <summary>
        /// Turns store this id as their UserId; IsUser compares the two with string.Equals, so case
        /// matters.
        /// </summary>
        private string _id;
        private string _username;
        private int _appVersion;
        private bool _sound;
        private bool _vibrate;
        private bool _autoConfirm;
        /// <summary>
        /// Starts empty, so a newly made user has no subscribed games until some are added.
        /// </summary>
        private ObservableCollection<SubscribedGame> _subscribedGames = new ObservableCollection<SubscribedGame>();

        /// <summary>
        /// The user the app runs for.
        /// </summary>
        public static User Current { get; set; }

        [JsonProperty]
        public string Id
        {
            get { return _id; }
            set { if (value == _id) return; _id = value; OnPropertyChanged(); }
        }

        [JsonProperty]
        public string Username
        {
            get { return _username; }
            set { if (value == _username) return; _username = value; OnPropertyChanged(); }
        }

        [JsonProperty]
        public int AppVersion
        {
            get { return _appVersion; }
            set { if (value == _appVersion) return; _appVersion = value; OnPropertyChanged(); }
        }

        [JsonProperty]
        public bool Sound
        {
            get { return _sound; }
            set { if (value == _sound) return; _sound = value; OnPropertyChanged(); }
        }

        [JsonProperty]
        public bool Vibrate
        {
            get { return _vibrate; }
            set { if (value == _vibrate) return; _vibrate = value; OnPropertyChanged(); }
        }

        [JsonProperty]
        public bool AutoConfirm
        {
            get { return _autoConfirm; }
            set { if (value == _autoConfirm) return; _autoConfirm = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Read and written through its own converter rather than the default collection handling.
        /// </summary>
        [JsonProperty]
        [JsonConverter(typeof(SubscribedGamesJsonConverter))]
        public ObservableCollection<SubscribedGame> SubscribedGames
        {
            get { return _subscribedGames; }
            set { if (value == _subscribedGames) return; _subscribedGames = value; OnPropertyChanged(); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Listeners get the name of the setter's property, e.g. "Username".
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
