/*
 * Gives CefSharp a new ResourceSchemeHandler for each request on the scheme named by
 * Configs.Scheme.
 */
using CefSharp;

namespace lanrilin.EventHandlers
{
    internal class ResourceSchemeHandlerFactory : ISchemeHandlerFactory
    {
        public IResourceHandler Create(IBrowser browser, IFrame frame, string schemeName, IRequest request)
        {
            return new ResourceSchemeHandler();
        }

        public static string SchemeName => Configs.Scheme;
    }
}
