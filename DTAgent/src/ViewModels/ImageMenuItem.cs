/*
 * A bindable image entry with a display name and a path, each raising PropertyChanged with its own
 * name when set.
 */
using JalraLia.NET.Common.Utils.Clases;

namespace DTAgent.ViewModels
{
    public class ImageMenuItem : NotifyPropertyChangedObject
    {
        private string _name;
        private string _path;

        public string Name
        {
            get { return _name; }
            set
            {
                // An equal value returns early, so no change event fires.
                if (_name == value)
                    return;

                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public string Path
        {
            get { return _path; }
            set
            {
                if (_path == value)
                    return;

                _path = value;
                OnPropertyChanged("Path");
            }
        }
    }
}
