// Stand-in for the maker's shared WPF library (JalraLia.NET.Common): namespaces the callers import without using a type of them; an assembly shows a namespace only through a type, hence the internal markers.
namespace JalraLia.NET.Common.Controls { internal static class NamespaceMarker { } }
namespace JalraLia.NET.Common.View.WindowsManagement { internal static class NamespaceMarker { } }
namespace JalraLia.NET.Common.View.SecondaryWindows.ActivationMessageBox { internal static class NamespaceMarker { } }
namespace JalraLia.NET.Common.View.SecondaryWindows.MessageBoxManagement { internal static class NamespaceMarker { } }
namespace JalraLia.NET.Common.View.SecondaryWindows.InformationDialog { internal static class NamespaceMarker { } }
namespace JalraLia.NET.Common.View.SecondaryWindows.ProgressDialog { internal static class NamespaceMarker { } }
namespace JalraLia.NET.Common.View.Controls.WaterMark { internal static class NamespaceMarker { } }
namespace JalraLia.NET.Common.Wpf { internal static class NamespaceMarker { } }
namespace JalraLia.NET.Common.Dialogs { internal static class NamespaceMarker { } }
