/*
 * Defines a GET for the parts of one category, with the reply parsed as an AvatarCategoryPart
 * array. A categoryId of "hair" yields /avatars/parts/categories/hair, inserted verbatim without
 * escaping.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Avatar.Api
{
    public class GetUserCategoryPartsApiOperation : BaseAuthApiGatewayOperation<AvatarCategoryPart[]>
    {
        private const string PathTemplate = "/avatars/parts/categories/{0}";
        
        public GetUserCategoryPartsApiOperation(string categoryId, CancellationToken cancellationToken = default) : base(new HttpMethod("GET"), string.Format(PathTemplate, categoryId), cancellationToken)
        {
        }
    }
}
