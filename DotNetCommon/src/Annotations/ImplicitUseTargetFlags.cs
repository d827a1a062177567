/*
 * Target flags where Default equals Itself (1), and WithMembers (3) is Itself plus Members.
 */
using System;

namespace DotNetCommon.Annotations
{
  [Flags]
  public enum ImplicitUseTargetFlags
  {
    Default = 1,
    Itself = 1, 
    Members = 2
    ,
    WithMembers = 3

  }

}
