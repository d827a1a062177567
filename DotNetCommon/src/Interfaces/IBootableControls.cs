/*
 * A view model's boot settings: read-only IsBootable, a settable load segment string and sector
 * count, and an emulation type chosen from a read-only list.
 */
using DotNetCommon.ViewModel.Base;
using EngineLib;
using System.Collections.Generic;

namespace DotNetCommon.Interfaces
{
 
   public interface IBootableControls
   {
       bool IsBootable { get; }
       string LoadSegment { get; set; }
       uint SectorsCount { get; set; }  
       List<ViewModelItem<TEmulationType>> EmulationTypesCollection { get; }
       ViewModelItem<TEmulationType> CurrentEmulationType { get; set; }
   }
}
