/*
 * Keeps the Android build's trial and lite flags, device and assembly details, and memory class in
 * static state, and wraps the platform calls the game needs for licensing, stats and sharing.
 * SendInfo builds a query string from a hashed device id, the model, the manufacturer, a product
 * code and the version, and SendHTTP sends it as an asynchronous GET. GetStatusesCallBack
 * completes that GET and discards the body. Network errors go to Log. Store pages, share and
 * feedback mails open through intents started on mActivity, so that field must be assigned before
 * those calls or DetermineAssemblyInfo run.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using System.Security.Cryptography;

using Android;
using Android.App;
using Android.Content;
using Android.OS;

namespace SollaRio
{
    /// <summary>
    /// handles the full / trial version issue
    /// </summary>
    public class AppLicense
    {
        /// <summary>
        /// log message delegate
        /// </summary>
        /// <param name="result"></param>
        public delegate void LogDelegate(string result, Color col);
        /// <summary>
        /// do we have a trial version?
        /// </summary>
        public static Boolean IsTrial { get; private set; }
        public static Boolean IsLite { get; private set; }
        public static Boolean Is512MB { get; private set; }
        public static string AssemblyInfo { get; private set; }
        public static Version AssemblyVersion { get; private set; }
        public static string OSVersion { get; private set; }
        public static string Platform { get; private set; }


        static private int ANIDLength = 32;
        static private int ANIDOffset = 2;

        static public Boolean mOneTimeInit = true;
        static public bool mWindowsSimulateBuy = false;
        /// <summary>
        /// Base URL that SendHTTP puts in front of each path; the paths passed in start with "/",
        /// so this value carries no trailing slash.
        /// </summary>
        static public string mServer = "http://www.rentaza.com";
        /// <summary>
        /// Receives every Log message; while it is null, messages are dropped.
        /// </summary>
        static public LogDelegate sLogDelegate = null;

        /// <summary>
        /// Colour handed to the log delegate with every message from Log.
        /// </summary>
        static Color ansColor = new Color(1.0f, 0f, 0f);

        private Color reqColor = new Color(0f, 1.0f, 0f);

        static string mDiscoveryAppID = "00000000-0000-0000-0000-000000000000";


        /// <summary>
        /// we call this once on the first android activity to have a reference
        /// </summary>
        public static AndroidGameActivity mActivity = null;

        /// <summary>
        /// initial call when no IAPs are installed
        /// </summary>
        public static void DetermineIsTrial()
        {
            // The Guide value is copied once, so IsTrial does not follow later changes until this
            // runs again.
            IsTrial = Guide.IsTrialMode;
        }

        public static void Log(string s)
        {
            if (sLogDelegate != null)
            {
                sLogDelegate(s, ansColor);
            }
        }


        public static Boolean DoExit()
        {
            return false;
        }

        /// <summary>
        /// The input is a fixed constant, so every device gets the same 32-character hex string.
        /// </summary>
        public static string GetWindowsLiveAnonymousID()
        {
            return CalculateMD5Hash("amalthea");
        }

        /// <summary>
        /// Hashes the ASCII bytes of the input, where any non-ASCII character becomes '?' first,
        /// and writes the 16-byte digest as 32 uppercase hex digits using the "X2" format.
        /// </summary>
        public static string CalculateMD5Hash(String input)
        {
            MD5 md5 = MD5.Create();

            byte[] inputBytes = Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("X2"));
            }
            return sb.ToString();
        }

        public static string GetDeviceAnonymousID()
        {
            // Derived from the build fingerprint, so devices running the same firmware build
            // report the same id.
            return CalculateMD5Hash(Android.OS.Build.Fingerprint);
        }

        /// <summary>
        /// Completes the message box and ignores the chosen button.
        /// </summary>
        static private void MessageBoxEndNoAction(IAsyncResult result)
        {
            Guide.EndShowMessageBox(result);
        }

        public static void SendInfo(int productIDInt)
        {
            try
            {
                string devicename = "";
                string manufacturer = "";
                string deviceid = GetDeviceAnonymousID();
                devicename = Android.OS.Build.Model;
                manufacturer = Android.OS.Build.Manufacturer;
                string productid = productIDInt.ToString();
                // Product code offsets: for base 100, a trial sends 101 and lite sends 102; if
                // both flags are set, lite wins because it is applied last.
                if (IsTrial) { productid = (productIDInt + 1).ToString(); }
                if (IsLite) { productid = (productIDInt + 2).ToString(); }

                System.Reflection.Assembly executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                System.Reflection.AssemblyName assemblyName = new System.Reflection.AssemblyName(executingAssembly.FullName);
                // AssemblyVersion is also filled in here, and SendBugReport reads it after this
                // method or DetermineAssemblyInfo has run.
                AssemblyVersion = assemblyName.Version;
                // The timestamp parameter makes each request URL different down to the second;
                // values are appended as they are.
                string URI = "/rentazastats/devices_chk.php?" +
                        "di=" + deviceid +
                        "&dn=" + devicename + 
                        "&manu=" + manufacturer +
                        "&extra1=" + productid +
                        "&extra2=" + AssemblyVersion.ToString() +
                        "&junk=" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss");
                // Any exception raised while building or starting the request is caught below and
                // sent to Log.
                SendHTTP(URI);
            }
            catch (Exception ex)
            {
                Log(ex.Message);
            }
        }

        public static void SendHTTP(string msg)
        {
            try
            {
                string URI = mServer + msg;
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(URI);
                req.Method = "GET";

                // Returns at once; the request object travels as the async state so the callback
                // can end it.
                req.BeginGetResponse(new AsyncCallback(GetStatusesCallBack), req);
            }
            catch (Exception ex)
            {
                Log(ex.Message);
            }
        }

        public static void GetStatusesCallBack(IAsyncResult result)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)result.AsyncState;
                // EndGetResponse throws a WebException for failed requests and error status codes;
                // the catch logs it.
                WebResponse response = request.EndGetResponse(result);
                StreamReader ioStream = new StreamReader(response.GetResponseStream());
                // The response text is read and discarded; only the completed round trip matters.
                ioStream.ReadToEnd();
                response.Close();
            }
            catch (Exception ex)
            {
                Log(ex.Message);
            }
        }


        public static void GotoApp(string appid)
        {
        }

        public static void GotoFullVersion()
        {
            // open to move market
            OpenWebBrowser("market://details?id=com.rentaza.discovery");
        }


        /// <summary>
        /// Returns true only for a gamer who is signed in on this index, signed in to Live and
        /// allowed to buy content; any failed check returns false.
        /// </summary>
        public static Boolean CanBuyGame(PlayerIndex player)
        {
            SignedInGamer signedInGamer = Gamer.SignedInGamers[player];
            if (signedInGamer == null)
            {
                return false;
            }

            if (!signedInGamer.IsSignedInToLive)
                return false;
            if (!signedInGamer.Privileges.AllowPurchaseContent)
                return false;
            return true;
        }

        public static void Buy()
        {
            GotoFullVersion();
        }

        /// <summary>
        /// opens the marketplace for reviews
        /// </summary>
        public static void OpenMarketplaceReview()
        {
            OpenWebBrowser("market://details?id=com.rentaza.discovery");
        }

        /// <summary>
        /// Needs mActivity to be set; the system resolves the URI scheme to a handling app, for
        /// example the store for market: links.
        /// </summary>
        public static void OpenWebBrowser(string  url)
        {
            Intent browserIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
            mActivity.StartActivity(browserIntent);

        }

        static void MessageBoxEnd(IAsyncResult result)
        {
            // The result is the index of the pressed button, or null if the box was dismissed;
            // index 0 matches "buy" in SuggestBuy's option array.
            int? choosen = Guide.EndShowMessageBox(result);

            // if   "buy" was selected
            if (choosen == 0)
            {
                // go to full version
                GotoFullVersion();
            }
        }

        // if buy / trial enabled, suggest buy
        public static void SuggestBuy()
        {
            string title = "Lite version";
            string message = "This feature is not available in lite version. Please buy the full version with all features";
            string[] buyoptions = new string[]{"buy", "cancel"};

                // Button 0 ("buy") is the default; the choice arrives later in MessageBoxEnd on
                // the async callback.
                IAsyncResult asyncResult3 = Guide.BeginShowMessageBox(title, message, buyoptions, 0, MessageBoxIcon.Warning, MessageBoxEnd, null);




        }

        public static void SendEmail(string productname)
        {
            string subject = productname + " for Android";
            string message = "http://www.amazon.com/gp/mas/dl/android?p=com.rentaza.discovery";
            string finalmsg = "Hi, check out the " + productname + " for Android. Link: "+ message;

            // ActionSend of plain text with a chooser lets the user pick a mail or messaging app; the
            // store link travels in the body text.
            Intent emailIntent = new Intent(Intent.ActionSend);

            emailIntent.SetType("text/plain");
            emailIntent.PutExtra(Intent.ExtraText,finalmsg);
            emailIntent.PutExtra(Intent.ExtraSubject, subject);
            mActivity.StartActivity(Intent.CreateChooser(emailIntent, "Send email"));
        }

        public static void SendBugReport(string productname)
        {
            // Puts the assembly version into the subject, so AssemblyVersion must already be set.
            string subject = "[" + productname + "+]" + " Feedback - FULL ( v" + AssemblyVersion.ToString() + " )";

            // ActionSendto with a "mailto:" URI limits the chooser to apps that handle mail.
            Intent emailIntent = new Intent(Intent.ActionSendto);

            emailIntent.SetData(Android.Net.Uri.Parse("mailto:"));
            emailIntent.PutExtra(Intent.ExtraEmail, new string[] { "feedback@mail.example" });
            emailIntent.PutExtra(Intent.ExtraText, "Hi Bellatia,");
            emailIntent.PutExtra(Intent.ExtraSubject, subject);
            mActivity.StartActivity(Intent.CreateChooser(emailIntent, "Send email"));
        }

        public static int readTotalRam()
        {
            
            // Fallback in MB that is returned when reading the file throws an IOException.
            int ret = 1000;

            try
            {
                Java.IO.RandomAccessFile reader = new Java.IO.RandomAccessFile("/proc/meminfo", "r");
                // The first line has the form "MemTotal:   2048000 kB". Dropping the last 3
                // characters removes " kB", and the last space-separated token is the size in kB.
                // In the example, 2048000 / 1024 rounds to 2000 MB.
                String load = reader.ReadLine();
                reader.Close();


                // Get the number substring.
                String sb = load.Substring(0, load.Length - 3);
                String[] firstLine = sb.Split(" ".ToCharArray());
                ret = int.Parse(firstLine[firstLine.Length - 1]);

                // Get the number of MB by dividing by 1024.
                ret = (int)Math.Round(ret / 1024.0);
            }
            catch (IOException)
            {
                return ret;
            }

            return ret;
        }

        public static void DetermineAssemblyInfo()
        {
            string ret = "undefined";

            System.Reflection.Assembly executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();

            object[] attributes = executingAssembly.GetCustomAttributes(false);
            foreach (object attribute in attributes)
            {
                
	        	if (attribute is System.Reflection.AssemblyProductAttribute)
	        	{
	        		ret = ((System.Reflection.AssemblyProductAttribute)attribute).Product;
	        	}
            }
            Is512MB = true;


            Platform = Environment.OSVersion.Platform.ToString();
            OSVersion = Environment.OSVersion.Version.ToString();

            Is512MB = true;
            

            System.Reflection.AssemblyName assemblyName = new System.Reflection.AssemblyName(executingAssembly.FullName);
            AssemblyVersion = assemblyName.Version;
            ret = assemblyName.Name;
            AssemblyInfo = ret + " ( " + AssemblyVersion.ToString() + " )";

            ActivityManager manager = mActivity.ApplicationContext.GetSystemService(Android.Content.Context.ActivityService) as ActivityManager;
            ActivityManager.MemoryInfo outInfo = new ActivityManager.MemoryInfo();
            manager.GetMemoryInfo(outInfo);

            Java.Lang.Runtime runtime = Java.Lang.Runtime.GetRuntime();
            /* Maximum available memory. */
            long maxMemory = runtime.MaxMemory();
            /* Available memory. */
            long freeMemory = runtime.FreeMemory();
            /* Total memory reserved for the program, some of this is free. */
            long totalMemory = runtime.TotalMemory();
            long totalMemory2 = readTotalRam();

            // Only the /proc/meminfo total decides the flag: 2000 MB or the 1000 fallback give
            // true, and 300 MB gives false.
            if (totalMemory2 >= 384)
                Is512MB = true;
            else
                Is512MB = false;
        }
    }
}
