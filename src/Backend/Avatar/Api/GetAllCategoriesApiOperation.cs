/*
 * Defines a GET to the fixed categories path, with the reply parsed as an AvatarCategory array;
 * sending and parsing are left to the base operation.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Avatar.Api
{
    public class GetAllCategoriesApiOperation : BaseAuthApiGatewayOperation<AvatarCategory[]>
    {
        private const string Path = "/avatars/parts/categories";
        
        public GetAllCategoriesApiOperation(CancellationToken cancellationToken = default) : base(new HttpMethod("GET"), Path, cancellationToken)
        {
        }
    }
}
