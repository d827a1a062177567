// Stand-in for the maker's shared WPF library (JalraLia.NET.Common): a namespace the callers import without using a type of it; an assembly shows a namespace only through a type, hence the internal marker.
namespace JalraLia.NET.Common.Controls { internal static class NamespaceMarker { } }
