// Stand-in for Android.App of Mono.Android: only the members the project calls, with the hooks a host needs.
using System.Collections.Generic;
using Android.Content;

namespace Android.App
{
    public class Application
    {
        /// <summary>
        /// The application's context; set by whoever plays Android (the phone host or a test).
        /// </summary>
        public static Context Context { get; set; }

        /// <summary>
        /// Hook: the folder under which the app's storage lies.
        /// </summary>
        public static string DataDirectory { get; set; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "android-data");

        /// <summary>
        /// Hook: the intents the app started as activities (e-mail and the like), oldest first.
        /// </summary>
        public static List<Intent> StartedActivities { get; } = new List<Intent>();

        /// <summary>
        /// Hook: the toasts the app showed, oldest first.
        /// </summary>
        public static List<string> Toasts { get; } = new List<string>();

        /// <summary>
        /// Hook: Android ends the app's process; the system's services go on.
        /// </summary>
        public static void EndProcess()
        {
            Context.EndProcess();
        }
    }

    public class Activity : Context
    {
        /// <summary>
        /// Hook: Android creates the activity.
        /// </summary>
        public void PerformCreate(Android.OS.Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
        }

        /// <summary>
        /// Hook: Android delivers an intent to the running activity.
        /// </summary>
        public void PerformNewIntent(Intent intent)
        {
            OnNewIntent(intent);
        }

        public bool IsFinishing { get; protected set; }

        /// <summary>
        /// Runs the action on the UI thread (Xamarin.Forms' main thread): at once when already on it.
        /// </summary>
        public void RunOnUiThread(System.Action action)
        {
            if (Xamarin.Forms.Forms.OnMainThread)
            {
                action();
            }
            else
            {
                Xamarin.Forms.Forms.Post(action);
            }
        }

        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }
    }
}
