/*
 * An immutable pair of the path shown to the user and its URI for a network device.
 */
namespace DotNetCommon.Structs
{
   public struct NetworkDevicePath
   {
      public string VisiblePath { get; private set; }
      public string Uri { get; private set; }

      /// <summary>
      /// Chaining to this() assigns every field first, which a struct constructor must do before it
      /// can call the auto-property setters.
      /// </summary>
      public NetworkDevicePath(string visiblePath, string uri)
         : this()
      {
         VisiblePath = visiblePath;
         Uri = uri;
      }
   }
}
