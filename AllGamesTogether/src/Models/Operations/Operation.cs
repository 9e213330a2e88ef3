/*
 * Abstract base for an action on one game, identified by GameId. Subclasses supply their Kind,
 * their error text and Execute, which yields a string result. CanExecute and MustExecute both
 * return true unless overridden.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace AllGames_Together.Models.Operations
{
    public abstract class Operation
    {
        [JsonProperty]
        public abstract OperationKind Kind { get; }

        [JsonProperty]
        public string GameId { get; set; }

        [JsonIgnore]
        public abstract string ErrorMessage { get; }
        public abstract Task<string> Execute();

        protected Operation()
        {
        }

        protected Operation(string gameId)
        {
            GameId = gameId;
        }

        public virtual async Task<bool> CanExecute()
        {
            return true;
        }

        public virtual bool MustExecute()
        {
            return true;
        }
    }
}
