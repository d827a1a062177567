/*
 * Drives a wizard page that makes an image file from a physical source disc. The constructor picks
 * a default output path and restores the last image type. Each disc change adjusts the image-type
 * list and renames the output after the media label. Going forward checks the license and feature
 * state. For multi-track media saved as ISO it offers a format switch, then creates the target
 * file before the base class continues. While the wizard is neither unlocked nor fully unlocked,
 * page validation passes without any checks, and the Next button text follows the lock state.
 */
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using JalraLia.NET.Engine.Param;
using DotNetCommon.Utils;
using DotNetCommon.ViewModel.Base;
using DotNetCommon.ViewModel.Wizards.Base;
using System;
using System.Linq;
using System.Windows;
using static DotNetCommon.ViewModel.Wizards.Pages.MakeDiscImageAdvancedParamsVM;

namespace DotNetCommon.ViewModel.Wizards.Pages
{
    public class MakeDiscImageVM : MakeDiscImageAdvancedParamsVM
    {
        private bool _advancedOptionsEnabled;

        public MakeDiscImageVM(DTWizardBase wizard)
            : base(wizard)
        {
            ImagePath = Settings.IsCustomFoldersChecked ? Settings.ImagesCustomFolder : Settings.ImagesLastFolder;
            // This runs before CurrentImageType is restored below, so the extension comes from
            // whatever type is current at this point.
            ImagePath = EngineHelper.CorrectPathAndGetUniqueFileName(ImagePath + "NewImage." + CurrentImageTypeStr, false);

            try
            {
                // The stored registry value is used as an index into AvailableImageTypes, with 0
                // as the default. An index out of range or a failed read lands in the catch, which
                // takes the first item, or null if the list is empty.
                CurrentImageType = AvailableImageTypes[JalraLia.NET.Common.Utils.RegistryHelper.GetValue("GuiNamespace", "MakeImageType", 0)];
            }
            catch (Exception)
            {
                CurrentImageType = AvailableImageTypes.FirstOrDefault();
            }

            PageName.TranslationId = 8207;
            PageName.IsUpperCase = true;

            // The field starts false, so this assignment gets past the setter's equality guard and
            // sets the Next button text once.
            AdvancedOptionsEnabled = true;
            // The used-space text is built from a localized format string, so it is re-raised
            // whenever the language changes.
            TranslationManager.Instance.LanguageChanged += (sender, args) =>
                                                            {
                                                                OnPropertyChanged("DT10YouAreUsingSpaceStr");
                                                            };
        }

        public override bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
        {
            // A page whose wizard is locked in both ways always passes, and no validation or error
            // text is set.
            if (!Wizard.IsWizardUnlocked && !Wizard.FullyUnlocked)
            {
                return true;
            }

            if (!WizardPageValidations.IsSourceDiscValid(this))
            {
                return false;
            }

            // Zero used space means nothing was selected, so the error texts and a warning image
            // are set for display.
            if (UsedSpace == 0)
            {
                ErrorText.TranslationId = 8308; // You must select at least one file to make an image from
                ErrorDescription.TranslationId = 8720;  // Please select at least one file
                ErrorMessageImage = MessageBoxImage.Warning;
                return false;
            }

            if (!WizardPageValidations.IsPathParamsValid(this))
            {
                return false;
            }

            // The checks run in a fixed order: source disc, used space, path, free space at the
            // target, then the base checks.
            if (!WizardPageValidations.IsFileSaveAlowedSpaceValidation(this, UsedSpace))
            {
                return false;
            }

            // in case the source disk is valid we validate the other params as we always do
            return base.CanMoveToNextPage(resetErrorState, notifyLinkedModel);
        }

        public override void OnShowPage()
        {
            this.OnPropertyChanged("NextIsEnabled");
            base.OnShowPage();
            this.Refresh();
        }

        public override void SetDefaultValues()
        {
            ImagePath = Settings.IsCustomFoldersChecked ? Settings.ImagesCustomFolder : Settings.ImagesLastFolder;
            ImagePath = EngineHelper.CorrectPathAndGetUniqueFileName(ImagePath + "NewImage." + CurrentImageTypeStr, false);

            base.SetDefaultValues();
        }

        public override void OnCurrentDiscTypeChanged()
        {
            // With no device selected, only the NextIsEnabled notification below is raised.
            if (CurrentPhysicalDevice.Value != null)
            {
                if (EngineHelper.IsAudioCD(CurrentPhysicalDevice.Value.GetDeviceInfo()))
                {
                    // Audio CD added only APE format
                    if (AvailableImageTypes.Count == 3)
                    {
                        AvailableImageTypes.Add(new ViewModelItem<ImageType>(8362, ImageType.APE));
                    }
                }
                else if (AvailableImageTypes.Count == 4)
                {
                    // If APE was selected when a non-audio disc appears, the selection moves to
                    // index 0 before APE is removed. This keeps the selection off a removed item.
                    if (CurrentImageType == AvailableImageTypes.ElementAt(3))
                    {
                        CurrentImageType = AvailableImageTypes.ElementAt(0);
                    }

                    AvailableImageTypes.RemoveAt(3);
                }

                string lbl = CurrentPhysicalDevice.Value.GetMediaLabel();
                if (lbl != "")
                {
                    // Slashes become dots, and other illegal characters are then dropped. For
                    // example, "A/B:C" becomes "A.BC". If nothing is left, ImagePath is kept
                    // unchanged.
                    lbl = lbl.Replace("\\", ".");
                    lbl = lbl.Replace("/", ".");

                    string illegalChars = "/\\:*?\"<>|";
                    for (int i = 0; i < illegalChars.Length; i++)
                    {
                        lbl = lbl.Replace(illegalChars.ElementAt(i).ToString(), "");
                    }

                    if (lbl != "")
                    {
                        string directoryPath = System.IO.Path.GetDirectoryName(ImagePath);
                        ImagePath = EngineHelper.CorrectPathAndGetUniqueFileName(directoryPath + "\\" + lbl + "." + CurrentImageTypeStr, false);
                    }
                }
                else
                {
                    // A disc with an empty label goes back to the NewImage name in the current
                    // folder.
                    string directoryPath = System.IO.Path.GetDirectoryName(ImagePath);
                    ImagePath = EngineHelper.CorrectPathAndGetUniqueFileName(directoryPath + "\\" + "NewImage." + CurrentImageTypeStr, false);
                }
            }

            this.OnPropertyChanged("NextIsEnabled");
        }

