/*
 * View model for an offer page. Every shown value comes from a THTMLOffer struct when one was
 * given, or else from the LicenseInfo fields. The buy command opens the chosen link. It then moves
 * the wizard on, either closing it or going to serial entry.
 */
using System;
using JalraLia.NET.Common.Controls;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.Utils.Clases;
using EngineLib;
using System.Windows.Input;

namespace DotNetCommon.License
{
    class OfferPageVM : LicensePage
    {
        /// <summary>
        /// Set only by the ref constructor; while it has no value, every getter reads _licenseInfo
        /// instead.
        /// </summary>
        protected THTMLOffer? _offer;

        public OfferPageVM(LicenseInfo licenseInfo) : base(licenseInfo)
        {
        }

        /// <summary>
        /// The base gets null license info, which is never read here because _offer then always has
        /// a value.
        /// </summary>
        public OfferPageVM(ref THTMLOffer offer) : base(null)
        {
            _offer = offer;
        }

        /// <summary>
        /// Offer text wins over the license HTML, and an empty string is returned when neither is
        /// present.
        /// </summary>
        public string HtmlToDisplay
        {
            get
            {
                if (_offer.HasValue)
                {
                    return _offer.Value.OfferText.GetStringFromUshortArray();
                }
                else if (!string.IsNullOrEmpty(_licenseInfo.OfferHtml))
                {
                    return _licenseInfo.OfferHtml;
                }

                return "";
            }
        }
        public string BuyNowText
        {
            get
            {
                if (_offer.HasValue)
                {
                    return _offer.Value.OfferButtonText.GetStringFromUshortArray();
                }
                else if (!string.IsNullOrEmpty(_licenseInfo.BuyButtonText))
                {
                    return _licenseInfo.BuyButtonText;
                }

                // With no offer and no button text from the license, the localized Buy Now string
                // is used.
                return DTLocalization.GetString((UInt32)DTLocalization.ELocalString.IDD_ACTIVATION_BUY_NOW);
            }
        }

        public bool IsAdditionalLinkExist
        {
            get
            {
                if (_offer.HasValue)
                {
                    // Whether the link exists is judged by its caption text alone, not by the URL.
                    return !string.IsNullOrEmpty(_offer.Value.AdditionalURLText.GetStringFromUshortArray());
                }
                else
                {
                    return !string.IsNullOrEmpty(_licenseInfo.AdditionalLinkText);
                }
            }
        }
        public string AdditionalLinkUrl
        {
            get
            {
                if (_offer.HasValue)
                {
                    return _offer.Value.AdditionalURL.GetStringFromUshortArray();
                }
                else
                {
                    return _licenseInfo.AdditionalLinkUrl;
                }
            }
        }
        public string AdditionalLinkText
        {
            get
            {
                if (_offer.HasValue)
                {
                    return _offer.Value.AdditionalURLText.GetStringFromUshortArray();
                }
                else
                {
                    return _licenseInfo.AdditionalLinkText;
                }
            }
        }

        private RelayCommand _customBuyCommand;
        public ICommand CustomBuyCommand
        {
            get
            {
                // Created on first access and cached, so bindings always get the same command
                // instance.
                if (_customBuyCommand == null)
                {
                    _customBuyCommand = new RelayCommand(() => OnCustomBuyCommand(), null);
                }
                return _customBuyCommand;
            }
        }

        public void OnCustomBuyCommand()
        { 
            string offerLink = null;

            if (_offer.HasValue)
            {
                offerLink = _offer.Value.OfferLink.GetStringFromUshortArray();
            }
            else
            {
                offerLink = _licenseInfo.BuyButtonUrl;
            }

            // When the offer or license gives no link, a fixed store page for personal use opens
            // instead.
            if (!string.IsNullOrEmpty(offerLink))
            {
                offerLink.GoUrl();
            }
            else
            {
				DSUtils.GoUrl("https://www.store.example/cart/buy_check?abbr=dtLite&for_personal_use=true");
            }

            // After an offer purchase the wizard closes, possibly showing an offer feature first.
            // Without an offer it moves to serial entry so a bought key can be typed in.
            if (_offer.HasValue)
            {
                // If regular offer suggest new feature
                string offerFeature = _offer.Value.OfferFeature.GetStringFromUshortArray();
                if (!string.IsNullOrEmpty(offerFeature))
                {
                    // The feature name from the offer goes to BaseApp only when it is non-empty.
                    BaseApp.ShowFeatureIntoLicenseWindow(offerFeature);
                }
                OnShowWizardPageAction(LicenseWizardActions.Close);
            }
            else
            {
                OnShowWizardPageAction(LicenseWizardActions.EnterSerial);
            }
        }

    }
}
