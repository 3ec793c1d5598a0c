// Stand-in for Android.Net, Android.Database, Android.Util and Android.Widget of Mono.Android: only the members the project calls.
using System;
using System.IO;
using Android.App;
using Android.Content;

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly System.Uri uri;

        private Uri(System.Uri uri)
        {
            this.uri = uri;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(new System.Uri(uriString));
        }

        public static Uri FromFile(Java.IO.File file)
        {
            return new Uri(new System.Uri(System.IO.Path.GetFullPath(file.AbsolutePath)));
        }

        public string Path => uri.IsFile ? uri.LocalPath : uri.AbsolutePath;

        /// <summary>
        /// The user:password part, or null when there is none.
        /// </summary>
        public string UserInfo => string.IsNullOrEmpty(uri.UserInfo) ? null : System.Uri.UnescapeDataString(uri.UserInfo);

        public override string ToString()
        {
            return uri.ToString();
        }
    }
}

namespace Android.Database
{
    public interface ICursor
    {
        bool MoveToFirst();
        int GetColumnIndex(string columnName);
        int GetInt(int columnIndex);
        void Close();
    }
}

namespace Android.Util
{
    public enum Base64Flags
    {
        NoWrap = 2
    }

    public static class Base64
    {
        public static string EncodeToString(byte[] input, Base64Flags flags)
        {
            // The flags are ignored, and the result never has line breaks, which matches NoWrap;
            // Android's default flags would wrap the output into lines.
            return Convert.ToBase64String(input);
        }
    }

    /// <summary>
    /// LogCat: lines go to Output, which the host may set.
    /// </summary>
    public static class Log
    {
        public static TextWriter Output { get; set; } = TextWriter.Null;

        public static int Verbose(string tag, string message) => Write("V", tag, message);
        public static int Debug(string tag, string message) => Write("D", tag, message);
        public static int Info(string tag, string message) => Write("I", tag, message);
        public static int Warn(string tag, string message) => Write("W", tag, message);
        public static int Error(string tag, string message) => Write("E", tag, message);

        private static int Write(string level, string tag, string message)
        {
            lock (Output)
            {
                Output.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {level}/{tag}: {message}");
                Output.Flush();
            }
            return message?.Length ?? 0;
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short,
        Long
    }

    public class Toast : Java.Lang.Object
    {
        private readonly string text;

        private Toast(string text)
        {
            this.text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(text);
        }

        public void Show()
        {
            // Only records the text in Application.Toasts; nothing is displayed and the duration
            // is ignored.
            lock (Application.Toasts)
            {
                Application.Toasts.Add(text);
            }
        }
    }
}
