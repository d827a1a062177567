/*
 * Validates wizard page settings before the wizard proceeds. Each method checks one group of
 * fields on a page view model and stops at the first failing check. On failure it returns false,
 * in most cases after setting the page's ErrorText translation id, sometimes an ErrorDescription
 * or format argument, and the message box icon. On success it returns true and leaves the error
 * fields as they were. Some checks build on others: the disc checks start with
 * IsSourceDeviceValid, IsPasswordParamsTCValid wraps IsPasswordParamsValid, and IsVHDSizeValid
 * calls IsFileSaveAlowedSpaceValidation for fixed images.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

using JalraLia.NET.Common.Interfaces;

using DotNetCommon.Interfaces;
using DotNetCommon.Utils.Extensions;
using DotNetCommon.ViewModel.Wizards.Pages;
using DotNetCommon.ViewModel.Wizards.Pages.Base;

namespace DotNetCommon.Utils {
  public static class WizardPageValidations {
    /// <summary>
    /// These fields are checked only while the bootable option is on. The sector count must match
    /// the shared numeric pattern and be at most 65535, which is passed as the message's format
    /// argument. The load segment must be non-empty hex.
    /// </summary>
    public static bool IsBootableParamsValid<T>(T page) where T : DTWizardPageBaseVM, IBootableControls {
      if (page.IsBootable) {
        // Make sure sectors count is valid
        if (!Validators.NumericRegex.Match(page.SectorsCount.ToString(CultureInfo.InvariantCulture)).Success) {
          page.ErrorText.TranslationId = 8502;
          page.ErrorMessageImage = MessageBoxImage.Exclamation;

          return false;
        }

        if (Convert.ToInt64(page.SectorsCount) > UInt16.MaxValue) {
          page.ErrorText.TranslationId = 8883;
          page.ErrorText.FormatString = UInt16.MaxValue.ToString();
          page.ErrorMessageImage = MessageBoxImage.Exclamation;

          return false;
        }

        // Make sure load segment is filled
        if (String.IsNullOrEmpty(page.LoadSegment) || !HexRegex.Match(page.LoadSegment).Success) {
          page.ErrorText.TranslationId = 8507;
          page.ErrorMessageImage = MessageBoxImage.Exclamation;

          return false;
        }
      }

      return true;
    }
    private static readonly Regex HexRegex = new Regex("^[A-Fa-f0-9]*$");

    /// <summary>
    /// When setting a password is checked, the password must be non-empty unless
    /// checkPasswordForNullAndAmpty is false. It must also equal the confirmation, so two empty
    /// strings pass the match test.
    /// </summary>
    public static bool IsPasswordParamsValid<T>(T page, bool checkPasswordForNullAndAmpty = true)
                    where T : DTWizardPageBaseVM, IPasswordSetModel {
      if (page.IsSetPasswordChecked) {
        if (checkPasswordForNullAndAmpty && String.IsNullOrEmpty(page.Password)) {
          page.ErrorText.TranslationId = 4706;
          page.ErrorMessageImage = MessageBoxImage.Exclamation;

          return false;
        }

        if (page.Password != page.PasswordConfirm) {
          page.ErrorText.TranslationId = 4201;
          page.ErrorMessageImage = MessageBoxImage.Hand;

          return false;
        }
      }

      return true;
    }

    public static bool IsPasswordParamsTCValid<T>(T page)
        where T : CreateTrueCryptVM, IPasswordSetModel {
      // The emptiness check is switched off whenever the key file collection has items, so an
      // empty password is accepted alongside at least one key file.
      return IsPasswordParamsValid(page, !page.KeyFilesItemsCollection.Any());
    }

    public static bool IsSplitParamsValid<T>(T page)
            where T : DTWizardPageBaseVM, ISplitFileControls {
      // A split size of 99 fails and 100 passes. Nothing is checked while splitting is off.
      if (page.IsSplitFileChecked && (page.SplitSize < 100)) {
        page.ErrorText.TranslationId = 4442;
        page.ErrorMessageImage = MessageBoxImage.Exclamation;

        return false;
      }

      return true;
    }

    public static bool IsClearSectorsParamsValid<T>(T page)
            where T : DTWizardPageBaseVM, IClearSectorsControls {
      if (page.IsClearSectorsChecked) {}

      return true;
    }


    /// <summary>
    /// A blank or whitespace-only path and a non-zero code from ValidateDestinationImagePath both
    /// report message 8511.
    /// </summary>
    public static bool IsPathParamsValid<T>(T page)
            where T : DTWizardPageBaseVM, IBrowseImageFileModel {
      // Source file should be filled in
      if ((page.ImagePath == null) || (page.ImagePath.Trim() == "")) {
        page.ErrorText.TranslationId = 8511;
        page.ErrorMessageImage = MessageBoxImage.Exclamation;

        return false;
      }

      // Check if path to the file is valid (including the filename itself)
      if (Validators.ValidateDestinationImagePath(page.ImagePath) != 0) {
        page.ErrorText.TranslationId = 8511;
        page.ErrorMessageImage = MessageBoxImage.Exclamation;

        return false;
      }

      return true;
    }

    public static bool IsPathParamsForExistingImageValid<T>(T page)
            where T : DTWizardPageBaseVM, IBrowseImageFileModel {
      if ((page.ImagePath == null) || (page.ImagePath.Trim() == "")) {
        page.ErrorText.TranslationId = 8725;
        page.ErrorMessageImage = MessageBoxImage.Exclamation;

        return false;
      }

      // Here the validator's non-zero result is itself used as the error text id, with a fixed
      // description added.
      int result = Validators.ValidateExistingImagePath(page.ImagePath);

      if (result != 0) {
        page.ErrorText.TranslationId = result;
        page.ErrorDescription.TranslationId = 8728;
        page.ErrorMessageImage = MessageBoxImage.Exclamation;

        return false;
      }

      return true;
    }

    /// <summary>
    /// The FAT32 file size check runs before the free-space check, so a path failing both reports
    /// the FAT32 message. Each validator returns 0 or an id that becomes the error text.
    /// </summary>
    public static bool IsFileSaveAlowedSpaceValidation<T>(T page, long bytesToSave)
            where T : DTWizardPageBaseVM, IBrowseImageFileModel {
      int result = Validators.ValidateFat32DestinationImageSize(page.ImagePath, bytesToSave);
      if (result != 0) {
        page.ErrorText.TranslationId = result;
        page.ErrorMessageImage = MessageBoxImage.Error;

        return false;
      }

      result = Validators.ValidateDestinationPartitionAvailiableSpace(page.ImagePath, bytesToSave);
      if (result != 0) {
        page.ErrorText.TranslationId = result;
        page.ErrorDescription.TranslationId = 8730;
        page.ErrorMessageImage = MessageBoxImage.Exclamation;

        return false;
      }

      return true;
    }

    public static bool IsDirectoryPathParamsValid<T>(T page, string path)
            where T : DTWizardPageBaseVM {
      // The outer catch turns any exception into message 8503. This covers FileInfo rejecting a
      // null or empty path, and indexing a path shorter than two characters.
      try {
        var fileInfo = new FileInfo(path);
        // A path starting with two backslashes is treated as a network share. Only the directory's
        // existence is checked, and the rooted-path and write tests are skipped.
        if ((path[0] == '\\') && (path[1] == '\\')) {
          try {
            var di = new DirectoryInfo(path);
            if (!di.Exists) {
              page.ErrorText.TranslationId = 4650;
              page.ErrorMessageImage = MessageBoxImage.Exclamation;

              return false;
            }
          }
          catch (Exception) {
            page.ErrorText.TranslationId = 4650;
            page.ErrorMessageImage = MessageBoxImage.Exclamation;

            return false;
          }

          return true;
        } else if (!(Path.IsPathRooted(path) && path.Contains(":\\")) ||
            ((fileInfo.Directory != null) && !fileInfo.Directory.Root.Exists)) {
          // This is reached when a path is not rooted with ':\' or its drive root is missing. For
          // example, "data\out" is not rooted, and "Q:\out" fails on a machine without drive Q.
          page.ErrorText.TranslationId = 8503;
          page.ErrorMessageImage = MessageBoxImage.Exclamation;

          return false;
        }

        // Check if destination directory does exist
        try {
          var di = new DirectoryInfo(path);
          if (!di.Exists) {
            page.ErrorText.TranslationId = 6095;
            page.ErrorMessageImage = MessageBoxImage.Exclamation;

            return false;
          }

          // Check if destination directory is accessible for write
          try {
            // A randomly named file opened with a one-byte buffer and DeleteOnClose probes write
            // access and is removed on dispose. Any failure reports 6274 with description 6275.
            using (File.Create(Path.Combine(path, Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose)) {
            }
          }
          catch {
            page.ErrorText.TranslationId = 6274;
            page.ErrorDescription.TranslationId = 6275;
            page.ErrorMessageImage = MessageBoxImage.Exclamation;

            return false;
          }
        }
        catch (Exception) {
          page.ErrorText.TranslationId = 6095;
          page.ErrorMessageImage = MessageBoxImage.Exclamation;

          return false;
        }
      }
      catch (Exception) {
        page.ErrorText.TranslationId = 8503;
        page.ErrorMessageImage = MessageBoxImage.Exclamation;

        return false;
      }

      return true;
    }

    public static bool IsSourceDeviceValid<T>(T page)
            where T : DeviceInfo {
      // A device list that is still refreshing produces a notice. A null CurrentPhysicalDevice
      // fails without setting any message, and an entry whose Value is null gets 8324.
      if (page.IsRefreshing) {
        page.ErrorText.TranslationId = 5238;
        page.ErrorMessageImage = MessageBoxImage.Asterisk;

        return false;
      }

      if (page.CurrentPhysicalDevice == null) {
        return false;
      }

      if (page.CurrentPhysicalDevice.Value == null) {
        page.ErrorText.TranslationId = 8324;
        page.ErrorMessageImage = MessageBoxImage.Error;

        return false;
      }

      return true;
    }

    public static bool IsBurnToDiscValid<T>(T page)
            where T : DeviceInfo {
      if (!IsSourceDeviceValid(page)) {
        return false;
      }

      // Disk type dtNO_MEDIA or a raw value of 0 counts as no medium. Erase wizards get 8989 and
      // other wizards 8719; the method returns false either way.
      if ((page.CurrentDiskType == EngineLib.DiskType.dtNO_MEDIA) ||
          ((int)page.CurrentDiskType == 0)) {
        if (page.CurrentPhysicalDevice.Value != null) {
          if (page.Wizard.WizardType == ViewModel.Wizards.Base.ProjectType.EraseDisc) {
            page.ErrorText.TranslationId = 8989;
            page.ErrorMessageImage = MessageBoxImage.Exclamation;
          } else {
            page.ErrorText.TranslationId = 8719;
            page.ErrorMessageImage = MessageBoxImage.Exclamation;
          }
        } else {
          page.ErrorText.TranslationId = 0;
        }

        return false;
      }

      return true;
    }

    public static bool IsSourceDiscValid<T>(T page)
            where T : DeviceInfo {
      if (!IsSourceDeviceValid(page)) {
        return false;
      }

      // This is the same no-medium test as for burning, but with message 8720 for every wizard
      // type.
      if ((page.CurrentDiskType == EngineLib.DiskType.dtNO_MEDIA) ||
          ((int)page.CurrentDiskType == 0)) {
        if (page.CurrentPhysicalDevice.Value != null) {
          page.ErrorText.TranslationId = 8720;
          page.ErrorMessageImage = MessageBoxImage.Exclamation;
        } else {
          page.ErrorText.TranslationId = 0;
        }

        return false;
      }

      return true;
    }

    public static bool IsVHDSizeValid<T>(T page, bool isFixed)
        where T : DTWizardPageBaseVM, ISizeSelectionControls, IBrowseImageFileModel {
      // Bytes are computed as Size times 1024 raised to the SizeMeasurement's integer value, and
      // the accepted range is 64 MiB to 2 TiB inclusive. For example, Size 32 with a measurement
      // value of 2 gives 32 MiB, which fails.
      if ((page.Size * Math.Pow(1024, (int)page.SizeMeasurement) < 64 * Math.Pow(1024, 2)) ||
          (page.Size * Math.Pow(1024, (int)page.SizeMeasurement) > 2 * Math.Pow(1024, 4))) {
        page.ErrorMessageImage = MessageBoxImage.Error;
        page.ErrorText.TranslationId = 8505;

        return false;
      }

      // The destination FAT32 and free-space checks run on the computed byte count only when
      // isFixed is set.
      if (isFixed &&
          !IsFileSaveAlowedSpaceValidation(page, (long)(page.Size * Math.Pow(1024, (int)page.SizeMeasurement)))) {
        return false;
      }

      return true;
    }
  }
}
