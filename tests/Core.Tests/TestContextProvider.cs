using System;
using System.IO;
using Android.App;
using Android.Content;
using Synovia.Core.Storage;

namespace Synovia.Core.Tests
{
    /// <summary>
    /// Test helper: plays the activity that provides the Android context, over a fresh data folder.
    /// </summary>
    public class TestContextProvider : IContextProvider
    {
        public TestContextProvider()
        {
            Application.DataDirectory = Path.Combine(Path.GetTempPath(), "core-tests", Guid.NewGuid().ToString());
            Application.Context = Context;
        }

        public Context Context { get; } = new Activity();

        public Activity Activity => (Activity) Context;
    }

    /// <summary>
    /// Test helper: the internal storage of a fresh data folder.
    /// </summary>
    public class TestInternalStorage : InternalStorage
    {
        public TestInternalStorage() : base(new TestContextProvider())
        {
        }
    }
}
