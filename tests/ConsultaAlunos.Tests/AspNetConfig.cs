using System.Configuration;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Web.Configuration;
using System.Web.Security;

namespace ConsultaAlunos.Tests
{
    /// <summary>
    /// Outside a hosted ASP.NET application Mono's System.Web reads only the machine's web.config (no role manager) and, once
    /// started, routes ConfigurationManager through it (losing the test config's connection strings). In-process tests give the
    /// role manager the test config's roleManager section (Web.config's) and keep ConfigurationManager on the test config.
    /// Requests run in the culture of Web.config's globalization section, as the host runs them.
    /// </summary>
    internal static class AspNetConfig
    {
        public static void Apply()
        {
            var section = ConfigurationManager.GetSection("system.web/roleManager") as RoleManagerSection;
            var configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic);
            var before = configSystem?.GetValue(null);
            RuntimeHelpers.RunClassConstructor(typeof(Roles).TypeHandle);
            configSystem?.SetValue(null, before);
            typeof(Roles).GetField("config", BindingFlags.Static | BindingFlags.NonPublic)?.SetValue(null, section);
            var globalization = (GlobalizationSection)ConfigurationManager.GetSection("system.web/globalization");
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo(globalization.Culture);
            CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo(globalization.UICulture);
        }
    }
}
