/*
 * A list of wizard page pairs that can look up the first pair whose model matches by == and
 * returns null when none does.
 */
using DotNetCommon.ViewModel.Wizards.Pages.Base;
using System.Collections.Generic;
using System.Linq;

namespace DotNetCommon.ViewModel.Wizards.Base
{
    public class WizardPageViewAndVMCollection : List<WizardPageViewAndModel>
    {
        public WizardPageViewAndModel FindFirstByModel(DTWizardPageBaseVM model)
        {
            return this.FirstOrDefault(vvm => vvm.Model == model);
        }
    }
}
