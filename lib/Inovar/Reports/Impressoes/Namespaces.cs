// Namespaces the R7 report files import without using any of their types (the markers are named per helper so
// they merge with others).
namespace i9.endpoint.api.ef { internal static class R7NamespaceMarker { } }
