/*
 * Sends analytics events to the Google Analytics 4 Measurement Protocol endpoint. The constructor
 * checks connectivity once, loads or creates a per-user client ID in the current-user registry,
 * writes app and OS version into the shared GlobalValues.user dictionary, and adds base event
 * parameters to GlobalValues.parameters. An event goes through trackEventAsync, which builds the
 * JSON body with ConvertToJSONData on the caller's thread and then posts it on a new thread
 * through trackEvent and postData. The IsNetworkAvailable flag set at construction gates every
 * post, and a failed post appends its JSON body to a log file next to the assembly.
 */
using Microsoft.AppCenter.Crashes;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;

namespace recoverx
{
    public class GoogleTrackerGA4
    {
        /// <summary>
        /// Sent as client_id in every body; it stays null or empty when no ID was stored and the
        /// constructor found no network.
        /// </summary>
        public string GoogleClientID
        {
            get;
            set;
        }

        /// <summary>
        /// Set once by the constructor and read by postData at send time, so a connection gained
        /// later is not noticed unless a caller sets this again.
        /// </summary>
        public bool IsNetworkAvailable { get; set; }

        /// <summary>
        /// MeasurementID and APISecret are passed as query-string parameters by trackEvent, not in
        /// the JSON body.
        /// </summary>
        private static readonly string MeasurementID = "G-XXXXXXXXXX";
        private static readonly string APISecret = "YOUR_API_SECRET";
        private static readonly string googleURL = "https://www.google-analytics.com/mp/collect";
        /// <summary>
        /// Key under HKEY_CURRENT_USER where the ClientID value persists across runs.
        /// </summary>
        private const string registryKeyPath = @"Software\ExampleVendor\recoverx";

        public GoogleTrackerGA4()
        {
            IsNetworkAvailable = ConnectionExists();
            string clientID = getRegistryValue("ClientID") as string;
            OSInformation osinformation = getOSVerInfo();
            GlobalValues.user["app_version"] = GlobalValues.APPVersion;
            GlobalValues.user["os_version"] = osinformation.OSVersion;
            GlobalValues.user["os_info"] = osinformation.DetailOSVersion;

            // A new ID is created and saved only when none is stored and the network check passed,
            // so an offline first run saves nothing and tries again on the next run.
            if (string.IsNullOrEmpty(clientID) && IsNetworkAvailable)
            {
                clientID = Guid.NewGuid().ToString();
                setRegistryValue("ClientID", clientID);
            }
            this.GoogleClientID = clientID;
            // The session_id reuses the persisted client ID, so every run for this user reports
            // the same session value, while engagement time is fixed at "10".
            GlobalValues.parameters.Add("engagement_time_msec", "10");
            GlobalValues.parameters.Add("session_id", GoogleClientID);
        }

        public void setRegistryValue(string key, object value)
        {
            // CreateSubKey opens the key or creates it if absent, so reads and writes both work on
            // a first run.
            RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(registryKeyPath);
            registryKey.SetValue(key, value);
            registryKey.Close();
        }

        public object getRegistryValue(string key)
        {
            RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(registryKeyPath);
            if (registryKey == null)
            {
                return null;
            }
            object val = registryKey.GetValue(key);
            registryKey.Close();
            return val;
        }

        public OSInformation getOSVerInfo()
        {
            OSInformation oSInformation = new OSInformation();
            // The first name contained in the WMI Caption wins, e.g. "Microsoft Windows 10 Pro"
            // gives "Windows 10", while a caption matching none of these falls back to "Windows".
            string[] oss = new string[] { "Windows 7", "Windows 8", "Windows 10", "Windows 11" };
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_OperatingSystem"))
            using (ManagementObjectCollection collection = searcher.Get())
            {
                ManagementObject item = collection.OfType<ManagementObject>().FirstOrDefault();
                oSInformation.OSVersion = oss.FirstOrDefault((string os) => item["Caption"].ToString().Contains(os));
                if (string.IsNullOrEmpty(oSInformation.OSVersion))
                {
                    oSInformation.OSVersion = "Windows";
                }
                // Yields "" when the key exists but ReleaseId is missing, giving text like "64-bit
                // version " with nothing after it, and null when the key itself is missing.
                object val = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ReleaseId", "");
                if (item["OSArchitecture"] != null && val != null)
                {
                    // For example, OSArchitecture "64-bit" with ReleaseId "2009" gives "64-bit
                    // version 2009".
                    oSInformation.DetailOSVersion = item["OSArchitecture"].ToString() + " version " + val.ToString();
                }
                return oSInformation;
            }
        }

