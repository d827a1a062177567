using System.IO;

namespace DotNetCommon.ViewModel.Wizards.Pages
{
    /// <summary>
    /// A track of the audio project: an audio file or an audio image.
    /// </summary>
    public class AudioData
    {
        public AudioData(string path)
        {
            Path = path;
            Size = new FileInfo(path).Length;
        }

        public string Path { get; private set; }

        public string Name
        {
            get { return System.IO.Path.GetFileNameWithoutExtension(Path); }
        }

        public long Size { get; private set; }
    }
}
