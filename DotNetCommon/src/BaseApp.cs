/*
 * Runs the shared startup and shutdown of a WPF desktop application. BaseMain reads the first
 * command-line switch into static state, builds the concrete app through MainAppFactory and runs
 * it. OnStartup then keeps a single running copy, repairs a broken user config, brings up the
 * native engine and shows the main window modally. License and feature queries are static helpers
 * that forward to the main window's license view model, so they need m_MainWnd to be set first.
 * Device notifications from the engine are passed to deviceChangedEvent subscribers on the UI
 * dispatcher, and session ending polls until the main window agrees to close.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Win32;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using JalraLia.NET.Common.Interfaces;
using JalraLia.NET.Common.DSBaseApp;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using DotNetCommon.License;
using EngineLib;
using JalraLia.NET.Common.Utils;
using DotNetCommon.Interfaces;
using DotNetCommon.Utils;
using Tracer = JalraLia.NET.Common.Utils.Tracer;
using System.Windows.Threading;

using DotNetCommon.Localization;

using DotNetCommon.ViewModel.Wizards.Base;
using static DotNetCommon.Licensing.LicenseViewModel;
using DotNetCommon.ViewModel;

namespace DotNetCommon
{
    /// <summary>
    /// Derived apps can hook in through Init, OnStartupAfterEngineInited and
    /// FirstStartInitilization. Much of the state is static, so the class acts as a single shared
    /// point for the whole process.
    /// </summary>
    public abstract class BaseApp : DSBaseApplication
    {

        /// <summary>
        /// The exit and session-ending handlers are attached in the constructor, so they are in
        /// place before Run starts the message loop.
        /// </summary>
        public BaseApp()
        {
            this.Exit += Application_Exit;
            this.SessionEnding += Application_SessionEnding;
        }

        /// <summary>
        /// These are two device-count limits, the second tied by its name to the
        /// unlimited-virtual-drives feature id.
        /// </summary>
        public const int STANDARD_MAX_VIRTUAL_DEVICES = 4;
        public const int MAX_VIRTUAL_DEVICES_WITH_UNLIMITED_FEATURE = 256;
        public const string FeaturesPricesUrl = "https://secure.licensing.example/license/features/software_abbr/dtLite/locale/";
        public const string ADVANCED_MOUNT_FEATURE_GUID = "advanced-mount";
        public const string ISCSI_FEATURE_GUID = "iscsi";
        public const string UNLIMITED_VIRTUAL_DRIVES_GUID = "unlimited-virtual-drives";
        public const string WRITABLE_ROM_FEATURE_GUID = "writable-virtual-device";
        public const string DISC_BURN_FEATURE_PACK_GUID = "disc-burn";
        public const string NEW_IMAGE_FEATURE_PACK_GUID = "new-image";
        public const string VIRTUAL_HDD_FEATURE_PACK_GUID = "virtual-hdd";
        public const string WINDOWS_INTEGRATION_GUID = "win-integration";
        public const string USB_FEATURE_PACK_GUID = "usb";
        public const string FULL_PACK_GUID = "bundle";
        public const string FREE_FEATURE_GUID = "free";
        /// <summary>
        /// The per-feature ids below are aliases of pack ids. For example, BURN_AUDIO_FEATURE_GUID
        /// equals "disc-burn", so a check on a single feature is really a check on its whole pack.
        /// </summary>
        public const string EDIT_IMAGE_FEATURE_GUID = NEW_IMAGE_FEATURE_PACK_GUID;
        public const string MAKE_DISC_FEATURE_GUID = NEW_IMAGE_FEATURE_PACK_GUID;
        public const string CONVERT_IMAGE_FEATURE_GUID = NEW_IMAGE_FEATURE_PACK_GUID;
        public const string BURN_IMAGE_FEATURE_GUID = DISC_BURN_FEATURE_PACK_GUID;
        public const string BURN_DATA_FEATURE_GUID = DISC_BURN_FEATURE_PACK_GUID;
        public const string BURN_AUDIO_FEATURE_GUID = DISC_BURN_FEATURE_PACK_GUID;
        public const string COPY_DISC_FEATURE_GUID = DISC_BURN_FEATURE_PACK_GUID;
        public const string ERASE_DISC_FEATURE_GUID = DISC_BURN_FEATURE_PACK_GUID;
        public const string TC_FEATURE_GUID = VIRTUAL_HDD_FEATURE_PACK_GUID;
        public const string VHD_FEATURE_GUID = VIRTUAL_HDD_FEATURE_PACK_GUID;
        public const string RAM_FEATURE_GUID = VIRTUAL_HDD_FEATURE_PACK_GUID;
        public const string BOOTABLE_USB_FEATURE_GUID = USB_FEATURE_PACK_GUID;
        public const string PROTECTED_USB_FEATURE_GUID = USB_FEATURE_PACK_GUID;

        public const string PARTNER_AFFILIATE_PROGRAM_KEY = "";

        public const string PRODUCT_NAME = "DAEMON Tools Lite";
        public const string PRODUCT_SHORT_NAME = "DT Lite";

        /// <summary>
        /// Both factories are protected and assigned elsewhere. MainAppFactory must be set before
        /// BaseMain and MainWindowFactory before CreateRecreateMainWindow, or those calls throw a
        /// NullReferenceException.
        /// </summary>
        protected static DotNetCommon.Interfaces.IMainAppFactory                  MainAppFactory;
        protected static DotNetCommon.Interfaces.IMainWindowFactory               MainWindowFactory;
        public    static DotNetCommon.Interfaces.IPreferencesWindowFactory        PreferencesWindowFactory;
        public    static DotNetCommon.Interfaces.IWizardViewFactory               WizardViewFactory;

        /// <summary>
        /// Stays null until CreateRecreateMainWindow runs. Every feature and license helper below
        /// dereferences it.
        /// </summary>
        public static BaseMainWindow m_MainWnd { get; set; }
        public static bool bFileDialogOpened;
        public static DotNetCommon.License.DTLicense   m_License;
        public static AdminRightsFeatures.AdminOperationsDecider AdminOperationsDecider;

        /// <summary>
        /// Both are filled by InitEngine and stay null until the engine has initialized.
        /// </summary>
        public static EngineLib.ISettings settings = null;
        public static EngineLib.ILanguageManager langManager = null;

        /// <summary>
        /// Loaded in InitEngine from the registry under "GuiNamespace"/"CurrentDevice", with 0 when
        /// the value is absent.
        /// </summary>
        public static int CurrentDevice = 0;
        public static bool NextPressed = false;
        public static bool PreviousPressed = false;

        /// <summary>
        /// This is the same string that OnStartup registers as a window message when it hands
        /// control to an already running copy.
        /// </summary>
        public const string MainWindowRestoreMessage = PRODUCT_NAME;
        public const string UninstallExitMessage = "{F7F126C7-43D4-491c-AC47-9F0746EA80B2}";
        /// <summary>
        /// The "Global\\" prefix puts the mutex in the machine-wide namespace, so copies in other
        /// sessions see it as well.
        /// </summary>
        public const string sMutexName = "Global\\{BBCE738A-D4CB-4da8-99D2-7DC90CB671EF}";

        public const string sHelpUrl = "http://help-center.example/";
        public const string sChangeLicenseUrl = "https://www.product-site.example/cart/buy_check?abbr=dtLite&for_personal_use=true";
        /// <summary>
        /// These are format strings. The free-license URL takes the feature id at {0}, and the
        /// paid-license URL takes the serial at {0} and the feature id at {1}.
        /// </summary>
        public const string sBuyFeatureFromFreeLicenseUrl = "https://www.product-site.example/cart/buy_check?abbr=dtLite&for_personal_use=false&features[]={0}&coupon_code=free-personal-license&utm_campaign=lite10&utm_source=app&utm_medium=buy";
        public const string sBuyFeatureFromPaidLicenseUrl = "https://www.product-site.example/cart/set_upgrade?config[type]=features&config[serial]={0}&config[features][]={1}&utm_campaign=lite10&utm_source=app&utm_medium=buy";
        public const string sBuyFullPackUrl = "https://www.product-site.example/cart/buy_check?abbr=dtLite&for_personal_use=false&features_bundle=true&coupon_code=free-personal-license&utm_campaign=lite10&utm_source=app&utm_medium=fullpack";
        public const string sBuyFullPackPaidUrl = "https://www.product-site.example/cart/set_upgrade?config[type]=features_bundle&config[serial]={0}&utm_campaign=lite10&utm_source=app&utm_medium=fullpack";
        public const string sBuyUrl = "https://www.product-site.example/cart/buy_check?abbr=dtLite&for_personal_use=true";
        public const string sHomePageUrl = "https://www.product-site.example/products/dtLite";
        public const string sHelpUrliSCSI = "http://help-center.example/advanced/iSCSI";
        public const string sSupportUrl = "https://www.product-site.example/contacts/producttechnicalsupport";

        /// <summary>
        /// Both GUID strings serve as names for RegisterWindowMessage. Any process that registers
        /// the same string gets the same message number.
        /// </summary>
        public const string ShutdownAgentMessage = "{F75B5BAE-878D-4072-B56B-CF0C4DE6E7F2}";
        public const string LicenseChangedMessage = "{0096367B-A96C-4803-91A0-733D59AB6220}";

        /// <summary>
        /// The values follow the COM constants for CoInitializeSecurity, so the numbers must not be
        /// renumbered.
        /// </summary>
        public enum RpcAuthnLevel : int
        {
            Default = 0,
            None = 1,
            Connect = 2,
            Call = 3,
            Pkt = 4,
            PktIntegrity = 5,
            PktPrivacy = 6
        }

        public enum RpcImpLevel : int
        {
            Default = 0,
            Anonymous = 1,
            Identify = 2,
            Impersonate = 3,
            Delegate = 4
        }

        /// <summary>
        /// The members are distinct bits and can be combined with bitwise OR, even though the enum
        /// has no Flags attribute.
        /// </summary>
        public enum EoAuthnCap : int
        {
            None = 0x00,
            MutualAuth = 0x01,
            StaticCloaking = 0x20,
            DynamicCloaking = 0x40,
            AnyAuthority = 0x80,
            MakeFullSIC = 0x100,
            Default = 0x800,
            SecureRefs = 0x02,
            AccessControl = 0x04,
            AppID = 0x08,
            Dynamic = 0x10,
            RequireFullSIC = 0x200,
            AutoImpersonate = 0x400,
            NoCustomMarshal = 0x2000,
            DisableAAA = 0x1000
        }

        /// <summary>
        /// The numeric values travel between processes as wParam when a second copy hands its
        /// switch to the running one, so renumbering would break that handoff.
        /// </summary>
        public enum CommandLineParam : int
        {
            clpNone = 0,
            clpUnlock = 1,
            clpBackupWizard = 2,
            clpBackupPage = 3,
            clpEditImage = 4,
            clpBurnImage = 5,
            clpConvertImage = 6,
            clpCreateImage = 7,
            clpGrabDisk = 8,
            clpCreateRam = 9
        }

        /// <summary>
        /// Set by BaseMain before the app object exists, and read in OnStartup.
        /// </summary>
        public static CommandLineParam commandLineParam;
        public static string commandLineAdditionalParam;

        [DllImport("engine.dll")]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string GetOSDisplayString();

        [DllImport("ole32.dll")]
        public static extern int CoInitializeSecurity(
            IntPtr pVoid,
            int cAuthSvc,
            IntPtr asAuthSvc,
            IntPtr pReserved1,
            RpcAuthnLevel level,
            RpcImpLevel impers,
            IntPtr pAuthList,
            EoAuthnCap dwCapabilities,
            IntPtr pReserved3
            );

        /// <summary>
        /// This overload takes a plain Int32 handle and a UIntPtr wParam. OnStartup uses it for the
        /// message to the running copy; the IntPtr overload further down is public.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern IntPtr PostMessage(Int32 hWnd, UInt32 Msg, UIntPtr wParam, IntPtr lParam);

        [DllImport("ole32.dll")]
        private static extern int CreateClassMoniker([In] ref Guid rclsid,
                                                            out IMoniker ppmk);

        [DllImport("ole32.dll")]
        private static extern int GetRunningObjectTable(uint reserved,
                        out IRunningObjectTable pprot);

        private static UserPreferences _userPreferencesManager;

        /// <summary>
        /// The preferences object is created on the first read, and every later read returns that
        /// same instance.
        /// </summary>
        public static UserPreferences UserPreferencesManager
        {
            get { return _userPreferencesManager ?? (_userPreferencesManager = new UserPreferences()); }
        }

        public enum CustomFolder
        {
            Images,
            VHD,
            TC,
            VirtualBurner
        };

        public static System.Threading.Mutex mutex;
        public static bool bMutexInitiallyOwned;
        /// <summary>
        /// Counts brushes frozen during one pass of CrutchSetFreezeForBrushes. It is reset at the
        /// start of each pass.
        /// </summary>
        private uint _frozenBrushesCount = 0;

        public static bool RestartApplication = false;
        public static bool RestartSystem = false;

        [DllImport("User32.dll", SetLastError = true)]
        public static extern int PostMessage(IntPtr hWnd, uint msg, int wParam, int lParam);

        [DllImport("User32.dll")]
        public static extern uint RegisterWindowMessage(string str);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int BroadcastSystemMessage( uint flags, ref uint lpInfo, uint Msg, 
            uint wParam, uint lParam );

        public static bool IsClassicTheme = false;

        /// <summary>
        /// Forwards to the license view model on the main window. It throws if m_MainWnd has not
        /// been created yet.
        /// </summary>
        public static bool FeatureCanBeTrial(string featureGuid)
        {
            return m_MainWnd.BaseMainWindowVM.LicenseViewModel.FeatureCanBeTrial(featureGuid);
        }

        /// <summary>
        /// The catalog type is first turned into a pack id. For OTHER this passes null on to the
        /// license view model.
        /// </summary>
        public static bool FeatureCanBeTrial(WizardCatalogType wizardCatalogType)
        {
            return FeatureCanBeTrial(GetFeatureGUID(wizardCatalogType));
        }

        public static bool IsFeatureActivated(string featureGuid)
        {
            return m_MainWnd.BaseMainWindowVM.LicenseViewModel.IsFeatureActivated(featureGuid);
        }

        public static bool IsFeatureActivated(WizardCatalogType wizardCatalogType)
        {
            return IsFeatureActivated(GetFeatureGUID(wizardCatalogType));
        }

        public static void TryFeature(string featureGuid)
        {
            ShowFeatureIntoLicenseWindow(featureGuid);
        }

        /// <summary>
        /// Shows the feature in the license window first, then asks the license view model to start
        /// the trial for that same id.
        /// </summary>
        public static void StartTryFeature(string featureGuid)
        {
            TryFeature(featureGuid);
            m_MainWnd.BaseMainWindowVM.LicenseViewModel.TryFeature(featureGuid);
        }

        public static void TryFeature(WizardCatalogType wizardCatalogType)
        {
            TryFeature(GetFeatureGUID(wizardCatalogType));
        }

        public static void BuyFeature(string featureGuid)
        {
            ShowFeatureIntoLicenseWindow(featureGuid);
        }

        public static void BuyFeature(WizardCatalogType wizardCatalogType)
        {
            BuyFeature(GetFeatureGUID(wizardCatalogType));
        }

        public static void LearnMore(string featureGUID)
        {
            m_MainWnd.BaseMainWindowVM.LicenseViewModel.LearnMore(featureGUID);
        }

        public static Feature GetFeatureByGUID(string featureGUID)
        {
            return m_MainWnd.BaseMainWindowVM.LicenseViewModel.GetFeatureByGUID(featureGUID);
        }

        /// <summary>
        /// Selects the feature in the license view model before running the show command, so the
        /// license window opens with that feature chosen.
        /// </summary>
        public static void ShowFeatureIntoLicenseWindow(string featureGuid)
        {
            m_MainWnd.BaseMainWindowVM.LicenseViewModel.ShowFeature(featureGuid);
            m_MainWnd.BaseMainWindowVM.ShowLicenseCommand.Execute(null);
        }

        public static void ShowFeatureIntoLicenseWindow(WizardCatalogType wizardCatalogType)
        {
            ShowFeatureIntoLicenseWindow(GetFeatureGUID(wizardCatalogType));
        }

        /// <summary>
        /// Only the four pack-backed catalog types map to an id. Every other value returns null.
        /// </summary>
        public static string GetFeatureGUID(WizardCatalogType wizardCatalogType)
        {
            switch (wizardCatalogType)
            {
                case WizardCatalogType.Imaging:
                    return NEW_IMAGE_FEATURE_PACK_GUID;
                case WizardCatalogType.VHD:
                    return VIRTUAL_HDD_FEATURE_PACK_GUID;
                case WizardCatalogType.BurnDisc:
                    return DISC_BURN_FEATURE_PACK_GUID;
                case WizardCatalogType.USB:
                    return USB_FEATURE_PACK_GUID;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Two project types have their own feature ids; all others go through their catalog type.
        /// For example, CopyDisc maps to BurnDisc and then to "disc-burn", while an unlisted type
        /// maps to OTHER and then to null.
        /// </summary>
        public static string GetFeatureGUID(ProjectType projectType)
        {
            switch (projectType)
            {
                case ProjectType.AdvancedMount:
                    return ADVANCED_MOUNT_FEATURE_GUID;
                case ProjectType.WritableROM:
                    return WRITABLE_ROM_FEATURE_GUID;
                default:
                    return GetFeatureGUID(GetWizardCatalogTypeFromProjectType(projectType));;
            }
        }

        /// <summary>
        /// Groups project types by the wizard catalog they belong to. Any type not listed falls to
        /// OTHER.
        /// </summary>
        public static WizardCatalogType GetWizardCatalogTypeFromProjectType(ProjectType projectType)
        {
            switch (projectType)
            {
                case ProjectType.GrabImage:
                case ProjectType.ConvertImage:
                case ProjectType.CreateDataImage:
                case ProjectType.CreateAudioImage:
                case ProjectType.EditDataImage:
                case ProjectType.EditAudioImage:
                    return WizardCatalogType.Imaging;
                case ProjectType.BurnImage:
                case ProjectType.CopyDisc:
                case ProjectType.EraseDisc:
                case ProjectType.BurnData:
                case ProjectType.BurnAudio:
                    return WizardCatalogType.BurnDisc;
                case ProjectType.CreateVHD:
                case ProjectType.CreateRAMDisc:
                case ProjectType.CreateTrueCryptImage:
                    return WizardCatalogType.VHD;
                case ProjectType.WriteProtectedData:
                case ProjectType.WriteImageUSB:
                    return WizardCatalogType.USB;
                default:
                    return WizardCatalogType.OTHER;
            }
        }

        public virtual void Init()
        {
        }

        /// <summary>
        /// Only args[0] is compared, by exact, case-sensitive match, and an unknown switch leaves
        /// clpNone. args[1] is kept whatever the first argument was. For example, {"/EditImage",
        /// "a.iso"} gives clpEditImage with additional parameter "a.iso".
        /// </summary>
        protected static void BaseMain(string[] args)
        {
            commandLineParam = CommandLineParam.clpNone;
            commandLineAdditionalParam = "";
            if ((args.Length > 0) && (args[0] == "/Unlock"))
            {
                commandLineParam = CommandLineParam.clpUnlock;
            }
            else if ((args.Length > 0) && (args[0] == "/BackupPage"))
            {
                commandLineParam = CommandLineParam.clpBackupPage;
            }
            else if ((args.Length > 0) && (args[0] == "/BackupWizard"))
            {
                commandLineParam = CommandLineParam.clpBackupWizard;
            }
            else if ((args.Length > 0) && (args[0] == "/EditImage"))
            {
                commandLineParam = CommandLineParam.clpEditImage;
            }
            else if ((args.Length > 0) && (args[0] == "/BurnImage"))
            {
                commandLineParam = CommandLineParam.clpBurnImage;
            }
            else if ((args.Length > 0) && (args[0] == "/ConvertImage"))
            {
                commandLineParam = CommandLineParam.clpConvertImage;
            }
            else if ((args.Length > 0) && (args[0] == "/CreateImage"))
            {
                commandLineParam = CommandLineParam.clpCreateImage;
            }
            else if ((args.Length > 0) && (args[0] == "/GrabDisk"))
            {
                commandLineParam = CommandLineParam.clpGrabDisk;
            }
            else if ((args.Length > 0) && (args[0] == "/CreateRAM"))
            {
                commandLineParam = CommandLineParam.clpCreateRam;
            }
            if (args.Length > 1)
            {
                commandLineAdditionalParam = args[1];
            }
            // Init runs before Run. Run blocks until the application shuts down, so BaseMain
            // returns only at process end.
            BaseApp baseApp = MainAppFactory.CreateMainApp();
            baseApp.Init();
            baseApp.Run();
        }

        protected virtual bool OnStartupAfterEngineInited()
        {
            return true;
        }

        /// <summary>
        /// Returns false on any failure so that OnStartup can shut down. The steps run in order:
        /// engine initialization, localization, the derived hook, the temp folder check, then
        /// device monitoring.
        /// </summary>
        bool InitEngine()
        {
            TCheckingResultInfo CheckingResult;
            DotNetCommon.Utils.EngineHelper.DaemonEngine.CheckActivation(1, 0, out CheckingResult);
            AdminOperationsDecider = new AdminRightsFeatures.AdminOperationsDecider();
            int nLastInitError, nLastCreateDeviceError;
            DotNetCommon.Utils.EngineHelper.DaemonEngine.Initialization(IntPtr.Zero, out nLastInitError, out nLastCreateDeviceError);
            // When the direct engine initialization reports an error, the admin operations decider
            // gets a second attempt. If that also fails, startup stops.
            if (nLastInitError != 0)
            {
                if (!AdminOperationsDecider.Initialization(IntPtr.Zero, out nLastInitError, out nLastCreateDeviceError)) return false;
            }
            langManager = DotNetCommon.Utils.EngineHelper.DaemonEngine.GetLanguageManager();
            settings = DotNetCommon.Utils.EngineHelper.DaemonEngine.GetSettings();
            // Localization is wired to the engine's language manager before Reinit. A Reinit
            // result of 0 is treated as a broken install.
            JalraLia.NET.Common.Localization.TranslationManager.InitLocalization(new Localization.EngineStringsTranslationProvider(langManager));
            if (langManager.Reinit() == 0)
            {
                DTMessageBox.Show("Engine loading error. Please reinstall application.", "Initialization Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                return false;
            }
            // The derived hook runs only after settings and the language manager are available.
            // Returning false there aborts startup.
            if (OnStartupAfterEngineInited() == false) return false;
            if (CheckTMPFolder() == false) return false;
            CurrentDevice = JalraLia.NET.Common.Utils.RegistryHelper.GetValue("GuiNamespace", "CurrentDevice", 0);
            IDeviceManager devmgr = DotNetCommon.Utils.EngineHelper.DaemonEngine.GetDeviceManager();
            if (devmgr == null)
            {
                DTMessageBox.Show(System.Windows.Application.Current.MainWindow, DTLocalization.GetString(8738), "Initialization Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                return false;
            }

            // The handler is kept in a static event field, so the delegate stays reachable for as
            // long as that field holds it, while its function pointer is handed to native code.
            _deviceChangedEvent += OnDeviceChanged;

            // The function pointer of the combined delegate is passed as the context argument to
            // the device manager's monitor registration.
            IntPtr context = new IntPtr(Marshal.GetFunctionPointerForDelegate(_deviceChangedEvent).ToInt64());

            devmgr.DevicesMonitorAddHandler(context, IntPtr.Zero);
            
            return true;
        }

        protected override void InitLocalization()
        {
        }
    

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The registry root is set before the single-instance check, so a second copy writes
            // its command-line argument under the key the running copy reads.
            RegistryHelper.strRegKey = @"HKEY_CURRENT_USER\Software\JalraLia\" + BaseApp.PRODUCT_NAME + @"\";

            // check mutex
            try
            {
                // The second argument receives whether this call created the mutex. An exception
                // while opening it is reported as a copy started by another user.
                mutex = new System.Threading.Mutex(true, sMutexName, out bMutexInitiallyOwned);
            }
            catch (Exception)
            {
                DTMessageBox.Show("App is already started by another local user", "Initialization Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                Shutdown();
                return;
            }
            // Another copy already holds the mutex. The extra argument is written to the registry
            // before the message is posted, so it can be read when the message arrives; this copy
            // then shuts down.
            if (!bMutexInitiallyOwned)
            {
                Int32 HWND = 0xffff;
                UInt32 msg = RegisterWindowMessage(PRODUCT_NAME);
                // The switch travels as its enum number in wParam.
                UIntPtr wParam = (UIntPtr)(int)commandLineParam;
                RegistryHelper.SetString("CommandLine", "CommandLineAddArg", commandLineAdditionalParam);
                PostMessage(HWND, msg, wParam, IntPtr.Zero);
                Shutdown();
                return;
            }

            TraceWrite("*** Launched ***");

            // Blank stand-ins for the art the dialogs look up in the application's resources.
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/DotNetCommon;component/src/View/Resources/PlaceholderIcons.xaml") });

            // Runs before CheckSettings and InitEngine, so version migration and removal of the
            // old installer happen before the engine starts.
            FirstStartInitilization();

            CheckSettings();

            // On any engine failure, shutdown is requested and the main window is never created.
            if (InitEngine() == false)
            {
                System.Windows.Application.Current.Shutdown();
                return;
            }

            // Runs after the engine is up and before the window is built, so the style and frozen
            // brushes are in the resources when the window loads.
            CrutchNet4FrameworksStuff();

            // The first call shows the main window modally and blocks until the window closes.
            // Shutdown then ends the application.
            CreateRecreateMainWindow();

            Shutdown();
        }

        /// <summary>
        /// Reads the Release value under the v4 Full setup key. Only an int of at least 378389
        /// gives false; a missing value, a value of another type, or a read error all give true.
        /// </summary>
        private bool IsFrameworkLowerThan4dot5
        {
            get
            {
                try
                {
                    var value = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full", "Release", 0);
                    if ((value is int) && ((int)value) >= 378389)
                        return false;
                }
                catch (Exception) { }
                return true;
            }
        }

        private void CrutchNet4FrameworksStuff()
        {
            if (IsFrameworkLowerThan4dot5)
            {
                SetStyleCrutch();
                CrutchSetFreezeForBrushes();
            }
        }

        /// <summary>
        /// Adds an empty Style keyed by the Rectangle type, which becomes the implicit style for
        /// Rectangles that set none. Adding the key a second time would throw, because
        /// Resources.Add rejects duplicate keys.
        /// </summary>
        private void SetStyleCrutch()
        {
            Style s = new Style(typeof(Rectangle));
            System.Windows.Application.Current.Resources.Add(typeof(Rectangle), s);
        }

        /// <summary>
        /// Repeats the framework check so that a direct call does nothing on newer frameworks. The
        /// counter is reset so that the traced count covers only this pass.
        /// </summary>
        private void CrutchSetFreezeForBrushes()
        {
            if (IsFrameworkLowerThan4dot5)
            {
                TraceWrite("Start crutching .NET4 brushes");
                _frozenBrushesCount = 0;
                CrutchSetFreezeForBrushesRecursive(System.Windows.Application.Current.Resources);
                TraceWrite("Frozen brushes count: " + _frozenBrushesCount);
                TraceWrite("End crutching .NET4 brushes");
            }
        }

        /// <summary>
        /// Walks the dictionary and then its merged dictionaries, depth first. Frozen brushes
        /// become read-only and can be used from any thread. A failure while enumerating one
        /// dictionary's values is swallowed, but its merged dictionaries are still visited.
        /// </summary>
        private void CrutchSetFreezeForBrushesRecursive(ResourceDictionary resources)
        {
            try
            {
                foreach (Brush value in resources.Values.OfType<Brush>())
                {
                    if (value != null)
                    {
                        if (value.CanFreeze)
                        {
                            value.Freeze();
                            _frozenBrushesCount++;
                        }
                    }
                }
            }
            catch
            {
            }
            foreach (ResourceDictionary subResources in resources.MergedDictionaries)
            {
                CrutchSetFreezeForBrushesRecursive(subResources);
            }
        }

        /// <summary>
        /// The Cdecl convention and LPWStr marshaling must match the callback signature the native
        /// device manager calls.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DeviceChangedDelegate([MarshalAs(UnmanagedType.LPWStr)] string deviceId, bool IsVirtual, IntPtr context);

        /// <summary>
        /// This is the public event for subscribers. Its handlers are called on the UI thread by
        /// OnDeviceChanged.
        /// </summary>
        public static event DeviceChangedDelegate deviceChangedEvent;

        private static event DeviceChangedDelegate _deviceChangedEvent;
        private void OnDeviceChanged(string deviceId, bool IsVirtual, IntPtr context)
        {
            Tracer.TraceWrite("BaseApp OnDeviceChanged");
            // The subscribers are read once, so the last one leaving before the dispatcher runs
            // does not leave a null to call.
            DeviceChangedDelegate handler = deviceChangedEvent;
            if (handler != null)
            {
                // Invoke is synchronous, so the native callback thread waits until every
                // subscriber has run on the UI thread.
                System.Windows.Application.Current.Dispatcher.Invoke(
                    new Action(() => handler(deviceId, IsVirtual, context)));
            }
        }

        /// <summary>
        /// With no window yet, it builds the window and its license object, makes it the
        /// application's main window and blocks in ShowDialog. When a window already exists, it
        /// asks that window to close and closes it only if the request is granted; m_MainWnd itself
        /// is not cleared here.
        /// </summary>
        public static void CreateRecreateMainWindow(bool requiresUserPermission=false)
        {
            if (m_MainWnd == null)
            {

                m_MainWnd = MainWindowFactory.CreateMainWindow();
                m_License = new DTLicense(m_MainWnd, false);
                System.Windows.Application.Current.MainWindow = m_MainWnd;

                m_MainWnd.ShowDialog();

            }
            else //recreate
            {
                if (m_MainWnd.RequestCloseWithPermissions(requiresUserPermission,true))
                {
                    m_MainWnd.Close(true);
                }
            }
        }


        /// <summary>
        /// When RestartApplication is set, a new process is started from the assembly's own
        /// location, and the flag is cleared.
        /// </summary>
        private void Application_Exit(object sender, System.Windows.ExitEventArgs e)
        {
            if (RestartApplication)
            {
                Process.Start(Application.ResourceAssembly.Location);
                RestartApplication = false;
            }
        }

        /// <summary>
        /// A nonzero "StartTrayAgent" setting in the "Config" section starts DTAgent.exe from the
        /// executable's directory. A zero value broadcasts the shutdown message instead.
        /// </summary>
        public static void UseAgent()
        {
            if (Convert.ToBoolean(DotNetCommon.Utils.EngineHelper.DaemonEngine.GetSettings().GetInt("StartTrayAgent", "Config", 0)))
            {
                Process process = new Process();

                process.StartInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
                process.StartInfo.FileName = "DTAgent.exe";
                process.Start();
            }
            else
                ShutdownAgent();
        }

        public static void ShutdownAgent()
        {
            UInt32 msg = RegisterWindowMessage(ShutdownAgentMessage);
            UInt32 recps = 24; //BSM_APPLICATIONS | BSM_ALLDESKTOPS
            // Any process that registered ShutdownAgentMessage receives this broadcast.
            BroadcastSystemMessage(0x00000032, ref recps, msg, 0, 0 );
        }

        private Thread waitForShutdownThread;

        /// <summary>
        /// If the main window refuses to close, the session end is cancelled and a background
        /// thread waits for the window. Any earlier waiting thread is aborted first, so only one
        /// poller runs.
        /// </summary>
        private void Application_SessionEnding(object sender, SessionEndingCancelEventArgs e)
        {
            if(m_MainWnd != null && !m_MainWnd.RequestClose(false,false) )
            {
                e.Cancel = true;
                if (waitForShutdownThread != null)
                {
                    waitForShutdownThread.Abort();
                }
                waitForShutdownThread = new Thread(WaitForApplicationAllowsClosing);
                waitForShutdownThread.Start();
            }
        }

        /// <summary>
        /// Polls once a second until the window agrees, waits one more second, then closes the
        /// window on the UI thread, because window calls must run there.
        /// </summary>
        private void WaitForApplicationAllowsClosing()
        {
            while (!m_MainWnd.RequestClose(false,false))
                Thread.Sleep(1000);
            Thread.Sleep(1000);
            Application.Current.Dispatcher.Invoke(new Action(() => m_MainWnd.Close(true)));
        }

        /// <summary>
        /// Opening the per-user configuration throws ConfigurationErrorsException when a config
        /// file cannot be read. The bad file's name is taken from the exception, or from an inner
        /// exception of the same type, and the file is deleted. It returns true only when a file
        /// was deleted.
        /// </summary>
        private bool CheckSettings()
        {
            bool restartNeed = false;
            try
            {
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
            }
            catch (ConfigurationErrorsException ex)
            {
                string filename = String.Empty;
                if(!String.IsNullOrEmpty(ex.Filename))
                    filename = ex.Filename;
                else if (ex.InnerException is ConfigurationErrorsException)
                    if(!String.IsNullOrEmpty(((ConfigurationErrorsException)ex.InnerException).Filename))
                        filename = ((ConfigurationErrorsException)ex.InnerException).Filename;
                
                // When no filename can be found, or the file is already gone, nothing is deleted
                // and the method returns false.
                if (!String.IsNullOrEmpty(filename) && File.Exists(filename))
                {
                    FileInfo info = new FileInfo(filename);
                    // The watcher is created before the delete. If the file still exists right
                    // after File.Delete, the call waits for the delete event, at most 5 seconds,
                    // since the delete may finish before the wait starts.
                    FileSystemWatcher watcher = new FileSystemWatcher(info.Directory.FullName, info.Name);
                
                    File.Delete(filename);
                    restartNeed = true;
                    if (File.Exists(filename))
                        watcher.WaitForChanged(WatcherChangeTypes.Deleted, 5000);
                    watcher.Dispose();
                }
            }
            return restartNeed;
        }

        /// <summary>
        /// Counts the top-level entries matching "*" in the temp path. A count of 65535 or more, or
        /// any error while enumerating (for example a missing directory), shows an error and
        /// returns false, which makes InitEngine fail.
        /// </summary>
        private bool CheckTMPFolder()
        {
            try
            {
                // Count() enumerates every match, so a very full temp folder makes this check
                // slow.
                if (Directory.EnumerateFiles(System.IO.Path.GetTempPath(), "*", System.IO.SearchOption.TopDirectoryOnly).Count() >= 65535)
                {
                    DTMessageBox.Show("Temp directory has more than 65535 folders inside",
                                        MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }
            catch (Exception)
            {
                // The localized message has its {0} placeholder replaced with the temp path.
                DTMessageBox.Show(DTLocalization.GetString(StringCodes.szErrorEmptyTempMsg).Replace("{0}", System.IO.Path.GetTempPath()), 
                                DTLocalization.GetString(StringCodes.szErrorEmptyTempTitle),
                                MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        [Flags]
        enum MoveFileFlags
        {
            MOVEFILE_REPLACE_EXISTING = 0x00000001,
            MOVEFILE_COPY_ALLOWED = 0x00000002,
            MOVEFILE_DELAY_UNTIL_REBOOT = 0x00000004,
            MOVEFILE_WRITE_THROUGH = 0x00000008,
            MOVEFILE_CREATE_HARDLINK = 0x00000010,
            MOVEFILE_FAIL_IF_NOT_TRACKABLE = 0x00000020
        }

        /// <summary>
        /// Used only with a null target and MOVEFILE_DELAY_UNTIL_REBOOT, which asks Windows to
        /// delete the file at the next reboot.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static private extern bool MoveFileEx(string
          lpExistingFileName, string lpNewFileName, MoveFileFlags dwFlags);

        /// <summary>
        /// The stored version starts as "0", so the first run always differs from the build
        /// constant. The import runs once per build, and the stored value is then updated.
        /// </summary>
        protected virtual void FirstStartInitilization()
        {
            const string buildVersion = "10.8.0.0400";
            string initVersion = RegistryHelper.GetString("Config", "FirstStartInitializedVersion", "0");
            if (buildVersion != initVersion)
            {
                Utils.Settings.ImportCustomFoldersSettingsFromPreviousVersions();
                RegistryHelper.SetString("Config", "FirstStartInitializedVersion", buildVersion);
            }

            //check if previous installation installer exist, and if yes then remove it
            string installerPath = RegistryHelper.GetString("", "RemoveInstallerPath", "");
            // When the installer cannot be deleted now, its deletion is scheduled for reboot. The
            // registry value is cleared either way, so this step does not repeat on the next
            // start.
            if (installerPath != "")
            {
                if (File.Exists(installerPath))
                {
                    try
                    {
                        File.Delete(installerPath);
                    }
                    catch (Exception)
                    {
                        MoveFileEx(installerPath, null, MoveFileFlags.MOVEFILE_DELAY_UNTIL_REBOOT);
                    }

                }
                RegistryHelper.SetString("", "RemoveInstallerPath", "");
            }
        }


        /// <summary>
        /// Each line gets the "DTLite: " prefix and the current time.
        /// </summary>
        public static void TraceWrite(string traceString)
        {
            Tracer.TraceWrite("DTLite: " + TimeStamp + " " + traceString);
        }

        /// <summary>
        /// Writes the outer exception's type, message and stack, then the message and stack of each
        /// inner exception in turn, until InnerException is null.
        /// </summary>
        private static void TraceException(Exception e)
        {
            TraceWrite("Exception type: " + e.GetType());
            TraceWrite(e.Message);
            TraceWrite(e.StackTrace);

            Exception inner = e;
            while ((inner = inner.InnerException) != null)
            {
                TraceWrite("Inner Exception:");
                TraceWrite(inner.Message);
                TraceWrite(inner.StackTrace);
            }
        }

        /// <summary>
        /// The parts are not zero-padded. For example, 09:05:03.007 is written as "9:5:3:7".
        /// </summary>
        private static string TimeStamp
        {
            get
            {
                string timeStamp = string.Empty;

                DateTime now = DateTime.Now;

                timeStamp += now.Hour + ":" +
                    now.Minute + ":" +
                    now.Second + ":" +
                    now.Millisecond;

                return timeStamp;
            }
        }

    }
}
