/*
 * Flag set for collection access; UpdatedContent (6) includes the ModifyExistingContent bit (2)
 * plus bit 4.
 */
using System;

namespace DotNetCommon.Annotations
{

  [Flags]
  public enum CollectionAccessType
  {
    None = 0,
    Read = 1,
    ModifyExistingContent = 2,
    UpdatedContent = 6,
  }

}
