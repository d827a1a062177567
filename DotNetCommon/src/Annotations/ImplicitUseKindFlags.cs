/*
 * Flags for kinds of implicit use; Default is 7, which combines Access, Assign and
 * InstantiatedWithFixedConstructorSignature.
 */
using System;

namespace DotNetCommon.Annotations
{
 
  [Flags]
  public enum ImplicitUseKindFlags
  {
    Default = 1 + 2 + 4,
    Access = 1,
    Assign = 2,
    InstantiatedWithFixedConstructorSignature = 4,
    InstantiatedNoFixedConstructorSignature = 8
  }

}
