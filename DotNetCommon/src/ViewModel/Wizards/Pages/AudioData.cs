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

        public long Size { get; private set; }
    }
}
