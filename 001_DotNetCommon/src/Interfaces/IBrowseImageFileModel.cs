using System.Windows.Input;

namespace DotNetCommon.Interfaces {
	/// <summary>
	/// Screen model for picking an image file; BrowseCommand lets the view trigger file choice,
	/// ImagePath holds the result.
	/// </summary>
	public interface IBrowseImageFileModel {
		ICommand BrowseCommand { get; }
		string ImagePath { get; set; }
	}
}
