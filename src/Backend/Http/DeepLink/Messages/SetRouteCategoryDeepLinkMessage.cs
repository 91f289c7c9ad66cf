/*
 * Deep link for the set-route-category action. It reads the "category-id" parameter as an integer
 * through the base class's GetInt and exposes it as CategoryId.
 */
using System;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
    public class SetRouteCategoryDeepLinkMessage : BaseSydenorDeepLinkMessage
    {
        public const string UriHostAction = "set-route-category";
        private const string RouteCategoryIdParameterCaption = "category-id";
        
        public int CategoryId { get; }
        
        public SetRouteCategoryDeepLinkMessage(Uri uri) : base(UriHostAction, uri)
        {
            CategoryId = GetInt(RouteCategoryIdParameterCaption);
        }
    }
}
