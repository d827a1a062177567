using System.Windows.Controls;

namespace DotNetCommon.ViewModel.Wizards.Base
{
	///<summary>
	///	A generic utility class that pairs a ViewModel with a corresponding View
	///	for use as ContentControls in Wizards.
	///	When instantiated with a View, the View's DataContext will be set to the
	///	ViewModel.
	///</summary>
	public class ViewModelPair<U>
	{
		/// <summary>
		/// The view may be null, in which case only the model is kept and no DataContext is
		/// assigned.
		/// </summary>
		public ViewModelPair(UserControl view, U model)
		{
			View = view;
			Model = model;
			// The DataContext is set here so the view binds to this model without any XAML wiring.
			if (View != null) View.DataContext = model;
		}

		public UserControl View { get; private set; }
		public U Model { get; private set; }
	}
}
