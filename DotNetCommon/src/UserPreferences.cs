/*
 * Keeps an in-memory copy of the application's stored settings with change notification. The
 * constructor loads each value from the settings store straight into the fields, so no change
 * events fire at startup. Setters raise PropertyChanged only when a value actually changes. Save
 * writes the fields back, mirrors ConfirmUnmountAll to the registry and persists the store.
 * ResetToDefaults applies stored defaults through the setters of matching properties without
 * saving.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.Utils.Clases;
using DotNetCommon.Properties;

namespace DotNetCommon
{
	public class UserPreferences : NotifyPropertyChangedObject
	{
		private Uri _currentThemeUri;
		public Uri CurrentThemeUri
		{
			get { return _currentThemeUri; }
			set
			{
				// Uri's == compares values, so assigning an equal address again raises no event.
				if(_currentThemeUri == value)
					return;
				_currentThemeUri = value;
				OnPropertyChanged("CurrentThemeUri");
			}
		}

		private bool _confirmDeleteInvalidImages;
		private bool _confirmUnmountAll;
		private bool _confirmExit;
		private bool _confirmDeleteImage;
		private bool _confirmEnableBackupTasks;
		private bool _confirmRemoveBackupTasks;
		private bool _confirmStartBackupTasks;

		#region Confirm

		/// <summary>
		/// Each confirmation flag follows the same pattern: an unchanged value returns early, and a
		/// changed one is stored and announced under the property's name. Property names equal the
		/// setting names, which ResetToDefaults depends on.
		/// </summary>
		public bool ConfirmDeleteImage
		{
			get { return _confirmDeleteImage; }
			set
			{
				if(_confirmDeleteImage == value)
					return;
				_confirmDeleteImage = value;
				OnPropertyChanged("ConfirmDeleteImage");
			}
		}

		public bool ConfirmExit
		{
			get { return _confirmExit; }
			set
			{
				if(_confirmExit == value)
					return;
				_confirmExit = value;
				OnPropertyChanged("ConfirmExit");
			}
		}

		public bool ConfirmUnmountAll
		{
			get { return _confirmUnmountAll; }
			set
			{
				if(_confirmUnmountAll == value)
					return;
				_confirmUnmountAll = value;
				OnPropertyChanged("ConfirmUnmountAll");
			}
		}

		public bool ConfirmDeleteInvalidImages
		{
			get { return _confirmDeleteInvalidImages; }
			set
			{
				if(_confirmDeleteInvalidImages == value)
					return;
				_confirmDeleteInvalidImages = value;
				OnPropertyChanged("ConfirmDeleteInvalidImages");
			}
		}
		public bool ConfirmEnableBackupTasks
		{
			get { return _confirmEnableBackupTasks; }
			set
			{
				if (_confirmEnableBackupTasks == value)
					return;
				_confirmEnableBackupTasks = value;
				OnPropertyChanged("ConfirmEnableBackupTasks");
			}
		}
		public bool ConfirmRemoveBackupTasks
		{
			get { return _confirmRemoveBackupTasks; }
			set
			{
				if (_confirmRemoveBackupTasks == value)
					return;
				_confirmRemoveBackupTasks = value;
				OnPropertyChanged("ConfirmRemoveBackupTasks");
			}
		}
		public bool ConfirmStartBackupTasks
		{
			get { return _confirmStartBackupTasks; }
			set
			{
				if (_confirmStartBackupTasks == value)
					return;
				_confirmStartBackupTasks = value;
				OnPropertyChanged("ConfirmStartBackupTasks");
			}
		}


		#endregion

		public UserPreferences()
		{
			Load();
		}

		/// <summary>
		/// Assigns fields directly rather than through the setters, so loading raises no
		/// PropertyChanged.
		/// </summary>
		private void Load()
		{
			_currentThemeUri = DotNetCommon.Properties.Settings.Default.CurrentThemeUri;
			_confirmDeleteInvalidImages = DotNetCommon.Properties.Settings.Default.ConfirmDeleteInvalidImages;
			_confirmUnmountAll = DotNetCommon.Properties.Settings.Default.ConfirmUnmountAll;
			_confirmExit = DotNetCommon.Properties.Settings.Default.ConfirmExit;

			_confirmDeleteImage = DotNetCommon.Properties.Settings.Default.ConfirmDeleteImage;
			
			_confirmEnableBackupTasks = DotNetCommon.Properties.Settings.Default.ConfirmEnableBackupTasks;
			_confirmRemoveBackupTasks = DotNetCommon.Properties.Settings.Default.ConfirmRemoveBackupTasks;
			_confirmStartBackupTasks = DotNetCommon.Properties.Settings.Default.ConfirmStartBackupTasks;
		}

		public void ResetToDefaults()
		{
			// Each setting is matched to a public property of the same name, and settings without
			// one are skipped. A failed conversion or assignment is traced, and the loop moves on
			// to the next setting.
			foreach(System.Configuration.SettingsProperty property in DotNetCommon.Properties.Settings.Default.Properties)
			{
				try
				{
					PropertyInfo propertyInfo = GetType().GetProperty(property.Name);
					if(propertyInfo != null)
					{
						// The default is stored as text; the type's own converter reads it, since an
						// address type has no IConvertible conversion.
						object defaultValue = property.DefaultValue is string ? TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString((string)property.DefaultValue) : property.DefaultValue;
						// Goes through the setter, so changed values raise PropertyChanged.
						// Nothing is persisted until Save is called.
						propertyInfo.SetValue(this, defaultValue, null);
					}
				}
				catch(Exception)
				{
					Tracer.TraceWrite("Unable to set default value to property: " + property.Name);
				}
			}
		}

		public void Save()
		{
			DotNetCommon.Properties.Settings.Default.CurrentThemeUri = _currentThemeUri;
			DotNetCommon.Properties.Settings.Default.ConfirmDeleteInvalidImages = _confirmDeleteInvalidImages;
			
			DotNetCommon.Properties.Settings.Default.ConfirmUnmountAll = _confirmUnmountAll;
			// ConfirmUnmountAll is the only preference also mirrored to the registry, and this
			// happens before the settings store is persisted below.
			RegistryHelper.SetValue("GuiNamespace", "AskRemoveVD", _confirmUnmountAll);
			
			DotNetCommon.Properties.Settings.Default.ConfirmExit = _confirmExit;
			
			DotNetCommon.Properties.Settings.Default.ConfirmDeleteImage = _confirmDeleteImage;
			
			DotNetCommon.Properties.Settings.Default.ConfirmEnableBackupTasks = _confirmEnableBackupTasks;			
			DotNetCommon.Properties.Settings.Default.ConfirmRemoveBackupTasks = _confirmRemoveBackupTasks;
			DotNetCommon.Properties.Settings.Default.ConfirmStartBackupTasks = _confirmStartBackupTasks;

			// Without this call, the assignments above exist only in memory for the current
			// process.
			DotNetCommon.Properties.Settings.Default.Save();
		}
	}
}
