/*
 * Operation of kind UpdateAppVersion whose Execute does no work and completes with a null result.
 * Its error text comes from AppResources.
 */
using System.Threading.Tasks;
using AllGamesLib;

namespace AllGames_Together.Models.Operations
{
    public class UpdateAppVersionOperation : Operation
    {
        public UpdateAppVersionOperation()
        {
        }

        public UpdateAppVersionOperation(string gameId) : base(gameId)
        {
        }

        public override OperationKind Kind => OperationKind.UpdateAppVersion;

        public override string ErrorMessage => AppResources.ErrorUpdateAppVersionOperation;

        public override async Task<string> Execute()
        {
            return null;
        }
    }
}
