/*
 * Internal contract: a settable current speed chosen from an observable speed list, plus a
 * read-only enabled flag.
 */
using System.Collections.ObjectModel;
using DotNetCommon.ViewModel.Base;
using EngineLib;

namespace DotNetCommon.Interfaces
{
    internal interface IBurnSpeedSelectionModel
    {
        bool IsSpeedEnabled { get; }
        ViewModelItem<TSpeed> CurrentSpeed { get; set; }
        ObservableCollection<ViewModelItem<TSpeed>> SpeedsCollection { get; }
    }
}
