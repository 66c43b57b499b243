// Stand-in for Telerik.Reporting (NuGet serves none): the namespaces that files in the build import; the report
// classes come with the reports that use them.
namespace Telerik.Reporting { internal static class NamespaceMarker { } }
namespace Telerik.Reporting.Processing { internal static class NamespaceMarker { } }
