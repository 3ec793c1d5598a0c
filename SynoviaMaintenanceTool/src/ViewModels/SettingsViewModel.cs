/*
 * Lets the settings page choose the data store address from three fixed addresses, stores the
 * choice in the shared DataStoreViewModel, and reports whether the nightly builds address is the
 * one in use.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Synovia.MaintenanceTool.ViewModels
{
    public class SettingsViewModel : BaseViewModel
    {
        private const string DataStoreUrl = "https://datastore.vendor.example/";
        private const string WidecTestUrl = "http://widectest.vendor.example/";
        private const string NightlyBuildsUrl = "https://builds-dev.vendor.example/maintenanceTool/swimages/";

        private readonly DataStoreViewModel dataStoreViewModel;

        public SettingsViewModel(DataStoreViewModel dataStoreViewModel)
        {
            this.dataStoreViewModel = dataStoreViewModel;
        }

        public string DataStoreAddress
        {
            // The value is read from the shared view model, so a change made elsewhere shows here
            // too.
            get => dataStoreViewModel.DataStoreBaseUrl;
            // Raised on every set, even when the new address gives the same NightlyBuildsUsed.
            set
            {
                dataStoreViewModel.DataStoreBaseUrl = value;
                NightlyBuildsUsedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A new list is built on every read, always holding the three addresses in the same order.
        /// </summary>
        public IList<string> DataStoreOptions => new List<string> { DataStoreUrl, WidecTestUrl, NightlyBuildsUrl };

        public event EventHandler<EventArgs> NightlyBuildsUsedChanged;
        /// <summary>
        /// An exact string comparison, so an address that differs only by a trailing slash or by
        /// letter case counts as not nightly.
        /// </summary>
        public bool NightlyBuildsUsed => DataStoreAddress == NightlyBuildsUrl;
    }
}
