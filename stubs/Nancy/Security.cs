// Stand-in for Nancy 1.x (NuGet serves none): user identity, module security checks (401/403), and
// stateless authentication (a function of the context sets CurrentUser before routing).
using System;
using System.Collections.Generic;
using System.Linq;
using Nancy.Bootstrapper;
using Nancy.Security;

namespace Nancy.Security
{
    public interface IUserIdentity
    {
        string UserName { get; }
        IEnumerable<string> Claims { get; }
    }

    public static class UserIdentityExtensions
    {
        public static bool IsAuthenticated(this IUserIdentity user) => user != null && !string.IsNullOrWhiteSpace(user.UserName);
    }

    public static class ModuleSecurity
    {
        // Before the route runs: adds the hook to the module's Before pipeline. While it runs: checks now, and a
        // Response from the hook ends the request.
        public static void AddBeforeHookOrExecute(this INancyModule module, Func<NancyContext, Response> hook, string name = "")
        {
            if (!module.RouteExecuting)
            {
                module.Before.AddItemToEndOfPipeline(hook);
                return;
            }
            var response = hook(module.Context);
            if (response != null) throw new RouteExecutionEarlyExitException(response, name);
        }

        public static void RequiresAuthentication(this INancyModule module)
        {
            module.AddBeforeHookOrExecute(ctx => ctx.CurrentUser.IsAuthenticated() ? null : new Response { StatusCode = HttpStatusCode.Unauthorized }, "Requires Authentication");
        }

        public static void RequiresAnyClaim(this INancyModule module, params string[] requiredClaims)
        {
            module.AddBeforeHookOrExecute(ctx =>
            {
                if (!ctx.CurrentUser.IsAuthenticated()) return new Response { StatusCode = HttpStatusCode.Unauthorized };
                var claims = ctx.CurrentUser.Claims ?? Enumerable.Empty<string>();
                return requiredClaims.Any(claims.Contains) ? null : new Response { StatusCode = HttpStatusCode.Forbidden };
            }, "Requires Any Claim");
        }
    }
}

namespace Nancy.Authentication.Stateless
{
    public class StatelessAuthenticationConfiguration
    {
        public StatelessAuthenticationConfiguration(Func<NancyContext, IUserIdentity> getUserIdentity)
        {
            GetUserIdentity = getUserIdentity ?? throw new ArgumentNullException(nameof(getUserIdentity));
        }

        public Func<NancyContext, IUserIdentity> GetUserIdentity { get; }
    }

    public static class StatelessAuthentication
    {
        public static void Enable(IPipelines pipelines, StatelessAuthenticationConfiguration configuration)
        {
            // A token the lookup can't read (bad signature, malformed) leaves the request without a user.
            pipelines.BeforeRequest.AddItemToEndOfPipeline(ctx =>
            {
                try
                {
                    ctx.CurrentUser = configuration.GetUserIdentity(ctx);
                }
                catch (Exception)
                {
                    ctx.CurrentUser = null;
                }
                return null;
            });
        }
    }
}
