/*
 * Represents a game participant as a bindable, JSON-serializable record of username, user id and
 * app version, plus a selection flag that is not saved. Setters ignore equal values and raise
 * PropertyChanged, while the constructors write the fields directly and raise nothing. The static
 * factories build either the signed-in user or a local second player. That second player's fixed
 * id "player2" is what IsPlayer2 tests for.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using AllGamesLib;
using AllGamesLib.Interfaces;
using Newtonsoft.Json;

namespace AllGames_Together.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Player : ISelectable, INotifyPropertyChanged
    {
        private string _userId;
        private int _appVersion;
        private string _username;
        private bool _isSelected;

        public Player()
        {
        }

        public Player(string username)
        {
            _username = username;
        }

        public Player(string username, string userId, int appVersion)
        {
            _userId = userId;
	        _username = username;
	        _appVersion = appVersion;
        }

        [JsonProperty("AppVersion")]
        public int AppVersion
        {
            get { return _appVersion; }
            set
            {
                if (value == _appVersion) return;
                _appVersion = value;
                OnPropertyChanged();
            }
        }

        [JsonProperty("Username")]
        public string Username
        {
            get { return _username; }
            set
            {
                if (value == _username) return;
                _username = value;
                OnPropertyChanged();
            }
        }

        [JsonProperty("UserId")]
        public string UserId
        {
            get { return _userId; }
            set
            {
                if (value == _userId) return;
                _userId = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Reads the current user's id each time it is evaluated. string.Equals also treats two
        /// null ids as equal.
        /// </summary>
        [JsonIgnore]
        public bool IsUser => string.Equals(UserId, User.Current.Id);

        [JsonIgnore]
        public bool IsPlayer2 => string.Equals(UserId, "player2");

	    public override string ToString()
        {
            // Returns Username, which is null for a Player built with the parameterless
            // constructor until it is set.
            return Username;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Kept out of the JSON, so selection is never saved or restored with the player.
        /// </summary>
        [JsonIgnore]
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value == _isSelected) return;
                _isSelected = value;
                OnPropertyChanged();
            }
        }

        public static Player FromUser()
        {
            // Copies the current user's values at call time. Later changes to User.Current do not
            // reach this Player.
            return new Player(User.Current.Username, User.Current.Id, User.Current.AppVersion);
        }

        public static Player GetPlayer2()
        {
            return new Player(AppResources.Player_2, "player2", User.Current.AppVersion);
        }
    }
}
