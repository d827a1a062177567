/*
 * Builds Google Analytics Measurement Protocol event hits and sends each one as a GET request on
 * its own background thread. The constructor fixes the tracking id, a per-install client id, the
 * application name, the culture name and the opt-in flag. SendMessageEvent assembles the event
 * parameters, and SendMessage adds the base URL, checks the opt-in and starts the request.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using JalraLia.NET.Common.Utils;

namespace DotNetCommon.Utils
{
    public class SenderGoogleAnalytics
    {
        private string m_tid;
        private string m_cid;
        private string m_productId;
        private string m_locale;
        private bool m_bSendStat;

        public SenderGoogleAnalytics()
        {
            m_tid = "UA-XXXXXXXX-X";
            m_cid = GetUniqueIdOfClient();
            m_productId = "DTLite";
            m_locale = Thread.CurrentThread.CurrentCulture.Name;
            // Reads the registry value AllowAnonymousReport, with 1 (true) as the default; a
            // stored 0 stops every send that is not forced.
            m_bSendStat = Convert.ToBoolean(RegistryHelper.GetValue("", "AllowAnonymousReport", 1));
        }

        /// <summary>
        /// If InstallKey is empty, a new GUID is stored there, so later runs reuse the same client
        /// id.
        /// </summary>
        public static string GetUniqueIdOfClient()
        {
            string keyValue = RegistryHelper.GetString("", "InstallKey", "");
            if (keyValue == "")
            {
                keyValue = Guid.NewGuid().ToString();
                RegistryHelper.SetString("", "InstallKey", keyValue);
            }

            return keyValue;
        }

        public void SendMessageEventAsEmulationType(string imagePath, string emu_type)
        {
            // HDD images are reported as "etHDD" whatever emu_type says.
            if (EngineHelper.IsHDD(imagePath))
            {
                SendMessageEvent("Application", "MountType", "etHDD");
            }
            else
            {
                SendMessageEvent("Application", "MountType", emu_type);
            }
        }

        public void SendMessageEventAsImageType(string imagePath)
        {
            if (imagePath != null)
            {
                // GetExtension keeps the dot, so "D:\img\Disk.ISO" is sent as ".iso"; a path with
                // no extension gives an empty label, which SendMessageEvent leaves out.
                string extension = Path.GetExtension(imagePath);
                SendMessageEvent("Application", "ImageType", extension.ToLowerInvariant());
            }
        }

        public void SendMessageEvent(string str_category = "", string str_action = "", string str_label = "", uint event_value = 0, bool forceSend = false)
        {
            // Every hit carries app version 10.8 and hit type event.
            string strParams = string.Format("&av={0}.{1}", 10, 8);

            strParams += "&t=event";

            if (!String.IsNullOrEmpty(str_category))
            {
                strParams += "&ec=" + str_category;
            }

            if (!String.IsNullOrEmpty(str_action))
            {
                strParams += "&ea=" + str_action;
            }

            if (!String.IsNullOrEmpty(str_label))
            {
                strParams += "&el=" + str_label;
            }

            // A value of 0 counts as no value, so ev is left out.
            if (event_value > 0)
            {
                string str_event_value = Convert.ToString(event_value);
                strParams += "&ev=" + str_event_value;
            }

            SendMessage(strParams, forceSend);
        }

        private void SendMessage(string str_params, bool forceSend)
        {
            if (!m_bSendStat && !forceSend)
            {
                return;
            }

            string str_url_base = string.Format("http://www.google-analytics.com/collect?v=1&tid={0}&cid={1}&an={2}&ul={3}", m_tid, m_cid, m_productId, m_locale);
            str_url_base += str_params;

            // A separate thread per hit keeps the caller from waiting on the network; the response
            // is only closed, and a WebException is swallowed, so a failed send is silent.
            Thread workerThread = new Thread(() =>
            {
                try
                {
                    HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(str_url_base);
                    webRequest.Credentials = CredentialCache.DefaultCredentials;
                    HttpWebResponse objResponse = (HttpWebResponse)webRequest.GetResponse();
                    var statusCode = objResponse.StatusCode;
                    objResponse.Close();
                }
                catch (WebException) { }
            });
            workerThread.Start();
        }
    }
}
