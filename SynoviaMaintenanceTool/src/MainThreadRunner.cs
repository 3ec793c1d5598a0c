using System;
using Xamarin.Forms;

namespace Synovia.MaintenanceTool
{
    public static class MainThreadRunner
    {
        /// <summary>
        /// Runs the action on the UI thread, after the current work there.
        /// </summary>
        public static void BeginInvokeOnMainThread(Action action)
        {
            Device.BeginInvokeOnMainThread(action);
        }
    }
}
