/*
 * Pairs a view with its model, both read-only after construction. The wizard-page version also
 * sets the UserControl's DataContext to the page view model, so the page's bindings resolve
 * against it.
 */
using System.Windows.Controls;

namespace DotNetCommon.ViewModel.Wizards.Base
{
    public class ViewModelPair<T, U>
    {
        public ViewModelPair(T view, U model)
        {
            this.View = view;
            this.Model = model;
        }
        public T View
        {
            get;
            private set;
        }
        public U Model
        {
            get;
            private set;
        }
    }
    public class WizardPageViewAndModel : ViewModelPair<UserControl, DotNetCommon.ViewModel.Wizards.Pages.Base.DTWizardPageBaseVM>
    {
        public WizardPageViewAndModel(UserControl view, DotNetCommon.ViewModel.Wizards.Pages.Base.DTWizardPageBaseVM model)
            : base(view, model)
        {
            // Set in the constructor, so every pair is bound as soon as it exists; a null view
            // throws here.
            view.DataContext = model;
        }
    }
}