        /// <summary>
        /// Custom keys are merged into the shared parameters dictionary only long enough to serialize,
        /// then removed, so later events keep only the base parameters. A custom key that already
        /// existed in parameters is overwritten and then removed, so it is lost for later calls.
        /// </summary>
        public void trackEventAsync(string eventName, ref Dictionary<string, string> parameters, Dictionary<string, string> user, Dictionary<string, string> customizeParameters)
        {
            foreach (KeyValuePair<string, string> param in customizeParameters)
            {
                parameters[param.Key] = param.Value;
            }

            // Serialized before the custom keys are removed and before the thread starts, so the
            // thread gets a finished string and does not read the shared dictionary.
            string json = ConvertToJSONData(eventName, user, parameters);
            if (customizeParameters.Count != 0)
            {
                foreach (KeyValuePair<string, string> param in customizeParameters)
                {
                    parameters.Remove(param.Key);
                }
            }
            // A new thread is foreground by default, so the process stays alive until this post
            // returns or fails.
            Thread thread = new Thread(delegate ()
            {
                trackEvent(json);
            });
            thread.Start();
        }

        public void trackEvent(string jsonBody)
        {
            // Credentials go into the query string, and the event itself travels as the JSON
            // request body.
            Dictionary<string, string> param = new Dictionary<string, string>
            {
                { "measurement_id", MeasurementID },
                { "api_secret", APISecret }
            };
            postData(param, jsonBody);
        }

        public string ConvertToJSONData(string name, Dictionary<string, string> user, Dictionary<string, string> param)
        {
            // Produces {"client_id":..., "user_properties":{key:{"value":v}},
            // "events":[{"name":..., "params":{...}}]}, e.g. user {"os_version":"Windows 10"}
            // becomes "os_version":{"value":"Windows 10"}.
            dynamic body = new JObject();
            body.Add("client_id", GoogleClientID);
            dynamic userProperties = new JObject();
            foreach (KeyValuePair<string, string> item in user)
            {
                dynamic property = new JObject();
                property.Add("value", item.Value);
                userProperties.Add(item.Key, property);
            }
            dynamic events = new JArray();
            dynamic eventObject = new JObject();
            eventObject.Add("name", name);
            dynamic eventParams = new JObject();
            foreach (KeyValuePair<string, string> item in param)
            {
                eventParams.Add(item.Key, item.Value);
            }
            eventObject.Add("params", eventParams);
            events.Add(eventObject);
            body.Add("user_properties", userProperties);
            body.Add("events", events);
            // The same text is also written to the console before it is returned.
            Console.WriteLine(body.ToString());
            return body.ToString();
        }

        private void postData(Dictionary<string, string> param, string jsonData)
        {
            // When the constructor found no network, the event is dropped here without being
            // logged.
            if (IsNetworkAvailable)
            {
                StringBuilder stringBuilder = new StringBuilder();
                // Builds a query such as "measurement_id=...&api_secret=..." from the parameter
                // dictionary.
                foreach (string key in param.Keys)
                {
                    if (stringBuilder.Length > 0)
                    {
                        stringBuilder.Append("&");
                    }
                    if (param[key] != null)
                    {
                        stringBuilder.Append(key).Append("=").Append(Uri.EscapeUriString(param[key].ToString()));
                    }
                }
                string url = googleURL + "?" + stringBuilder;
                try
                {
                    using (WebClient webClient = new WebClient())
                    {
                        webClient.Headers.Add(HttpRequestHeader.ContentType, "application/json;charset=utf-8");
                        webClient.UploadData(url, "POST", Encoding.UTF8.GetBytes(jsonData));
                    }
                }
                catch
                {
                    // Any upload failure, including a WebException for an HTTP error status, only
                    // appends the body to the log, and nothing retries it later.
                    WriteTrackErrLog(jsonData);
                }
            }
        }

        public static bool ConnectionExists()
        {
            // Returns false at once when the OS reports no usable interface, skipping the slower
            // TCP probe.
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                return false;
            }
            try
            {
                using (TcpClient tcpClient = new TcpClient())
                {
                    // Connect blocks until it succeeds or throws, so constructing the tracker can
                    // wait on this probe.
                    tcpClient.Connect("www.connectivity-check.example", 80);
                    return true;
                }
            }
            catch (Exception exception)
            {
                // A failed probe is reported to App Center Crashes and treated as offline.
                Crashes.TrackError(exception);
                return false;
            }
        }

        private static void WriteTrackErrLog(string str)
        {
            // The log lives beside the running assembly, and each failed body is appended on its
            // own line, so the file grows across runs.
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\TrackErrLog.txt";
            try
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.AppendLine(str);
                using (StreamWriter streamWriter = new StreamWriter(path, append: true))
                {
                    streamWriter.Write(stringBuilder.ToString());
                }
            }
            catch (Exception ex)
            {
                // If the log cannot be written, the user is shown a message box with the exception
                // text.
                System.Windows.Forms.MessageBox.Show("WriteTrackErrlog Failed" + ex.Message);
            }
        }

        /// <summary>
        /// The OSVersion setter turns null or empty into "Windows", so OSVersion is never empty,
        /// while DetailOSVersion stays null when the architecture or release ID is unavailable.
        /// </summary>
        public class OSInformation
        {
            private string _osVersion = string.Empty;

            public string OSVersion
            {
                get
                {
                    return _osVersion;
                }
                set
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        _osVersion = "Windows";
                    }
                    else
                    {
                        _osVersion = value;
                    }
                }
            }

            public string DetailOSVersion
            {
                get;
                set;
            }
        }
    }
}