        public override void OnReopen()
        {
            string directoryPath = System.IO.Path.GetDirectoryName(ImagePath);
            string filename = System.IO.Path.GetFileNameWithoutExtension(ImagePath);

            // This keeps the folder and base name and swaps in the extension of the current image
            // type.
            ImagePath = EngineHelper.CorrectPathAndGetUniqueFileName(directoryPath + "\\\\" + filename + "." + CurrentImageTypeStr, true);
        }

        public override bool MoveNextPageCommandExecute()
        {
            // The license is checked before the feature state, and a failed feature state stops
            // the move.
            BaseApp.m_License.CheckLicense(false, false);

            if (!Wizard.CheckFeatureState())
            {
                return false;
            }

            // In case of ISO if media is mult-session and MultiSession option is not selected show dialog
            if (CurrentImageType.Value == ImageType.ISO && IsMultiSession())
            {
                // The prompt joins two localized strings. Declining keeps the user on this page.
                string firstPart = DTLocalization.GetString(4489);
                string secondPart;
                if (EngineHelper.IsAudioCD(CurrentPhysicalDevice.Value.GetDeviceInfo()))
                {
                    secondPart = DTLocalization.GetString(4762); //Switch to APE format to keep all session in image file?
                    if (DTMessageBox.Show(Wizard.WizardWindow, firstPart + secondPart, MessageBoxButton.YesNo, MessageBoxImage.Question)
                        != MessageBoxResult.Yes)
                    {
                        return false;
                    }
                    // Index 3 is the APE entry, which is added only when the disc is an audio CD.
                    CurrentImageType = AvailableImageTypes.ElementAt(3);
                }
                else
                {
                    secondPart = DTLocalization.GetString(4761); //Switch to multi session image?
                    if (DTMessageBox.Show(Wizard.WizardWindow, firstPart + secondPart, MessageBoxButton.YesNo, MessageBoxImage.Question)
                        != MessageBoxResult.Yes)
                    {
                        return false;
                    }
                    // Index 0 is the type the data-disc prompt switches to.
                    CurrentImageType = AvailableImageTypes.ElementAt(0);
                }
                // Answering Yes goes on with the new type through the used-space check, the
                // extension refresh, folder creation and the base step below.
            }

            // There is a possibility that reading the source failed for any reason in
            // such a case: UsedSpace == 0 while image type will remain non-Audio.
            // We block this case in order to avoid faulty creation of image files
            if (UsedSpace == 0)
            {
                DTMessageBox.Show(Wizard.WizardWindow, DTLocalization.GetString(8308),
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            // The extension is refreshed after any format switch, so the file created next matches
            // the final type. If folder or file creation fails, the move stops.
            RefreshExtension();
            if (!DSUtils.TryCreateFolderAndFile(ImagePath))
            {
                return false;
            }

            return base.MoveNextPageCommandExecute();
        }

        private bool IsMultiSession()
        {
            // Any media with more than one track counts as multi-session here. A 12-track audio
            // CD, for example, returns true.
            if (CurrentPhysicalDevice.Value.GetDeviceInfo().GetMediaInfo().GetTracksNum() > 1)
            {
                return true;
            }

            return false;
        }

        public bool AdvancedOptionsEnabled
        {
            get { return _advancedOptionsEnabled; }
            set
            {
                // The equality guard skips the notification and the button text reset when the
                // value does not change.
                if (_advancedOptionsEnabled == value)
                {
                    return;
                }

                _advancedOptionsEnabled = value;
                this.OnPropertyChanged("AdvancedOptionsEnabled");
                SetNextButtonText();
            }
        }

        public override void SetNextButtonText()
        {
            // Only IsWizardUnlocked is read here: FullyUnlocked and AdvancedOptionsEnabled do not
            // affect the text.
            if (!Wizard.IsWizardUnlocked)
            {
                _nextButtonText.TranslationId = 9120; // Buy
            }
            else
            {
                _nextButtonText.TranslationId = 8479; // Make image
            }
        }

        public override void Refresh()
        {
            RefreshDevices(); //make sure only available devices are in the list
        }

        public override string DT10YouAreUsingSpaceStr
        {
            get
            {
                // This fallback is returned if the lookup or the formatting throws, for example
                // when a translation has bad placeholders. The exception is swallowed.
                string result = "LOCALIZATION ERROR STRING BAD FORMAT";
                try
                {
                    result = DTLocalization.GetString(8979); // You are using .. GB out of .. GB
                    // Placeholder 0 gets the used size and placeholder 1 gets the maximum, each
                    // formatted as a size string.
                    result = string.Format(result, EngineHelper.GetFileSizeString(UsedSpace), EngineHelper.GetFileSizeString(MaxSpace));
                }
                catch (Exception)
                {
                }
                return result;
            }
        }
    }
}
