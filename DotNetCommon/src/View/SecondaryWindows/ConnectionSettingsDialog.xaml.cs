/*
 * Edits the activation-server choice and the proxy settings. The constructor loads values from
 * BaseApp.settings into change-notifying properties, the window binds to itself, and Apply writes
 * the values back. One flag, _useDTNetServer, drives both radio properties. In DAEMON Tools Net
 * mode only the server address and port are saved and proxy use is switched off; in global-server
 * mode the proxy host, port, authentication flag, user and encrypted password are saved. The
 * password box cannot be bound, so it is synchronized by hand through DataContextChanged and
 * PasswordChanged. OK runs Apply and then closes.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using JalraLia.NET.Common.View.Controls.Buttons;
using JalraLia.NET.Common.View.SecondaryWindows.Base;

namespace DotNetCommon.View.SecondaryWindows
{
    using JalraLia.NET.Common;
    using JalraLia.NET.Common.Localization;
    using JalraLia.NET.Common.Utils;
    using JalraLia.NET.Common.View.WindowsManagement;
    using EngineLib;
    using DotNetCommon.Utils;
    using JalraLia.NET.Common.View.SecondaryWindows.ActivationMessageBox;
    using JalraLia.NET.Common.View.SecondaryWindows.Base;
    using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
    using JalraLia.NET.Common.View.SecondaryWindows.MessageBoxManagement;
    using JalraLia.NET.Common.View.SecondaryWindows.WaitDialog;

    /// <summary>
    /// Логика взаимодействия для ConnectionSettingsDialog.xaml
    /// </summary>
    public partial class ConnectionSettingsDialog 
    {
        #region Public Properties
        /// <summary>
        /// Backing fields for the bound properties. Each setter returns early on an equal value, so
        /// notifications fire only on real changes.
        /// </summary>
        private bool _useProxyServer;
        private string _host;
        private int    _port;
        /// <summary>
        /// Holds the port text as typed. Apply parses it into _port, and the constructor seeds it
        /// from _port.
        /// </summary>
        private string _portString;
        private bool   _authentication;
        private string _userName;
        private string _password;
        private bool   _useDTNetServer;
        private string _dtnetServer; 

        public int Port
        {
            get { return _port; }
            set
            {
                if (value == _port)
                    return;

                _port = value;
                OnPropertyChanged(nameof(Port));
            }
        }

        public string PortString
        {
            get { return _portString; }
            set
            {
                if (value == _portString)
                    return;

                _portString = value;
                OnPropertyChanged(nameof(PortString));
            }
        }


        public string Host
        {
            get { return _host; }
            set
            {
                if (value == _host)
                    return;

                _host = value;
                OnPropertyChanged(nameof(Host));
            }
        }

        public string UserName
        {
            get { return _userName; }
            set
            {
                if (value == _userName)
                    return;

                _userName = value;
                OnPropertyChanged(nameof(UserName));
            }
        }
        public string Password
        {
            get { return _password; }
            set
            {
                if (value == _password)
                    return;

                _password = value;
                OnPropertyChanged(nameof(Password));
            }
        }

        /// <summary>
        /// True only when proxy use and authentication are both on. Both of those setters raise its
        /// change notification so the UI can refresh.
        /// </summary>
        public bool CanEditUserName
        {
            get
            {
                return _authentication && _useProxyServer;
            }
        }

        public bool Authentication
        {
            get { return _authentication; }
            set
            {
                if (value == _authentication)
                    return;

                _authentication = value;
                OnPropertyChanged(nameof(Authentication));
                OnPropertyChanged(nameof(CanEditUserName));
                OnPropertyChanged(nameof(UserName));
            }
        }

        public bool UseProxyServer
        {
            get { return _useProxyServer; }
            set
            {
                if (value == _useProxyServer)
                    return;

                _useProxyServer = value;
                OnPropertyChanged(nameof(UseProxyServer));
                OnPropertyChanged(nameof(CanEditUserName));
                OnPropertyChanged(nameof(Host));
                OnPropertyChanged(nameof(UserName));
            }
        }

        /// <summary>
        /// Inverse view of _useDTNetServer. This setter and UseDTNetIsChecked's setter notify both
        /// properties, so the two radio options always stay opposite.
        /// </summary>
        public bool UseGlobalServerIsChecked
        {
            get { return !_useDTNetServer; }
            set
            {
                if (value == !_useDTNetServer)
                    return;

                _useDTNetServer = !value;
                OnPropertyChanged(nameof(UseGlobalServerIsChecked));
                OnPropertyChanged(nameof(UseDTNetIsChecked));
            }
        }

        public bool UseDTNetIsChecked
        {
            get { return _useDTNetServer; }
            set
            {
                if (value == _useDTNetServer)
                    return;

                _useDTNetServer = value;
                OnPropertyChanged(nameof(UseGlobalServerIsChecked));
                OnPropertyChanged(nameof(UseDTNetIsChecked));
            }
        }

        public string DTNetServer
        {
            get { return _dtnetServer; }
            set
            {
                if (value == _dtnetServer)
                    return;

                _dtnetServer = value;
                OnPropertyChanged(nameof(DTNetServer));
            }
        }

        /// <summary>
        /// Both labels use localized template 6013 and differ only in the server name inserted into
        /// it.
        /// </summary>
        public string ActivateViaDTNetServer
        {
            get
            {
                return string.Format(DTLocalization.GetString(6013), "DAEMON Tools Net");
            }
        }

        public string ActivateViaGlobalServer
        {
            get
            {
                return string.Format(DTLocalization.GetString(6013), "activation-server.example");
            }
        }


        #endregion

        public ConnectionSettingsDialog()
        {
            // The stored mode goes through Convert.ToBoolean, so any nonzero value ticks the
            // DAEMON Tools Net option.
            UseDTNetIsChecked   = Convert.ToBoolean(BaseApp.settings.GetIntGlobal("LSActivation", "Ini", (int) LicenseServer.LSActivationMode.lsamGlobalServer));
            int port            = BaseApp.settings.GetIntGlobal("LSPort", "Ini", 0);
            string ip           = BaseApp.settings.GetStringGlobal("LSAddr", "Ini", "");
            // A nonzero stored port is appended as host:port, so server with 33713 becomes
            // server:33713. Port 0 leaves the bare host.
            if(port != 0)
                ip += ":" + port;

            DTNetServer         = ip;

            UseProxyServer      = Convert.ToBoolean(BaseApp.settings.GetInt("ProxyUse", "Config\\ConnectionSettings", 0));
            Host                = BaseApp.settings.GetString("ProxyHost", "Config\\ConnectionSettings", "127.0.0.1");
            Port                = BaseApp.settings.GetInt("ProxyPort", "Config\\ConnectionSettings", 8080);
            // Invariant culture keeps the port as plain digits, with no group separators.
            PortString          = Port.ToString(CultureInfo.InvariantCulture);
            Authentication      = Convert.ToBoolean(BaseApp.settings.GetInt("PortUseAuth", "Config\\ConnectionSettings", 0));
            UserName            = BaseApp.settings.GetString("ProxyUser", "Config\\ConnectionSettings", "User");
            // The key is the bytes of Settings.CRYPT_KEY read as UTF-16. Apply encrypts with the
            // same derivation, so the two sides must change together.
            Password = BaseApp.settings.GetDecryptedString("ProxyEncryptedPassword", "Config\\ConnectionSettings",
                "password",
                Encoding.Unicode.GetString(Settings.CRYPT_KEY));

            // The properties above are set before the controls exist. For that reason tbPassword
            // is filled later, by the DataContextChanged handler.
            InitializeComponent();

            // PasswordBox.Password is not a dependency property and cannot be bound, so the stored
            // password is copied into the box when DataContext is set.
            DataContextChanged += (s, o) =>
            {
                if (DataContext != null && tbPassword != null)
                { 
                    tbPassword.Password = ((ConnectionSettingsDialog) DataContext).Password;
                }
            };
            // Assigned after the handler is subscribed, so the handler fires and fills the
            // password box. Swapping the two steps would leave the box empty.
            DataContext = this;
        }

        public void Apply()
        {
            // The parameterless form is the one the OK button uses.
            Apply(true);
        }

        public void Apply(bool throwErrorMessages)
        {
            try
            {
                // Port text that Convert.ToInt32 rejects falls back to 8080. Examples are 80a, an
                // empty string, or a number above int.MaxValue.
                Port = Convert.ToInt32(PortString);
            }
            catch (Exception)
            {
                Port = 8080;
            }


            if (UseDTNetIsChecked)
            { 
                // Net server mode switches proxy use off. The stored proxy host, user and password
                // keep their previous values.
                BaseApp.settings.SetIntGlobal("LSActivation", "Ini", (int)LicenseServer.LSActivationMode.lsamNetServer);
                BaseApp.settings.SetInt("ProxyUse", "Config\\ConnectionSettings", 0);

                int port = 0;
                string host = "";
                // DTNetServer is split into host and port. A port still 0 after parsing is stored
                // as 33713, so a bare server name is saved with port 33713.
                DSUtils.ParseHostString(DTNetServer, ref host, ref port);
                if (port == 0) {
                    port = 33713;
                }

                BaseApp.settings.SetIntGlobal("LSPort", "Ini", port);
                BaseApp.settings.SetStringGlobal("LSAddr", "Ini", host);
            }
            else
            {
                // Global-server mode saves every proxy field even when the proxy is off. The
                // password is encrypted with the same key the constructor decrypts with.
                BaseApp.settings.SetIntGlobal("LSActivation", "Ini", (int)LicenseServer.LSActivationMode.lsamGlobalServer);
                BaseApp.settings.SetInt("ProxyUse",     "Config\\ConnectionSettings", Convert.ToInt32(UseProxyServer));
                BaseApp.settings.SetInt("PortUseAuth",  "Config\\ConnectionSettings", Convert.ToInt32(Authentication));
                BaseApp.settings.SetInt("ProxyPort",    "Config\\ConnectionSettings", Port);
                BaseApp.settings.SetString("ProxyHost", "Config\\ConnectionSettings", Host);
                BaseApp.settings.SetString("ProxyUser", "Config\\ConnectionSettings", UserName);
                BaseApp.settings.SetEncryptedString("ProxyEncryptedPassword", "Config\\ConnectionSettings", Password,
                    Encoding.Unicode.GetString(Settings.CRYPT_KEY));
            }
        }

        /// <summary>
        /// Copies each edit of the box back into Password, the reverse direction of the
        /// DataContextChanged handler.
        /// </summary>
        private void tbPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
            {
                ((ConnectionSettingsDialog) DataContext).Password = tbPassword.Password;
            }
        }

        /// <summary>
        /// Apply runs before WindowResult and Close, so the settings are already written when the
        /// caller sees OK.
        /// </summary>
        protected override void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Apply();
            WindowResult = MessageBoxResult.OK;
            Close();
        }
    }
}
