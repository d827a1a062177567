/*
 * Keeps an audio project's tracks in two lists in step: the engine's audio list, created in the
 * constructor, and the Tracks collection the view binds to. AddFiles and Clear change both lists
 * at the same positions and keep PlannedSpace equal to the summed file sizes. CanMoveToNextPage
 * refuses an empty project before the base checks run.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using EngineLib;
using DotNetCommon.Utils;
using DotNetCommon.ViewModel.Wizards.Base;

namespace DotNetCommon.ViewModel.Wizards.Pages
{
    /// <summary>
    /// The audio project: the tracks, kept in the engine's audio list that is burned or saved as
    /// an image, the CD-Text and the burn options.
    /// </summary>
    public class AudioProjectVM : DataAudioDeviceSelectionVM
    {
        public IAudioList m_AudioList;
        private readonly ObservableCollection<AudioData> _tracks = new ObservableCollection<AudioData>();
        private string _cdTextTitle = "";
        private string _cdTextPerformer = "";
        private bool _deleteFiles;
        private bool _isDAO;

        public AudioProjectVM(DTWizardBase wizard, bool isBurnMode, bool isEditMode) : base(wizard, isBurnMode, isEditMode)
        {
            EngineHelper.DaemonEngine.GetMediaManager().CreateAudioList(out m_AudioList);
        }

        public ObservableCollection<AudioData> Tracks
        {
            get { return _tracks; }
        }

        public string CDTextTitle
        {
            get { return _cdTextTitle; }
            set { SetProperty(ref _cdTextTitle, value, "CDTextTitle"); }
        }

        public string CDTextPerformer
        {
            get { return _cdTextPerformer; }
            set { SetProperty(ref _cdTextPerformer, value, "CDTextPerformer"); }
        }

        /// <summary>
        /// Delete the source files after the burn.
        /// </summary>
        public bool DeleteFiles
        {
            get { return _deleteFiles; }
            set { SetProperty(ref _deleteFiles, value, "DeleteFiles"); }
        }

        /// <summary>
        /// Disc-at-once; otherwise track-at-once.
        /// </summary>
        public bool IsDAO
        {
            get { return _isDAO; }
            set { SetProperty(ref _isDAO, value, "IsDAO"); }
        }

        /// <summary>
        /// Inserts the files as tracks from position index on; each new track is scrolled into
        /// view.
        /// </summary>
        public void AddFiles(int index, StringCollection files)
        {
            foreach (string file in files)
            {
                // The track is built before either list is touched. FileInfo.Length throws for a
                // missing file, so that file goes into neither list, while the files before it
                // stay added.
                AudioData track = new AudioData(file);
                m_AudioList.InsertItem(index, file);
                // index++ keeps the files in their given order: index 2 with files a and b puts a
                // at 2 and b at 3, the same as in the engine list.
                _tracks.Insert(index++, track);
                PlannedSpace += track.Size;
                EventAggregator.FireScrollingIntoView(track);
            }
            // Raised once, after the loop, because the track count decides whether Next is
            // allowed.
            OnPropertyChanged("NextIsEnabled");
        }

        public void Clear()
        {
            m_AudioList.Clear();
            _tracks.Clear();
            // Only the tracks, the size and the CD-Text return to empty; DeleteFiles and IsDAO
            // keep their values.
            PlannedSpace = 0;
            CDTextTitle = "";
            CDTextPerformer = "";
            OnPropertyChanged("NextIsEnabled");
        }

        public override bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
        {
            // A locked wizard shows its pages without running them, so Next is allowed without any
            // checks.
            if (!Wizard.IsWizardUnlocked && !Wizard.FullyUnlocked)
                return true;

            // Returning here leaves the error set. The base call would clear it when everything
            // passes.
            if (_tracks.Count == 0)
            {
                ErrorText.TranslationId = 8308;
                ErrorMessageImage = MessageBoxImage.Warning;
                return false;
            }

            return base.CanMoveToNextPage(resetErrorState, notifyLinkedModel);
        }
    }
}
