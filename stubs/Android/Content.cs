// Stand-in for Android.Content and Android.OS of Mono.Android: only the members the project calls.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Hardware.Usb;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string UsbService = "usb";
        public const string DownloadService = "download";
        public const string WifiService = "wifi";
        public const string WifiP2pService = "wifip2p";
        public const string LocationService = "location";

        private static readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> Receivers =
            new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();

        private static int process;
        private readonly int createdIn = process;

        /// <summary>
        /// A context of an ended process gets no system services: its code no longer runs on Android.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name)
        {
            switch (createdIn == process ? name : null)
            {
                case UsbService:
                    return UsbManager.Instance;
                case DownloadService:
                    return DownloadManager.Instance;
                case WifiService:
                    return Android.Net.Wifi.WifiManager.Instance;
                case WifiP2pService:
                    return Android.Net.Wifi.P2p.WifiP2pManager.Instance;
                case LocationService:
                    return Android.Locations.LocationManager.Instance;
                default:
                    return null;
            }
        }

        public Java.IO.File FilesDir => Folder("files");

        /// <summary>
        /// Always this fixed name here; on Android the package name comes from the app's manifest.
        /// </summary>
        public string PackageName => "maintenancetool";

        public Android.Content.PM.PackageManager PackageManager { get; } = new Android.Content.PM.PackageManager();

        public Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();

        public Android.Content.Res.AssetManager Assets { get; } = new Android.Content.Res.AssetManager();

        public Java.IO.File GetExternalFilesDir(string type)
        {
            return Folder(Path.Combine("external", type ?? string.Empty));
        }

        public void StartActivity(Intent intent)
        {
            lock (Application.StartedActivities)
            {
                // The intent is only recorded in the list and nothing is launched, whereas Android
                // starts the activity the intent resolves to.
                Application.StartedActivities.Add(intent);
            }
        }

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (Receivers)
            {
                Receivers.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter));
            }
            // Always null here; Android returns the current sticky broadcast that matches the
            // filter, if there is one.
            return null;
        }

        /// <summary>
        /// Hands the intent to every receiver registered for its action.
        /// </summary>
        public void SendBroadcast(Intent intent)
        {
            List<BroadcastReceiver> receivers;
            lock (Receivers)
            {
                receivers = Receivers.Where(r => r.Value.Actions.Contains(intent.Action)).Select(r => r.Key).ToList();
            }
            // Receivers run at once on the caller's thread, while Android delivers a broadcast
            // asynchronously on the app's main thread.
            foreach (var receiver in receivers)
            {
                receiver.OnReceive(this, intent);
            }
        }

        /// <summary>
        /// The app's process ends: its broadcast receivers go and its contexts are ended.
        /// </summary>
        internal static void EndProcess()
        {
            lock (Receivers)
            {
                Receivers.Clear();
                process++;
            }
        }

        private static Java.IO.File Folder(string name)
        {
            string path = Path.Combine(Application.DataDirectory, name);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class IntentFilter : Java.Lang.Object
    {
        internal List<string> Actions { get; } = new List<string>();

        public IntentFilter()
        {
        }

        public IntentFilter(string action)
        {
            AddAction(action);
        }

        public void AddAction(string action)
        {
            Actions.Add(action);
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string ExtraEmail = "android.intent.extra.EMAIL";

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; set; }

        public string Type { get; private set; }

        public string Data { get; set; }

        public Android.OS.Bundle Extras { get; } = new Android.OS.Bundle();

        public Intent PutExtra(string name, string[] value)
        {
            Extras.Put(name, value);
            return this;
        }

        public Intent PutExtra(string name, long value)
        {
            Extras.Put(name, value);
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            Extras.Put(name, value);
            return this;
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            return Extras.GetInt(name, defaultValue);
        }

        public Java.Lang.Object GetParcelableExtra(string name)
        {
            return Extras.Get(name);
        }

        public Intent PutExtra(string name, Java.Lang.Object value)
        {
            Extras.Put(name, value);
            return this;
        }

        public Intent SetType(string type)
        {
            // Data is left as it was; Android's setType clears any data set before.
            Type = type;
            return this;
        }
    }
}

namespace Android.OS
{
    public class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();
    }

    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal void Put(string key, object value)
        {
            values[key] = value;
        }

        public Java.Lang.Object Get(string key)
        {
            // A value that is not a Java object, such as an int put by PutExtra, gives null here,
            // whereas Android boxes it.
            return values.TryGetValue(key, out object value) ? value as Java.Lang.Object : null;
        }

        public string[] GetStringArray(string key)
        {
            return values.TryGetValue(key, out object value) ? value as string[] : null;
        }

        public int GetInt(string key, int defaultValue)
        {
            return values.TryGetValue(key, out object value) && value is int number ? number : defaultValue;
        }

        public long GetLong(string key)
        {
            return values.TryGetValue(key, out object value) && value is long number ? number : 0;
        }
    }

    public static class Environment
    {
        public const string MediaMounted = "mounted";
        public const string MediaMountedReadOnly = "mounted_ro";

        /// <summary>
        /// The emulated external storage is always mounted.
        /// </summary>
        public static string ExternalStorageState => MediaMounted;
    }

    public class ParcelFileDescriptor : Java.Lang.Object
    {
        internal ParcelFileDescriptor(Java.IO.FileDescriptor fileDescriptor)
        {
            FileDescriptor = fileDescriptor;
        }

        public Java.IO.FileDescriptor FileDescriptor { get; }

        public void Close()
        {
            FileDescriptor.Closed = true;
        }
    }
}
