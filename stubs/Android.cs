// Stand-in for the Android host that the game ran on (Android.App, Android.Content,
// Android.Net, Android.OS, and MonoGame for Android's AndroidGameActivity), which can't run
// here. Started activities are written to the console, as the host would hand them to a browser
// or a chooser; Build describes this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Android.Content
{
    public class Context
    {
        public const string ActivityService = "activity";

        public Context ApplicationContext
        {
            get { return this; }
        }

        public object GetSystemService(string name)
        {
            if (name == ActivityService)
            {
                return new Android.App.ActivityManager();
            }
            return null;
        }

        /// <summary>
        /// Writes the intent to the console, where the host would open what it asks for.
        /// </summary>
        public void StartActivity(Intent intent)
        {
            Console.WriteLine("StartActivity: " + intent);
        }
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraEmail = "android.intent.extra.EMAIL";

        string mAction;
        Android.Net.Uri mData;
        string mType;
        Intent mTarget;
        string mTitle;
        List<string> mExtras = new List<string>();

        public Intent(string action)
        {
            mAction = action;
        }

        public Intent(string action, Android.Net.Uri data)
        {
            mAction = action;
            mData = data;
        }

        public Intent SetType(string type)
        {
            mType = type;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            mData = data;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            mExtras.Add(name + "=" + value);
            return this;
        }

        public Intent PutExtra(string name, string[] value)
        {
            mExtras.Add(name + "=[" + string.Join(", ", value) + "]");
            return this;
        }

        /// <summary>
        /// An intent that lets the user pick the app for target.
        /// </summary>
        public static Intent CreateChooser(Intent target, string title)
        {
            Intent chooser = new Intent(ActionChooser);
            chooser.mTarget = target;
            chooser.mTitle = title;
            return chooser;
        }

        public override string ToString()
        {
            string text = "{ action: " + mAction;
            if (mData != null)
            {
                text += ", data: " + mData;
            }
            if (mType != null)
            {
                text += ", type: " + mType;
            }
            if (mExtras.Count > 0)
            {
                text += ", extras: [" + string.Join("; ", mExtras) + "]";
            }
            if (mTarget != null)
            {
                text += ", title: " + mTitle + ", target: " + mTarget;
            }
            return text + " }";
        }
    }
}

namespace Android.App
{
    public class Activity : Android.Content.Context
    {
    }

    public class ActivityManager
    {
        public class MemoryInfo
        {
        }

        /// <summary>
        /// MemoryInfo carries no figures here; the game reads the RAM size from /proc/meminfo.
        /// </summary>
        public void GetMemoryInfo(MemoryInfo outInfo)
        {
        }
    }
}

namespace Android.Net
{
    public class Uri
    {
        string mText;

        Uri(string text)
        {
            mText = text;
        }

        public static Uri Parse(string text)
        {
            return new Uri(text);
        }

        public override string ToString()
        {
            return mText;
        }
    }
}

namespace Android.OS
{
    /// <summary>
    /// Describes this machine in place of the device's build.
    /// </summary>
    public static class Build
    {
        public static string Fingerprint
        {
            get { return RuntimeInformation.OSDescription + "/" + RuntimeInformation.OSArchitecture; }
        }

        public static string Model
        {
            get { return Environment.MachineName; }
        }

        public static string Manufacturer
        {
            get
            {
                string vendor = "/sys/class/dmi/id/sys_vendor";
                return File.Exists(vendor) ? File.ReadAllText(vendor).Trim() : "unknown";
            }
        }
    }
}

namespace Java.IO
{
    /// <summary>
    /// Reads a real file line by line; only reading is supported.
    /// </summary>
    public class RandomAccessFile
    {
        StreamReader mReader;

        public RandomAccessFile(string path, string mode)
        {
            mReader = new StreamReader(path);
        }

        public string ReadLine()
        {
            return mReader.ReadLine();
        }

        public void Close()
        {
            mReader.Close();
        }
    }
}

namespace Java.Lang
{
    /// <summary>
    /// Reports the .NET garbage collector's figures in bytes.
    /// </summary>
    public class Runtime
    {
        public static Runtime GetRuntime()
        {
            return new Runtime();
        }

        public long MaxMemory()
        {
            return GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
        }

        public long TotalMemory()
        {
            return GC.GetGCMemoryInfo().HeapSizeBytes;
        }

        public long FreeMemory()
        {
            return System.Math.Max(0, TotalMemory() - GC.GetTotalMemory(false));
        }
    }
}

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// The activity that hosts the game on Android.
    /// </summary>
    public class AndroidGameActivity : Android.App.Activity
    {
    }
}
