// Stand-in for the helper program's other namespace, imported by the wizards, which use nothing from it: a namespace reaches other assemblies only through a type.
namespace DTLiteHelper { internal static class NamespaceMarker { } }
