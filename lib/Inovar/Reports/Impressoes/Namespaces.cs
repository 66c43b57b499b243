// Namespaces the printing report files import without using any of their types (the markers are named per folder so
// they merge with others).
namespace i9.endpoint.api.ef { internal static class NamespaceMarkerImpressoes { } }
