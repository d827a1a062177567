/*
 * Contract pairing a browse command with a settable image path.
 */
using System.Windows.Input;

namespace JalraLia.NET.Common.Interfaces {
	public interface IBrowseImageFileModel {
		ICommand BrowseCommand { get; }
		string ImagePath { get; set; }
	}
}
