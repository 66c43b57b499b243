// Stand-in for Nancy 1.x (NuGet serves none): Nancy.Extensions (request helpers) and Nancy.Validation, whose
// namespace the files import though they call nothing in it.
using System.Net;

namespace Nancy.Extensions
{
    public static class RequestExtensions
    {
        // True for a request from this machine (or made in-process, with no address).
        public static bool IsLocal(this Request request) =>
            string.IsNullOrEmpty(request.UserHostAddress) || (IPAddress.TryParse(request.UserHostAddress, out var ip) && IPAddress.IsLoopback(ip));
    }
}

namespace Nancy.Validation
{
    // Declares the namespace that `using Nancy.Validation;` in src names.
    internal static class NamespaceMarker { }
}
