/*
 * Backs a WPF licensing panel: it keeps a static list of product features plus one bundle entry,
 * mirrors the license and per-feature activation state read from EngineHelper.DaemonEngine, and
 * turns buy, try, activate and learn-more actions into engine calls, browser links, message boxes
 * and analytics events. RefreshLicenseInfo loads the license type, serial and hardware ID;
 * RefreshFeatures asks the engine for activation results, pushes them into each Feature, downloads
 * prices and decides whether the bundle entry stays in the list. Each Feature holds a back
 * reference to the view model and routes its commands to TryFeature, ActivateFeature, BuyFeature
 * or LearnMore. Most state changes end in OnPropertyChanged calls so bound views re-read the
 * derived properties.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.Utils.Clases;
using DotNetCommon.License;
using DotNetCommon.Utils;
using EngineLib;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using DotNetCommon.View.SecondaryWindows;

namespace DotNetCommon.Licensing
{
    public class LicenseViewModel : NotifyPropertyChangedObject
    {
        /// <summary>
        /// Static, so every instance shares one list; each constructor call replaces it with a
        /// fresh list whose entries point back to the newest view model.
        /// </summary>
        private static ObservableCollection<Feature> _features;
        /// <summary>
        /// Settings key under which ItemSelectedIndex is saved and read back.
        /// </summary>
        public static string STRING_REGYSTRY_KEY_NAME = "TabItemSelectedIndex";

        /// <summary>
        /// The bundle entry, kept outside the list until AddFullPackFeature appends it; its Index,
        /// PriceNumber and IsAvailable are filled in by this class, not by the Feature base.
        /// </summary>
        public FullPackFeature FullPackFeatureObject;

        private RelayCommand _buyFullPackCommand;
        private RelayCommand _activateFullPackCommand;
        private RelayCommand _changeLicenseCommand;
        private RelayCommand _buyLicenseCommand;
        private RelayCommand _activateLicenseCommand;

        public LicenseViewModel()
        {
            // Starts in display mode, so RefreshLicenseInfo shows the serial only for a non-free
            // license.
            _changeLicenseIsDown = false;

            _licenseText = new Localizable();
            // Changing the license text also changes the hardware ID label, so all three bound
            // properties are raised together.
            _licenseText.PropertyChanged += (sender, args) =>
            {
                OnPropertyChanged("LicenseText");
                OnPropertyChanged("HardWareID");
                OnPropertyChanged("HardWareIDText");
            };

            _serialText = new Localizable();
            _serialText.PropertyChanged += (sender, args) => { OnPropertyChanged("SerialText"); };

            _serialLocalizable = new Localizable();
            _serialLocalizable.PropertyChanged += (sender, args) => { OnPropertyChanged("Serial"); };

            // Each entry passes a feature id, three ids handed to Localizable for name, big name
            // and description, four resource keys looked up as images, and the link name used in
            // store URLs.
            _features = new ObservableCollection<Feature>();
            _features.Add(new Feature(this, "new-image", 8926, 8934, 8942, "IcoLicenseImageEditor",
                "IcoLicenseImageEditorNone", "IcoSideBarMakeDiscActive", "IcoLicenseImageEditorBig", "new-image"));
            _features.Add(new Feature(this, "virtual-hdd", 8927, 8935, 8943, "IcoLicenseVirtualHDD",
                "IcoLicenseVirtualHDDNone", "IcoSideBarVHDActive", "IcoLicenseVirtualHDDBig", "virtual-hdd"));
            _features.Add(new Feature(this, "disc-burn", 8928, 8936, 8944, "IcoLicenseDiscBurn",
                "IcoLicenseDiscBurnNone", "IcoSideBarBurnActive", "IcoLicenseDiscBurnBig", "disc-burn"));
            _features.Add(new Feature(this, "usb", 8929, 8937, 8945, "IcoLicenseBootableUSB", "IcoLicenseBootableUSBNone",
                "IcoSideBarUSBActive", "IcoLicenseBootableUSBBig", "usb"));
            _features.Add(new Feature(this, "iscsi", 8930, 8938, 8946, "IcoLicenseiSCSIInitiator",
                "IcoLicenseiSCSIInitiatorNone", "IcoSideBarISCSIActive", "IcoLicenseiSCSIInitiatorBig", "iscsi"));
            _features.Add(new Feature(this, "advanced-mount", 8931, 8939, 8947, "IcoLicenseAdvancedMount",
                "IcoLicenseAdvancedMountNone", "IcoSideBarMountActive", "IcoLicenseAdvancedMountBig", "advanced-mount"));
            _features.Add(new Feature(this, "unlimited-virtual-drives", 8932, 8940, 8948, "IcoLicenseUnlimitedDevices",
                "IcoLicenseUnlimitedDevicesNone", "IcoSideBarDevicesActive", "IcoLicenseUnlimitedDevicesBig",
                "unlimited-virtual-drives"));
            _features.Add(new Feature(this, "writable-virtual-device", 8933, 8941, 8949, "IcoLicenseVirtualBurner",
                "IcoLicenseVirtualBurnerNone", "IcoSideBarVirtualBurnerActive", "IcoLicenseVirtualBurnerBig",
                "writable-virtual-device"));
            _features.Add(new Feature(this, "win-integration", 6200, 6201, 6202, "IcoLicenseWindowsIntegration",
                "IcoLicenseWindowsIntegrationNone", "IcoSideBarWindowsIntegrationActive", "IcoLicenseWindowsIntegrationBig",
                "win-integration"));
            // Name id 0 makes Feature.Name return its fixed fallback text; the empty link name is
            // never read, since the bundle is bought through BuyFullPack rather than BuyFeature.
            FullPackFeatureObject = new FullPackFeature(this, "bundle", 0, 6183, 6184, "IcoLicenseFullPack",
                "IcoLicenseFullPackNone", "IcoLicenseFullPack", "IcoLicenseFullPack", "");
        }

        /// <summary>
        /// Downloads the price list for the current culture, stores each price string on the
        /// matching feature, sums the unpaid single-feature prices into _totalPriceOfAllFeatures
        /// and stores the bundle price as a number. Any failure, including a network or parse
        /// error, is swallowed and leaves the previous totals in place.
        /// </summary>
        private void SetFeaturesPrices()
        {
            try
            {
                var wc = new WebClient();
                string curCulture = Thread.CurrentThread.CurrentCulture.Name;
                // The culture name, for example "de-DE", is appended as the last path segment of
                // the request.
                string data = wc.DownloadString("https://secure.store-backend.example/license/features/software_abbr/dtLite/locale/" + curCulture);
                if (String.IsNullOrEmpty(data))
                {
                    return;
                }
                // The JSON reply is turned into XML by the JSON reader factory, so object members
                // become child elements named after their keys.
                XElement root = XElement.Load(JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(data), new XmlDictionaryReaderQuotas()));
                var successTag = root.Element("success");
                if (successTag.Value == "true")
                {
                    // Reset only after a successful reply, so a failed reply keeps the last
                    // computed total.
                    _totalPriceOfAllFeatures = 0;

                    foreach (var f in root.Element("data").Elements())
                    {
                        
                        string price = f.Element("price").Value;
                        // Element names are feature ids; ids not in _features are skipped, and
                        // "bundle" matches only while the bundle entry is in the list, which
                        // RefreshFeatures ensures before calling here.
                        var item = GetFeatureByGUID(f.Name.LocalName);
                        if (item != null)
                        {
                            item.Price = price;

                            // Strips everything except digits, dots and commas; for a price string
                            // such as "$12.99" this leaves "12.99".
                            var p = Regex.Replace(item.Price, @"[^0-9.,]", "");
                            // The format is built once from the first matched price and reused for
                            // every later price and for TotalPriceOfAllFeatures.
                            if (_numberFormatInfo == null)
                            {
                                // For "$12.99" the symbol is "$" (first char) and the decimal
                                // separator is "." (third char from the end), which assumes two
                                // decimal digits; a price shorter than three chars throws and ends
                                // the whole method.
                                _numberFormatInfo = new NumberFormatInfo()
                                {
                                    CurrencySymbol = item.Price.Substring(0, 1),
                                    CurrencyDecimalSeparator = item.Price.Substring(item.Price.Length - 3, 1),
                                    CurrencyGroupSeparator = " ",
                                    NumberGroupSeparator = " "
                                };
                            }
                            if (f.Name.LocalName != "bundle")
                            {
                                // Paid features are left out, so the total is what the user would
                                // still pay buying the remaining features one by one.
                                if (item.CurFeatureState.licenseStatus != FeatureLicenseStatus.flsPaid)
                                {

                                    _totalPriceOfAllFeatures += float.Parse(p, NumberStyles.Currency, _numberFormatInfo);
                                }
                            }
                            else 
                            {
                                
                                // The bundle price is compared with the summed total in
                                // RefreshFeatures.
                                FullPackFeatureObject.PriceNumber = float.Parse(p , NumberStyles.Currency, _numberFormatInfo);
                            }

                        }
                    }

                    OnPropertyChanged("TotalPriceOfAllFeatures");
                   
                }
            }
            catch (Exception) {}
        }

        /// <summary>
        /// Reads the current instance info from the engine and chooses what the serial area shows:
        /// the real serial when the license is not free or the change panel is open, otherwise
        /// localized placeholder text held in _serialLocalizable.
        /// </summary>
        public void RefreshLicenseInfo()
        {
            InstanceInfo info = EngineHelper.DaemonEngine.GetInstanceInfo((uint) InstanceInfoIndex.iiiCurrent);
            _hardwareid = DSUtils.GetStringFromUshortArray(info.HardwareId);
            CurLicenseType = info.License;

            // Free licenses get id 4460, all others 4458; the Localizable handler then raises
            // LicenseText and both hardware ID properties.
            _licenseText.TranslationId = info.License == LicenseType.ltFree ? 4460 : 4458;

            if (ChangeLicenseIsDown || (info.License != LicenseType.ltFree))
            {
                _serialText.TranslationId = 4470;
                _serial = DSUtils.GetStringFromUshortArray(info.Serial);
                // Id 0 makes the Serial getter return the raw _serial string instead of localized
                // text.
                _serialLocalizable.TranslationId = 0;
            }
            else
            {
                _serialText.TranslationId = 8957;
                // Clearing _serial also stops LearnMore from adding a serial to its link.
                _serial = "";
                _serialLocalizable.TranslationId = 8958;
                
            }
            OnPropertyChanged("Serial");
            OnPropertyChanged("SerialText");
            OnPropertyChanged("HardWareID");
            OnPropertyChanged("HardWareIDText");
            OnPropertyChanged("LicenseText");
            OnPropertyChanged("CurLicenseType");
        }

        /// <summary>
        /// Pushes a default activation check into every feature, then prices, then decides whether
        /// the bundle entry is offered. The bundle must be in the list before SetFeaturesPrices, or
        /// its price would not be found and PriceNumber would stay unset.
        /// </summary>
        public void RefreshFeatures()
        {
            TCheckingResultInfo result;
            EngineHelper.DaemonEngine.CheckActivation((uint) CheckingMode.cmDefault, 0, out result);
            foreach (Feature feature in _features)
            {
                // FullPackFeatureObject is refreshed here too when it is in the list, but only
                // features the engine reports by id change state.
                feature.RefreshState(result);
            }
            if (!Features.Contains(FullPackFeatureObject))
            {
                AddFullPackFeature();
            }
            SetFeaturesPrices();
            // Example: unpaid features summing to 40 and a bundle at 30 give 40 > 30, so the
            // bundle stays; once every feature is paid the total is 0 and the bundle is removed.
            // With no prices loaded both values are 0 and the bundle is removed as well.
            FullPackFeatureObject.IsAvailable = (_totalPriceOfAllFeatures > FullPackFeatureObject.PriceNumber);
            if (!FullPackFeatureObject.IsAvailable)
            {
                RemoveFullPackFromFeatures();
            }
            else if (!Features.Contains(FullPackFeatureObject))
            {
                AddFullPackFeature();
            }
            // Signals other listeners that license state has been refreshed.
            EventAggregator.FireLicenseStateSavedAndReady();
        }

        private float _totalPriceOfAllFeatures = 0;

        /// <summary>
        /// Formatted with the price-derived NumberFormatInfo; before any price is loaded that is
        /// null and the current culture's format is used.
        /// </summary>
        public string TotalPriceOfAllFeatures
        {
            get { return _totalPriceOfAllFeatures.ToString("C", _numberFormatInfo); }
        }

        /// <summary>
        /// True only while the bundle entry sits at the selected index; its Index is set when it is
        /// appended.
        /// </summary>
        public bool IsFullPackSelected
        {
            get { return ItemSelectedIndex == FullPackFeatureObject.Index; }
        }

        public bool IsFullPackAvailable
        {
            get { return FullPackFeatureObject.IsAvailable; }
        }

        #region " BuyFullPack Command "
        public ICommand BuyFullPackCommand
        {
            get { return _buyFullPackCommand ?? (_buyFullPackCommand = new RelayCommand(BuyFullPack)); }
        }

        /// <summary>
        /// Opens the store page for the bundle: a new-purchase link for free licenses, an upgrade
        /// link carrying Serial for paid ones; any other license type or an unavailable bundle does
        /// nothing.
        /// </summary>
        private void BuyFullPack()
        {
            if (FullPackFeatureObject.IsAvailable)
            {
                if (CurLicenseType == LicenseType.ltFree)
                {  
                    DSUtils.GoUrl(String.Format("https://www.product-site.example/cart/buy_check?abbr=dtLite&for_personal_use=false&features_bundle=true&coupon_code=free-personal-license&utm_campaign=lite10&utm_source=app&utm_medium=fullpack"));
                }
                else if (CurLicenseType == LicenseType.ltPaid)
                {
                    DSUtils.GoUrl(String.Format("https://www.product-site.example/cart/set_upgrade?config[type]=features_bundle&config[serial]={0}&utm_campaign=lite10&utm_source=app&utm_medium=fullpack", Serial));
                }
            }
        }

        #endregion

        #region " ActivateFullPack Command "

        public ICommand ActivateFullPackCommand
        {
            get { return _activateFullPackCommand ?? (_activateFullPackCommand = new RelayCommand(ActivateFullPack)); }
        }

        /// <summary>
        /// Forces an activation check after a bundle purchase. If the bundle is still offered
        /// afterwards, the purchase has not taken effect yet and the user is told so.
        /// </summary>
        private void ActivateFullPack()
        {
            if (CurLicenseType == LicenseType.ltFree)
            {
                // A free license may have changed since the panel loaded, so it is re-read before
                // deciding.
                RefreshLicenseInfo();
                // A license that is no longer free but has no serial cannot be checked, so an
                // error naming the bundle is shown instead.
                if (CurLicenseType != LicenseType.ltFree && Serial.Count() == 0)
                {
                    DTMessageBox.Show(DTLocalization.GetString(8972).Replace("{0}", FullPackFeatureObject.GetBigName()),
                        MessageBoxButton.OK, MessageBoxImage.Error, null, false);
                    return;
                }
            }

            TCheckingResultInfo result;
            // Unlike ActivateFeature, the mode arguments are passed here as 0 and cmForce.
            EngineHelper.DaemonEngine.CheckActivation(0, (uint) CheckingMode.cmForce, out result);

            if (result.IsSuccessResult != 0)
            {
                RefreshLicenseInfo();
                RefreshFeatures();
                OnPropertyChanged("TotalPriceOfAllFeatures");
                // IsAvailable is a plain field, so the change is announced by hand.
                FullPackFeatureObject.OnPropertyChanged("IsAvailable");
                // Still available means unpaid features still cost more than the bundle, i.e. the
                // engine does not yet report the bundle's features as paid.
                if (FullPackFeatureObject != null && FullPackFeatureObject.IsAvailable)
                {
                    if (CurLicenseType == LicenseType.ltFree)
                    {
                        DTMessageBox.Show(
                            DTLocalization.GetString(9044).Replace("{0}", FullPackFeatureObject.GetBigName()),
                            DTLocalization.GetString(8973).Replace("{0}", FullPackFeatureObject.GetBigName()),
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);
                    }
                    else
                    {
                        // The serial is read fresh from the engine rather than from Serial, which
                        // may hold placeholder text.
                        InstanceInfo info = EngineHelper.DaemonEngine.GetInstanceInfo((uint) InstanceInfoIndex.iiiCurrent);
                        string url = String.Format("https://www.product-site.example/cart/set_upgrade?config[type]=features_bundle&config[serial]={0}&utm_campaign=lite10&utm_source=app&utm_medium=fullpack", DSUtils.GetStringFromUshortArray(info.Serial));
                        DTMessageBox.Show(
                            String.Format(DTLocalization.GetString(9073), FullPackFeatureObject.GetBigName(),
                                          DTMessageBox.GetLinkText(url, DTLocalization.GetString(9074))),
                            DTLocalization.GetString(8973).Replace("{0}", FullPackFeatureObject.GetBigName()), 
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);
                    }
                    return;
                }
            }
            else
            {
                // Shows a connection dialog, an offer or the engine message, depending on the
                // result.
                CheckLicenseError(result);
            }
        }
        #endregion

        /// <summary>
        /// Removes the bundle by its stored Index, which is valid because AddFullPackFeature always
        /// appends it last and nothing else is added afterwards. A selection on that index falls
        /// back to the first tab.
        /// </summary>
        private void RemoveFullPackFromFeatures()
        {
            if (Features.Contains(FullPackFeatureObject))
            {
                Features.RemoveAt(FullPackFeatureObject.Index);
                OnPropertyChanged("Features");
                OnPropertyChanged("IsFullPackAvailable");
            }
            if (ItemSelectedIndex == FullPackFeatureObject.Index)
            {
                ItemSelectedIndex = 0;
            }
        }

        /// <summary>
        /// Appends the bundle, marks it available and records its position so it can be removed and
        /// matched against ItemSelectedIndex later.
        /// </summary>
        private void AddFullPackFeature()
        {
            _features.Add(FullPackFeatureObject);
            FullPackFeatureObject.IsAvailable = true;
            FullPackFeatureObject.Index = _features.IndexOf(FullPackFeatureObject);
            OnPropertyChanged("Features");
            OnPropertyChanged("IsFullPackAvailable");
        }

        /// <summary>
        /// Returns the position of the feature with that id, or -1 when there is none.
        /// </summary>
        public int getFeatureIndex(string featureGuid)
        {
            Feature feature = _features.FirstOrDefault(item => item.FeatureId == featureGuid);
            if (feature != null)
            {
                return _features.IndexOf(feature);
            }
            return -1;
        }

        /// <summary>
        /// "free" counts as always activated; any other id that matches no feature makes First
        /// throw InvalidOperationException.
        /// </summary>
        public bool IsFeatureActivated(string featureGuid)
        {
            if (featureGuid == "free")
            {
                return true;
            }
            Feature feature = _features.First(item => item.FeatureId == featureGuid);
            return feature.IsFeatureActivated();
        }

        /// <summary>
        /// Throws like IsFeatureActivated when no feature has that id.
        /// </summary>
        public bool FeatureCanBeTrial(string featureGuid)
        {
            Feature feature = _features.First(item => item.FeatureId == featureGuid);
            return feature.FeatureCanBeTrial();
        }



        /// <summary>
        /// -1 means no selection has been made in this instance, so the getter falls back to the
        /// saved setting.
        /// </summary>
        protected int _itemSelectedIndex = -1;

        public int ItemSelectedIndex
        {
            get
            {
                if (_itemSelectedIndex == -1)
                {
                    // Falls back to 0 when nothing is saved; the value read is not cached, so
                    // every read hits the settings until a value is set.
                    return BaseApp.settings.GetInt(STRING_REGYSTRY_KEY_NAME, "", 0);
                }
                return _itemSelectedIndex;
            }
            set
            {
                // Skipping equal values avoids writing the setting and raising events for no
                // change.
                if (_itemSelectedIndex == value)
                {
                    return;
                }
                _itemSelectedIndex = value;
                // Persisted so the same tab is selected in a later session.
                BaseApp.settings.SetInt(STRING_REGYSTRY_KEY_NAME, "", _itemSelectedIndex);
                OnPropertyChanged("ItemSelectedIndex");
                OnPropertyChanged("IsFullPackSelected");
            }
        }


        private NumberFormatInfo _numberFormatInfo;


        /// <summary>
        /// Set from engine info in RefreshLicenseInfo; BuyFullPack, ActivateFeature and the buy
        /// button depend on it.
        /// </summary>
        private LicenseType _curLicenseType;

        public LicenseType CurLicenseType
        {
            get { return _curLicenseType; }
            set
            {
                if (_curLicenseType == value) return;
                
                _curLicenseType = value;
                OnPropertyChanged("CurLicenseType");
                OnPropertyChanged("BuyBtnLicenseVisibility");
            }
        }

        private string _serial;

        /// <summary>
        /// Returns localized placeholder text while a translation id is set, else the raw serial;
        /// callers that need the real serial read it from the engine instead.
        /// </summary>
        public string Serial
        {
            get
            {
                if (_serialLocalizable.TranslationId != 0)
                {
                    return _serialLocalizable.ToString();
                }
                return _serial;
            }
        }

        private Localizable _serialLocalizable;
        private Localizable _serialText;

        public Localizable SerialText
        {
            get { return _serialText; }
            set
            {
                if (_serialText == value) return;
                _serialText = value;
                OnPropertyChanged("SerialText"); 
            }
        }

        private string _hardwareid;
        /// <summary>
        /// While the change panel is open this shows localized text in place of the hardware ID.
        /// </summary>
        public string HardWareID
        {
            get
            {
                if (ChangeLicenseIsDown)
                {
                    return DTLocalization.GetString(8959);
                }
                return _hardwareid;
            }
        }

        public string HardWareIDText
        {
            get { return ChangeLicenseIsDown ? DTLocalization.GetString(8960) : DTLocalization.GetString(5173); }
            
        }

        private Localizable _licenseText;

        public Localizable LicenseText
        {
            get { return _licenseText; }
            set
            {
                if (_licenseText == value) return;
                _licenseText = value;
                OnPropertyChanged("LicenseText");
            }
        }

        public static ObservableCollection<Feature> Features
        {
            get
            {
                return _features;
            }
        }

        private bool _changeLicenseIsDown;

        /// <summary>
        /// Toggling the change panel re-runs RefreshLicenseInfo, since it decides whether the
        /// serial or placeholder text is shown.
        /// </summary>
        public bool ChangeLicenseIsDown
        {
            get { return _changeLicenseIsDown; }
            set
            {
                if (_changeLicenseIsDown == value) return;
                _changeLicenseIsDown = value;
                OnPropertyChanged("ChangeLicenseIsDown");
                OnPropertyChanged("BuyBtnLicenseVisibility");
                RefreshLicenseInfo();
            }
        }


        /// <summary>
        /// The license buy button shows only outside the change panel and only for a license that
        /// is not paid.
        /// </summary>
        public bool BuyBtnLicenseVisibility
        {
            get
            {
                return !ChangeLicenseIsDown && CurLicenseType != LicenseType.ltPaid;
            }
        }

        private string _serialNumberInputText;

        public string SerialNumberInputText
        {
            get { return _serialNumberInputText; }
            set
            {
                if (_serialNumberInputText == value) return;
                _serialNumberInputText = value;
                OnPropertyChanged("SerialNumberInputText");
                OnPropertyChanged("CheckSerialNumber");
            }
        }

        #region " ChangeLicense Command "

        public ICommand ChangeLicenseCommand
        {
            get { return _changeLicenseCommand ?? (_changeLicenseCommand = new RelayCommand(ChangeLicense)); }
        }

        /// <summary>
        /// The panel is opened first so that RefreshLicenseInfo switches Serial to the raw serial;
        /// in the other order a free license would copy placeholder text into the input.
        /// </summary>
        private void ChangeLicense()
        {
            ChangeLicenseIsDown = true;
            SerialNumberInputText = Serial;
        }

        #endregion

        #region " BuyLicense Command "

        public ICommand BuyLicenseCommand
        {
            get { return _buyLicenseCommand ?? (_buyLicenseCommand = new RelayCommand(BuyLicense)); }
        }

        /// <summary>
        /// Switches to serial entry before opening the purchase page in the browser.
        /// </summary>
        private void BuyLicense()
        {
            ChangeLicense();
            DSUtils.GoUrl("https://www.product-site.example/cart/buy_check?abbr=dtLite&for_personal_use=true");
        }

        #endregion

        #region " ActivateLicense Command "

        public ICommand ActivateLicenseCommand
        {
            get
            {
                // The command is enabled only while the input passes ActivateLicenseCanExecute.
                return _activateLicenseCommand ??
                       (_activateLicenseCommand = new RelayCommand(ActivateLicense, ActivateLicenseCanExecute));
            }
        }

        /// <summary>
        /// Sorts a failed or offer-bearing engine result into one of three outcomes: a connection
        /// prompt, an offer wizard, or a plain error message. An empty message with no offer shows
        /// nothing.
        /// </summary>
        private void CheckLicenseError(TCheckingResultInfo result)
        {
            if (result.Result == TLicenseCheckingResult.lcrConnectionError ||
                result.Result == TLicenseCheckingResult.lcrDTNetConnectionError)
            {
                MessageBoxResult dialogResult = DTMessageBox.Show(DTLocalization.GetString(4234),
                                                                  MessageBoxButton.OKCancel,
                                                                  MessageBoxImage.Error,
                                                                  DTLocalization.GetString(4328),
                                                                  false);
                // OK opens the connection settings dialog so the user can fix the connection and
                // retry.
                if (dialogResult == MessageBoxResult.OK)
                {
                    var dlg = new ConnectionSettingsDialog();
                    dlg.ShowDialog();
                }
            }
            else
            {
                string message = DSUtils.GetStringFromUshortArray(result.Message);

                // A non-empty offer text takes priority over the message; the offer content itself
                // is fetched separately from the engine.
                if (!String.IsNullOrEmpty(DSUtils.GetStringFromUshortArray(result.OfferText)))
                {
                    THTMLOffer offer;
                    EngineHelper.DaemonEngine.GetHTMLOffer(out offer);

                    var dlg = new LicenseWizard(ref offer, Application.Current.MainWindow);
                    dlg.DoModalOfferOnly();
                }
                else
                {
                    if (!String.IsNullOrEmpty(message))
                    {
                        DTMessageBox.Show(message, MessageBoxButton.OK, MessageBoxImage.Error, null, false);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the typed serial to the engine as a paid license. On success it refreshes
        /// everything and leaves the change panel; an offer attached to a successful result is
        /// still shown through CheckLicenseError.
        /// </summary>
        private void ActivateLicense()
        {
            TCheckingResultInfo result;
            EngineHelper.DaemonEngine.ActivateLicense(LicenseType.ltPaid, SerialNumberInputText, "", out result);

            if (result.IsSuccessResult != 0)
            {
                RefreshLicenseInfo();
                RefreshFeatures();
                ChangeLicenseIsDown = false;
                if (!String.IsNullOrEmpty(DSUtils.GetStringFromUshortArray(result.OfferText)))
                {
                    CheckLicenseError(result);
                }
            }
            else
            {
                CheckLicenseError(result);
            }
        }

        /// <summary>
        /// Accepts only hex digits in either case.
        /// </summary>
        public bool IsAllowedCharForSerialNumber(char c)
        {
            return (c != '-') && (((c >= '0') && (c <= '9')) || ((c >= 'A') && (c <= 'F')) || ((c >= 'a') && (c <= 'f')));
        }

        /// <summary>
        /// Requires exactly 32 hex digits: "0123456789abcdef0123456789ABCDEF" passes, while the
        /// same key with dashes or a missing digit does not.
        /// </summary>
        private bool ActivateLicenseCanExecute()
        {
            return ((SerialNumberInputText != null) && (SerialNumberInputText.Count() == 32) &&
                    SerialNumberInputText.All(IsAllowedCharForSerialNumber));
        }

        #endregion

        #region " FeatureCommand "

        /// <summary>
        /// Asks the engine to start a trial for the feature; on success it refreshes all features
        /// and sends a "Try" analytics event, otherwise it reports the error.
        /// </summary>
        public void TryFeature(string featureGuid)
        {
            TCheckingResultInfo result;
            EngineHelper.DaemonEngine.ActivateTrialFeature(featureGuid, out result);

            if (result.IsSuccessResult != 0)
            {
                RefreshFeatures();
                // Throws if the id matches no feature, after the trial has already been requested.
                var feature = _features.First(item => item.FeatureId == featureGuid);
                
                SenderGoogleAnalytics googleAnalytic = new SenderGoogleAnalytics();
                googleAnalytic.SendMessageEvent("GroupsActivations", feature.FeatureId, "Try",0,false);
            }
            else
            {
                CheckLicenseError(result);
            }
        }

        /// <summary>
        /// Forces an activation check after a single-feature purchase, then tells the user if the
        /// feature is still not paid, with an upgrade link for non-free licenses. Only a feature
        /// that is now paid leads to the "Activate" analytics event.
        /// </summary>
        public void ActivateFeature(string featureGuid)
        {
            if (CurLicenseType == LicenseType.ltFree)
            {
                RefreshLicenseInfo();
                // Same guard as in ActivateFullPack: a non-free license with an empty serial
                // cannot be checked.
                if (CurLicenseType != LicenseType.ltFree && Serial.Count() == 0)
                {
                    var feature = _features.First(item => item.FeatureId == featureGuid);
                    DTMessageBox.Show(DTLocalization.GetString(8972).Replace("{0}",feature.GetBigName()),
                        MessageBoxButton.OK, MessageBoxImage.Error, null, false);
                    return;
                }
            }

            TCheckingResultInfo result;
            
            // Passes cmDefault and cmForce as the two mode arguments, unlike RefreshFeatures which
            // forces nothing.
            EngineHelper.DaemonEngine.CheckActivation((uint) CheckingMode.cmDefault, (uint) CheckingMode.cmForce, out result);
            

            if (result.IsSuccessResult != 0)
            {
                RefreshLicenseInfo();
                RefreshFeatures();
                
                // Looked up after RefreshFeatures, so CurFeatureState holds the state just
                // reported by the engine.
                var feature = _features.First(item => item.FeatureId == featureGuid);
                if (feature != null && (feature.CurFeatureState.licenseStatus != FeatureLicenseStatus.flsPaid))
                {

                    if (CurLicenseType == LicenseType.ltFree)
                    {
                        DTMessageBox.Show(DTLocalization.GetString(9044).Replace("{0}", feature.GetBigName()), 
                            DTLocalization.GetString(8973).Replace("{0}", feature.GetBigName()),
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);
                    }
                    else
                    {
                        InstanceInfo info = EngineHelper.DaemonEngine.GetInstanceInfo((uint) InstanceInfoIndex.iiiCurrent);
                        // The upgrade link carries the engine serial and the feature's link name.
                        string url = String.Format(
                            "https://www.product-site.example/cart/set_upgrade?config[type]=features&config[serial]={0}&config[features][]={1}&utm_campaign=lite10&utm_source=app&utm_medium=buy",
                            DSUtils.GetStringFromUshortArray(info.Serial), feature.FeatureLinkName);
                        DTMessageBox.Show(
                            String.Format(DTLocalization.GetString(9073), feature.GetBigName(),
                                          DTMessageBox.GetLinkText(url, DTLocalization.GetString(9074))),
                            DTLocalization.GetString(8973).Replace("{0}", feature.GetBigName()),
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);
                    }
                    return;
                }
                SenderGoogleAnalytics googleAnalytic = new SenderGoogleAnalytics();
                googleAnalytic.SendMessageEvent("GroupsActivations", feature.FeatureId, "Activate",0,false);

            }
            else
            {
                CheckLicenseError(result);
            }
        }

        /// <summary>
        /// Opens a purchase link for one feature: a new-purchase link for free licenses, an upgrade
        /// link with the engine serial otherwise, then sends a "Buy" analytics event.
        /// </summary>
        public void BuyFeature(string featureGuid)
        {
            var feature = _features.First(item => item.FeatureId == featureGuid);
            if (feature != null)
            {
                if (CurLicenseType == LicenseType.ltFree)
                {
                    DSUtils.GoUrl(String.Format("https://www.product-site.example/cart/buy_check?abbr=dtLite&for_personal_use=false&features[]={0}&coupon_code=free-personal-license&utm_campaign=lite10&utm_source=app&utm_medium=buy", feature.FeatureLinkName));
                }
                else
                {
                    InstanceInfo licenseInfo = EngineHelper.DaemonEngine.GetInstanceInfo((uint) InstanceInfoIndex.iiiCurrent);
                    DSUtils.GoUrl(String.Format("https://www.product-site.example/cart/set_upgrade?config[type]=features&config[serial]={0}&config[features][]={1}&utm_campaign=lite10&utm_source=app&utm_medium=buy", DSUtils.GetStringFromUshortArray(licenseInfo.Serial), feature.FeatureLinkName));
                }
                SenderGoogleAnalytics googleAnalytic = new SenderGoogleAnalytics();
                googleAnalytic.SendMessageEvent("GroupsActivations", feature.FeatureId, "Buy", 0, false);

            }

        }

        /// <summary>
        /// An unknown id yields -1, which is saved like any other index; reads then fall through to
        /// the saved -1.
        /// </summary>
        public void ShowFeature(string featureGuid)
        {
            ItemSelectedIndex = getFeatureIndex(featureGuid);
        }

        /// <summary>
        /// Returns null for an unknown id, unlike the First lookups above.
        /// </summary>
        public Feature GetFeatureByGUID(string featureGuid)
        {
            return _features.FirstOrDefault(item => item.FeatureId == featureGuid);
        }

        /// <summary>
        /// Opens the product page with the feature id as the URL fragment, adding
        /// "serial=&lt;serial&gt;&amp;" to the query first when a serial is held. _serial is empty
        /// for a free license outside the change panel, so no serial is sent then.
        /// </summary>
        public void LearnMore(string featureGUID)
        {
            string url = "https://www.product-site.example/products/dtLite?";
            if (!string.IsNullOrEmpty(_serial))
            {
                url += "serial=" + _serial + "&";
            }
            url += "utm_campaign=lite10&utm_source=app&utm_medium=learn#" + featureGUID;
            DSUtils.GoUrl(url);
        }
        #endregion


        /// <summary>
        /// The bundle entry: a Feature with its list position, numeric price and availability
        /// stored in public fields set by LicenseViewModel.
        /// </summary>
        public class FullPackFeature : Feature
        {
            /// <summary>
            /// Position in Features; set by AddFullPackFeature and used by
            /// RemoveFullPackFromFeatures and IsFullPackSelected.
            /// </summary>
            public int Index = 0;
            /// <summary>
            /// Parsed bundle price from SetFeaturesPrices; stays 0 until a reply with a "bundle"
            /// entry is parsed.
            /// </summary>
            public float PriceNumber;
            public bool IsAvailable;

            #region " Base "

            public FullPackFeature(LicenseViewModel featureOwner,
                                   string featureid,
                                   int name,
                                   int bigName,
                                   int description,
                                   string icon,
                                   string iconNone,
                                   string iconSelected,
                                   string picture,
                                   string linkname)
                : base(featureOwner, featureid, name, bigName, description, icon, iconNone, iconSelected, picture, linkname)
            {}

            #endregion
        }
        

        /// <summary>
        /// One licensable feature as shown in the panel: localized texts, four images, the
        /// engine-reported FeatureState and the commands that forward to the owning view model.
        /// Visibility properties derive from the state and are re-raised by RefreshState.
        /// </summary>
        public class Feature : NotifyPropertyChangedObject
        {
            private Localizable _nameLocalizable;
            private Localizable _bigName;
            private ImageSource _icon;
            private ImageSource _iconNone;
            private ImageSource _iconSelected;
            private ImageSource _picture;
            private Localizable _description;
            private string _featureid;
            private FeatureState _featureState;
            /// <summary>
            /// Back reference used to route try, activate, buy and learn-more commands.
            /// </summary>
            private LicenseViewModel _featureOwner;
            private string _linkName;
            private string _price;


            #region " Base "

            public Feature(LicenseViewModel featureOwner,
                           string featureid,
                           int name,
                           int bigName,
                           int description,
                           string icon,
                           string iconNone,
                           string iconSelected,
                           string picture,
                           string linkname)
            {
                _featureOwner = featureOwner;
                // The numeric ids from the view model become Localizable objects; their change
                // events are relayed as this object's property changes.
                _nameLocalizable = new Localizable(name);
                _nameLocalizable.PropertyChanged += (sender, args) =>
                                                        {
                                                            OnPropertyChanged("Name");
                                                            OnPropertyChanged("NameLocalizable");
                                                        };

                _featureid = featureid;
                _bigName = new Localizable(bigName);
                _bigName.PropertyChanged += (sender, args) =>
                                                {
                                                    OnPropertyChanged("BigName");
                                                    OnPropertyChanged("BigNameWithTrial");
                                                };

                _description = new Localizable(description);
                _description.PropertyChanged += (sender, args) => { OnPropertyChanged("Description"); };

                _linkName = linkname;
                
                // Images are looked up as main-window resources; a missing key gives null, and any
                // exception from the lookup is ignored, leaving the remaining images unset.
                try
                {
                    _icon = Application.Current.MainWindow.TryFindResource(icon) as ImageSource ;
                    _iconNone = Application.Current.MainWindow.TryFindResource(iconNone) as ImageSource ;
                    _iconSelected = Application.Current.MainWindow.TryFindResource(iconSelected) as ImageSource ;
                    _picture = Application.Current.MainWindow.TryFindResource(picture) as ImageSource ;
                }
                catch (Exception) { }
                // Starts as not activated until RefreshState finds an engine entry with this id.
                _featureState.licenseStatus = FeatureLicenseStatus.flsNotActivated;
            }

            /// <summary>
            /// Copies the first engine state whose id equals this feature's id, scanning only the
            /// first FeaturesCount entries; with no match the previous state is kept. All
            /// state-dependent properties are then raised.
            /// </summary>
            public void RefreshState(TCheckingResultInfo licenseResultInfo)
            {
                for(int i=0;i<licenseResultInfo.FeaturesCount;i++)
                {
                    if (DSUtils.GetStringFromUshortArray(licenseResultInfo.FeaturesStates[i].pszFeatureId) == _featureid)
                    {
                        _featureState = licenseResultInfo.FeaturesStates[i];
                        break;
                    }
                }               

                OnPropertyChanged("Icon");
                OnPropertyChanged("FeatureId");
                OnPropertyChanged("CurFeatureState");
                OnPropertyChanged("IsFeatureActivatedAndNotSelected");
                OnPropertyChanged("IsItemSelected");
                OnPropertyChanged("Description");
                OnPropertyChanged("TryBtnFeatureVisibility");
                OnPropertyChanged("BuyBtnFeatureVisibility");
                OnPropertyChanged("ActivateBtnFeatureVisibility");
                OnPropertyChanged("BigName");
                OnPropertyChanged("BigNameWithTrial");
            }

            public bool IsFeatureActivated()
            {
                return IsFeatureActivated(_featureState);
            }

            /// <summary>
            /// Paid counts as activated; a trial counts only while it has days left, so a trial at
            /// 0 days is not activated.
            /// </summary>
            public static bool IsFeatureActivated(FeatureState state)
            {
                return state.licenseStatus == FeatureLicenseStatus.flsPaid ||
                       (state.licenseStatus == FeatureLicenseStatus.flsTrail && state.TrialDaysLeft > 0);
            }

            public bool FeatureCanBeTrial()
            {
                return FeatureCanBeTrial(_featureState);
            }

            /// <summary>
            /// A trial can start only for a not-activated feature with trial days remaining.
            /// </summary>
            public static bool FeatureCanBeTrial(FeatureState state)
            {
                return (state.licenseStatus == FeatureLicenseStatus.flsNotActivated) && (state.TrialDaysLeft > 0);
            }

            public string FeatureId
            {
                get { return _featureid; }
            }

            public FeatureState CurFeatureState
            {
                get { return _featureState; }
            }

            public string FeatureLinkName
            {
                get
                {
                    return _linkName;
                }
            }

            protected bool IsTrial()
            {
                return  _featureState.licenseStatus == FeatureLicenseStatus.flsTrail &&  _featureState.TrialDaysLeft > 0;
            }

            public string Name
            {
                get
                {
                    // Id 0 is how the bundle entry is created, so it gets this fixed name.
                    if (_nameLocalizable.TranslationId == 0)
                    {
                        return "Full Pack";
                    }
                    return _nameLocalizable.Value;
                }
            }

            public Localizable NameLocalizable
            {
                get { return _nameLocalizable; }
                set
                { 
                    if (_nameLocalizable == value) return;
                    _nameLocalizable = value; 
                    OnPropertyChanged("Name"); 
                    OnPropertyChanged("NameLocalizable");
                }
            }
            public Localizable BigName
            {
                get { return _bigName; }
                set
                {
                    if (_bigName == value) return;
                    _bigName = value; 
                    OnPropertyChanged("BigName"); 
                }
            }

            /// <summary>
            /// Outside a trial this is just the big name; in a trial the localized template has its
            /// "%d" turned into "{0}" and filled with the days left, so a template such as "%d days
            /// left" with 3 days gives "3 days left" after the name and ": ".
            /// </summary>
            public string BigNameWithTrial
            {
                get
                {
                    if (_featureState.licenseStatus != FeatureLicenseStatus.flsTrail)
                    {
                        return GetBigName();
                    }
                    return GetBigName() + ": " +
                        String.Format(DTLocalization.GetString(4319).Replace("%d", "{0}"), _featureState.TrialDaysLeft);
                }
            }


            public string Price
            {
                get
                {
                    return _price;
                }
                set
                {
                    if (_price == value)
                        return;
                    _price = value;
                    OnPropertyChanged("Price");
                }
            }

            public string GetBigName()
            {
                return _bigName.ToString();
            }
            


            /// <summary>
            /// Selection wins over state: selected shows the selected image, otherwise activated
            /// shows the normal image and anything else the "none" image.
            /// </summary>
            public ImageSource Icon
            {
                get
                {
                    if (IsItemSelected)
                    {
                        return _iconSelected;
                    }
                    if (IsFeatureActivated())
                    {
                        return _icon;
                    }
                    return _iconNone;
                }
            }

            public bool IsFeatureActivatedAndNotSelected
            {
                get
                {
                    return ((!IsItemSelected) && (IsFeatureActivated()));
                }
            }

            public ImageSource Picture
            {
                get { return _picture; }
            }
            public Localizable Description
            {
                get { return _description; }
            }

            /// <summary>
            /// True for any state with 0 trial days, whatever the license status.
            /// </summary>
            public bool TrialIsExpired
            {
                get { return (_featureState.TrialDaysLeft == 0); }
            }

            public bool IsTrialFeatureVisibility
            {
                get { return (_featureState.licenseStatus == FeatureLicenseStatus.flsTrail); }
            }

            protected bool _isItemSeleted;

            /// <summary>
            /// Raises Icon too, because the icon depends on selection.
            /// </summary>
            public bool IsItemSelected
            {
                get { return _isItemSeleted; }
                set
                {
                    if (_isItemSeleted == value) return;
                    _isItemSeleted = value;
                    OnPropertyChanged("IsItemSelected");
                    OnPropertyChanged("Icon");
                }
            }

            private RelayCommand _tryFeatureLicenseCommand;

            public ICommand TryFeatureLicenseCommand
            {
                get { return _tryFeatureLicenseCommand ?? (_tryFeatureLicenseCommand = new RelayCommand(TryFeatureLicense)); }
            }

            private void TryFeatureLicense()
            {
                _featureOwner.TryFeature(_featureid);
            }


            private RelayCommand _activateFeatureLicenseCommand;

            public ICommand ActivateFeatureLicenseCommand
            {
                get {
                    return _activateFeatureLicenseCommand ?? (_activateFeatureLicenseCommand = new RelayCommand(ActivateFeatureLicense));
                }
            }

            private void ActivateFeatureLicense()
            {
                _featureOwner.ActivateFeature(_featureid);
            }

            private RelayCommand _buyFeatureLicenseCommand;

            public ICommand BuyFeatureLicenseCommand
            {
                get { return _buyFeatureLicenseCommand ?? (_buyFeatureLicenseCommand = new RelayCommand(BuyFeatureLicense)); }
            }

            private void BuyFeatureLicense()
            {
                _featureOwner.BuyFeature(_featureid);
            }

            private RelayCommand _learnMoreFeatureLicenseCommand;

            public ICommand LearnMoreFeatureLicenseCommand
            {
                get
                {
                    return _learnMoreFeatureLicenseCommand ?? (_learnMoreFeatureLicenseCommand = new RelayCommand(LearnMoreFeatureLicense));
                }
            }

            /// <summary>
            /// Opens the learn-more page and sends a "Learn" analytics event.
            /// </summary>
            private void LearnMoreFeatureLicense()
            {
                _featureOwner.LearnMore(_featureid);
                SenderGoogleAnalytics googleAnalytic = new SenderGoogleAnalytics();
                googleAnalytic.SendMessageEvent("GroupsActivations", _featureid, "Learn", 0, false);
            }

            public bool TryBtnFeatureVisibility
            {
                get
                {
                    return FeatureCanBeTrial();
                }
            }

            /// <summary>
            /// Shown when the feature is not activated and either no trial is possible or a trial
            /// has run out. Example: a trial with 0 days left shows Activate; not activated with 5
            /// trial days shows Try instead.
            /// </summary>
            public bool ActivateBtnFeatureVisibility
            {
                get 
                {
                    return !IsFeatureActivated() &&
                           (((_featureState.licenseStatus == FeatureLicenseStatus.flsNotActivated) && !FeatureCanBeTrial()) ||
                            ((_featureState.licenseStatus == FeatureLicenseStatus.flsTrail) && (_featureState.TrialDaysLeft == 0)));
                }
            }

            /// <summary>
            /// Anything not yet paid, including a running trial, keeps the buy button visible.
            /// </summary>
            public bool BuyBtnFeatureVisibility
            {
                get
                {
                    return _featureState.licenseStatus != FeatureLicenseStatus.flsPaid;
                }
            }

            #endregion
        }

    }
}
