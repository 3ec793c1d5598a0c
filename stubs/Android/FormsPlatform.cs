// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init installs the platform services that
// Xamarin.Forms needs without a renderer, with a main thread of its own; the activity loads the app.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        private static readonly BlockingCollection<Action> MainQueue = new BlockingCollection<Action>();
        private static readonly Thread MainThread = StartMainThread();

        public static Context Context { get; private set; }

        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Android.App.Application.Context = activity;
            if (IsInitialized)
            {
                return;
            }
            Device.PlatformServices = new PlatformServices();
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            IsInitialized = true;
        }

        internal static bool OnMainThread => Thread.CurrentThread == MainThread;

        /// <summary>
        /// The UI thread, which runs what is posted to it, in order.
        /// </summary>
        private static Thread StartMainThread()
        {
            var thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
                foreach (var action in MainQueue.GetConsumingEnumerable())
                {
                    try
                    {
                        action();
                    }
                    catch (Exception exception)
                    {
                        Android.Util.Log.Error("MainThread", exception.ToString());
                    }
                }
            }) { IsBackground = true, Name = "Main" };
            thread.Start();
            return thread;
        }

        internal static void Post(Action action)
        {
            MainQueue.Add(action);
        }

        /// <summary>
        /// Hook: runs the function on the main thread and waits for its result.
        /// </summary>
        public static T RunOnMainThread<T>(Func<T> function)
        {
            if (OnMainThread)
            {
                return function();
            }
            var result = new TaskCompletionSource<T>();
            Post(() =>
            {
                try
                {
                    result.SetResult(function());
                }
                catch (Exception exception)
                {
                    result.SetException(exception);
                }
            });
            return result.Task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Hook: waits until the main thread has run everything queued before this call.
        /// </summary>
        public static void WaitForMainThread()
        {
            RunOnMainThread(() => true);
        }

        /// <summary>
        /// The UI thread's context, as Android's looper gives it: awaits on the UI thread continue
        /// there.
        /// </summary>
        private class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback callback, object state)
            {
                MainQueue.Add(() => callback(state));
            }

            public override void Send(SendOrPostCallback callback, object state)
            {
                RunOnMainThread(() =>
                {
                    callback(state);
                    return true;
                });
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }

        private class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                return new ResourceDictionary();
            }
        }

        private class MainThreadTicker : Ticker
        {
            private Timer timer;

            protected override void EnableTimer()
            {
                timer = new Timer(state => Post(() => SendSignals()), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                timer?.Dispose();
                timer = null;
            }
        }

        private class PlatformServices : IPlatformServices
        {
            private static readonly HttpClient Client = new HttpClient();

            public bool IsInvokeRequired => !OnMainThread;

            /// <summary>
            /// Always dark here; Android reports the theme the device uses.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Dark;

            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action)
            {
                Post(action);
            }

            public Ticker CreateTicker()
            {
                return new MainThreadTicker();
            }

            public Assembly[] GetAssemblies()
            {
                return AppDomain.CurrentDomain.GetAssemblies();
            }

            public string GetHash(string input)
            {
                return GetMD5Hash(input);
            }

            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                {
                    return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", string.Empty);
                }
            }

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small:
                    case NamedSize.Caption: return 12;
                    case NamedSize.Medium: return 16;
                    case NamedSize.Subtitle: return 18;
                    case NamedSize.Large: return 20;
                    case NamedSize.Title: return 22;
                    case NamedSize.Header: return 24;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name)
            {
                return Color.Default;
            }

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                return Client.GetStreamAsync(uri);
            }

            public IIsolatedStorageFile GetUserStoreForApplication()
            {
                // Always throws, whereas on Android Xamarin.Forms returns the app's isolated
                // storage.
                throw new NotSupportedException("No isolated storage on the stand-in");
            }

            public void OpenUriAction(Uri uri)
            {
                Context?.StartActivity(new Intent("android.intent.action.VIEW") { Data = uri.ToString() });
            }

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(state => Post(() =>
                {
                    if (!callback())
                    {
                        timer.Dispose();
                    }
                }), null, interval, interval);
            }

            public void QuitApplication()
            {
            }

            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                // Gives a fixed size of at most 100 by 40, limited by the constraints, where
                // Android measures the native view.
                return new SizeRequest(new Size(Math.Min(widthConstraint, 100), Math.Min(heightConstraint, 40)));
            }
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The activity that hosts a Xamarin.Forms application.
    /// </summary>
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        /// <summary>
        /// Hook: the application this activity loaded.
        /// </summary>
        public Application LoadedApplication { get; private set; }

        protected void LoadApplication(Application application)
        {
            LoadedApplication = application;
            application.SendStart();
        }
    }
}
