using Android.App;
using Android.Content;
using Synovia.Core;

namespace Synovia.MaintenanceTool.Tests
{
    /// <summary>
    /// Test helper: the activity that provides the Android context.
    /// </summary>
    public class ContextProvider : IContextProvider
    {
        public ContextProvider(Activity activity)
        {
            Activity = activity;
            Application.Context = activity;
        }

        public Context Context => Activity;

        public Activity Activity { get; }
    }
}
