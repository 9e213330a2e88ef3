/*
 * Holds one chat message as a bindable, JSON-serializable record of text, sender name and id,
 * timestamp and a read flag. Each setter ignores a value equal to the current one and otherwise
 * raises PropertyChanged with its own property name, so bound views refresh only on real changes.
 * CompareTo orders messages newest first.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace AllGames_Together.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Message : IComparable<Message>, INotifyPropertyChanged
	{
		private string _content;
		private DateTimeOffset _time;
		private string _username;
	    private string _senderId;
	    private bool _read;

        public Message()
        {
        }

        /// <summary>
        /// Assigns through the setters rather than the fields. Read is not taken here and stays
        /// false until set.
        /// </summary>
        public Message(string content, string username, string senderId, DateTimeOffset time)
        {
            Content = content;
	        Time = time;
	        Username = username;
	        SenderId = senderId;
        }

        public int CompareTo(Message other)
        {
            // Compares the other message's time to this one, which reverses the natural order so a
            // sort puts the newest first. With this at 10:00 and other at 11:00 the result is
            // positive, so this message sorts after the other. A null other throws.
            return other.Time.CompareTo(Time);
        }

        [JsonProperty]
        public string Content
        {
            get { return _content; }
            set
            {
                if (value == _content) return;
                _content = value;
                OnPropertyChanged();
            }
        }

        [JsonProperty]
        public DateTimeOffset Time
        {
            get { return _time; }
            set
            {
                if (value.Equals(_time)) return;
                _time = value;
                OnPropertyChanged();
            }
        }

        [JsonProperty]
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

        [JsonProperty]
        public string SenderId
        {
            get { return _senderId; }
            set
            {
                if (value == _senderId) return;
                _senderId = value;
                OnPropertyChanged();
            }
        }

        [JsonProperty]
        public bool Read
        {
            get { return _read; }
            set
            {
                if (value == _read) return;
                _read = value;
                OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public string TimeAsText => Time.LocalDateTime.ToString("g");

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
