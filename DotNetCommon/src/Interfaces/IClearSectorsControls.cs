/*
 * Clear-sectors options: a settable checkbox state, a read-only enabled flag, and settable start
 * and end sectors.
 */
using DotNetCommon.ViewModel;

namespace DotNetCommon.Interfaces
{
   public interface IClearSectorsControls
   {
       bool IsClearSectorsChecked { get; set; }
       bool IsClearSectorsEnabled { get; }
       uint StartSector { get; set; }
       uint EndSector { get; set; }
   }
}
