/*
 * Chess turn that adds the piece data for one move to the base Turn and always reports
 * GameType.Chess. The three int arrays and the string are bindable and serialized.
 */
using System;
using Newtonsoft.Json;

namespace AllGames_Together.Models.Turns
{
    public class ChessTurn : Turn
    {
        private int[] _setPiece;
	    private int[] _removedPiece;
	    private int[] _movedPiece;
	    private string _transformedPiece;

        public ChessTurn()
        {
        }

        public ChessTurn(string userId, DateTimeOffset time, int index) : base(userId, time, index)
        {
        }

        [JsonProperty]
        public override GameType Type => GameType.Chess;

        [JsonProperty]
        public int[] SetPiece
        {
            get { return _setPiece; }
            set
            {
                // object.Equals compares arrays by reference, here and in the RemovedPiece and
                // MovedPiece setters. Assigning a new array with the same contents still notifies,
                // while changing the stored array in place raises nothing.
                if (Equals(value, _setPiece)) return;
                _setPiece = value;
                OnPropertyChanged();
            }
        }

        [JsonProperty]
        public int[] RemovedPiece
        {
            get { return _removedPiece; }
            set
            {
                if (Equals(value, _removedPiece)) return;
                _removedPiece = value;
                OnPropertyChanged();
            }
        }

        [JsonProperty]
        public int[] MovedPiece
        {
            get { return _movedPiece; }
            set
            {
                if (Equals(value, _movedPiece)) return;
                _movedPiece = value;
                OnPropertyChanged();
            }
        }

        [JsonProperty]
        public string TransformedPiece
        {
            get { return _transformedPiece; }
            set
            {
                if (value == _transformedPiece) return;
                _transformedPiece = value;
                OnPropertyChanged();
            }
        }


	    [JsonIgnore]
        public override bool HasValidData => SetPiece != null;
    }
}
