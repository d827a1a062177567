/*
 * A mutable boolean wrapper that converts implicitly to and from bool.
 */
namespace JalraLia.NET.Common.Utils.PreferencesUtils
{
   public class BooleanSetting
   {
      public BooleanSetting(bool value)
      {
         Value = value;
      }

      public bool Value { get; set; }

      public static implicit operator bool(BooleanSetting setting)
      {
         // A null setting converts to false instead of throwing.
         return setting != null && setting.Value;
      }

      public static implicit operator BooleanSetting(bool value)
      {
         return new BooleanSetting(value);
      }
   }
}
