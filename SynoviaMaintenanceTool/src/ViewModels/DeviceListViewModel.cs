/*
 * Builds the list of devices on connected equipment, reached over Wi-Fi Direct or USB, and marks
 * each device with the versions a firmware update package offers. Update hands UpdateTask to a
 * background task and returns a task that completes when that work ends. UpdateTask clears the
 * shown list on the main thread, fetches device infos, builds and sorts view models, then replaces
 * the list on the main thread. A Connected event triggers a refresh without update versions,
 * unless a firmware update is running. The shown code touches Devices only on the main thread,
 * under devicesLock.
 */
using Common.Logging;
using Synovia.Core;
using Synovia.Core.Connectivity;
using Synovia.Core.DeviceInfo;
using Synovia.Core.FirmwareUpdate;
using Synovia.Core.FirmwareUpdate.Cecilia;
using Synovia.Core.Localization;
using Synovia.Core.Tasks;
using Synovia.MaintenanceTool.Controls;
using Synovia.Core.USB;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Synovia.MaintenanceTool.ViewModels
{
    public class DeviceListViewModel : BaseViewModel, IDeviceListViewModel
    {
        private static readonly ILog Log = LogManager.GetLogger<DeviceListViewModel>();

        public ExtendedObservableCollection<IDeviceViewModel> Devices { get; }

        private readonly IDeviceInfoProvider deviceInfoProvider;
        private readonly IX8FirmwareUpdater x8FirmwareUpdater;
        private readonly ICeciliaFirmwareUpdater ceciliaFirmwareUpdater;
        private readonly ITranslationProvider translationProvider;
        private readonly IConnectivity connectivity;
        private readonly IIctInfo ictInfo;
        private readonly IUsbOperations usbOperations;

        /// <summary>
        /// Rank of each device type in the sorted list; a type missing here gets IndexOf -1 and so
        /// sorts ahead of all listed types.
        /// </summary>
        private readonly List<HemiDeviceType> updateOrder = new List<HemiDeviceType>
        {
            HemiDeviceType.Hemi,
            HemiDeviceType.HemiTouch,
            HemiDeviceType.XR_PS_CI,
            HemiDeviceType.Legacy_19pin,
            HemiDeviceType.XTRA,
            HemiDeviceType.SFX,
            HemiDeviceType.XTRACom,
            HemiDeviceType.MIGCool12,
            HemiDeviceType.MIGFeed20,
            HemiDeviceType.MIGMapping,
            HemiDeviceType.MIGCool20,
            HemiDeviceType.HemiWireFeeder,
            HemiDeviceType.FS_CI,
            HemiDeviceType.X_PS_CI,
            HemiDeviceType.CoolSFX,
            HemiDeviceType.CoolArcSFX,
            HemiDeviceType.Legacy_3pin,
            HemiDeviceType.HemiWire2F
        };

        private readonly object devicesLock = new object();

        public DeviceListViewModel(IDeviceInfoProvider deviceInfoProvider, IX8FirmwareUpdater x8FirmwareUpdater,
            ICeciliaFirmwareUpdater ceciliaFirmwareUpdater, ITranslationProvider translationProvider, IConnectivity connectivity,
            IIctInfo ictInfo, IUsbOperations usbOperations)
        {
            this.deviceInfoProvider = deviceInfoProvider;
            this.x8FirmwareUpdater = x8FirmwareUpdater;
            this.ceciliaFirmwareUpdater = ceciliaFirmwareUpdater;
            this.translationProvider = translationProvider;
            this.connectivity = connectivity;
            this.ictInfo = ictInfo;
            this.usbOperations = usbOperations;

            connectivity.ConnectionStateChanged += ConnectivityOnConnectionStateChanged;
            Devices = new ExtendedObservableCollection<IDeviceViewModel>();
        }

        private void ConnectivityOnConnectionStateChanged(object sender, ConnectionStateChangedEventArgs args)
        {
            // Refreshes only on Connected, and only when neither updater reports an update in
            // progress; null means no update versions are filled in.
            if (args.ConnectionState == ConnectionState.Connected && !ceciliaFirmwareUpdater.UpdateOngoing &&
                !x8FirmwareUpdater.UpdateOngoing)
            {
                Update(null);
            }
        }

        /// <summary>
        /// Completes once the UI collection has been replaced, or once UpdateTask has thrown (the
        /// exception is logged and the list stays cleared).
        /// </summary>
        public Task Update(IFirmwareUpdate firmwareUpdate)
        {
            var tcs = new TaskCompletionSource<bool>();

            // StartNew with an async lambda returns a task that finishes at the lambda's first
            // await, so the TaskCompletionSource, set in finally, is what tracks the whole
            // UpdateTask.
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    await UpdateTask(firmwareUpdate).RethrowExceptions().ConfigureAwait(false);
                }
                finally
                {
                    // Always set, so callers awaiting Update never see UpdateTask's exception.
                    tcs.SetResult(true);
                }
            });

            return tcs.Task;
        }

        private async Task UpdateTask(IFirmwareUpdate firmwareUpdate)
        {
            // Once ceciliaFirmwareUpdater reports UpdateDone, the refresh is skipped entirely and
            // the current list stays as it is.
            if (ceciliaFirmwareUpdater.UpdateDone)
            {
                return;
            }
            IEnumerable<IDeviceInfo> deviceInfos = null;
            var viewModels = new List<DeviceViewModel>();
            // Released by the final main-thread step, so UpdateTask ends only after the new list
            // is in place.
            var ready = new SemaphoreSlim(0);

            // Clearing is posted first, so the old list disappears while the device infos are
            // fetched.
            MainThreadRunner.BeginInvokeOnMainThread(() =>
            {
                lock (devicesLock)
                    Devices.Clear();
            });

            if (connectivity.ConnectionState == ConnectionState.Connected && connectivity.ConnectionType == ConnectionType.WifiDirect)
            {
                try
                {
                    deviceInfos = await deviceInfoProvider.GetDeviceInfoAsync().ConfigureAwait(false);
                }
                catch (DeviceInfoException e)
                {
                    // deviceInfos stays null here, which makes the step below throw.
                    Log.Debug($"Failed to get device listing: {e.Message}");
                }
            }

            if (connectivity.ConnectionState == ConnectionState.Connected && connectivity.ConnectionType == ConnectionType.Usb)
            {
                try
                {
                    Log.Debug($"Devices count: {usbOperations.DeviceList.Count}");
                    // Reuses the device list held by usbOperations when it has entries; only an
                    // empty list leads to a new query.
                    if (usbOperations.DeviceList.Count == 0)
                    {
                        Log.Debug("Getting devices list from welding machine");
                        deviceInfos = await usbOperations.GetUsbDeviceInfosAsync();
                    }
                    else
                    {
                        Log.Debug("Read device list from device memory!");
                        deviceInfos = usbOperations.DeviceList;
                    }
                }
                catch (DeviceInfoException e)
                {
                    Log.Debug($"Failed to get device listing: {e.Message}");
                }
                catch (Exception e)
                {
                    // Any other error is logged too, again leaving deviceInfos null.
                    Log.Debug($"DeviceListViewModel error: {e.Message}");
                }
            }

            // When not connected, viewModels stays empty and the list is reset to empty.
            if (connectivity.ConnectionState == ConnectionState.Connected)
            {
                try
                {
                    // A null deviceInfos becomes an InvalidOperationException, which is logged and
                    // rethrown below; the final reset is then skipped and the list stays cleared.
                    viewModels.AddRange((deviceInfos ?? throw new InvalidOperationException()).Select(CreateDeviceVm));

                    SetUpdateVersions(firmwareUpdate, viewModels);

                    SortDeviceList(viewModels);
                }
                catch (InvalidOperationException e)
                {
                    Log.Error($"Error while creating viewModels: {e.Message}");
                    throw;
                }
            }
            MainThreadRunner.BeginInvokeOnMainThread(() =>
            {
                lock (devicesLock)
                    Devices.Reset(viewModels);

                ready.Release();
            });

            await ready.WaitAsync();
        }

        private static void SetUpdateVersions(IFirmwareUpdate firmwareUpdate, IEnumerable<DeviceViewModel> viewModels)
        {
            // A view model keeps NewVersion unset when the package has no entry for its type.
            foreach (var viewModel in viewModels)
            {
                var update = GetDeviceUpdate(firmwareUpdate, viewModel.DeviceType);
                if (update != null)
                {
                    viewModel.NewVersion = update.SwVersion;
                }

                // Wire feeders also take a file-system version from the package's HemiWire2F
                // entry.
                if (viewModel.DeviceType == HemiDeviceType.HemiWireFeeder)
                {
                    var fsUpdate = GetDeviceUpdate(firmwareUpdate, HemiDeviceType.HemiWire2F);
                    if (fsUpdate != null)
                    {
                        viewModel.NewFileSystemVersion = fsUpdate.SwVersion;
                    }
                }
            }
        }

        private void SortDeviceList(List<DeviceViewModel> viewModels)
        {
            // Devices whose update is not supported go last. Within each side of that split,
            // devices of the same type are ordered by SubSystemId and different types by rank in
            // updateOrder. Example: HemiTouch (rank 1) comes before XTRA (rank 4), and two XTRA
            // units with SubSystemId 2 and 1 come as 1, then 2.
            viewModels.Sort((first, second) =>
            {
                if (first.DeviceUpdateState == DeviceUpdateState.UpdateNotSupported && second.DeviceUpdateState != DeviceUpdateState.UpdateNotSupported)
                {
                    return 1;
                }

                if (first.DeviceUpdateState != DeviceUpdateState.UpdateNotSupported && second.DeviceUpdateState == DeviceUpdateState.UpdateNotSupported)
                {
                    return -1;
                }

                if (first.DeviceType == second.DeviceType)
                {
                    return first.SubSystemId.CompareTo(second.SubSystemId);
                }

                return updateOrder.IndexOf(first.DeviceType).CompareTo(updateOrder.IndexOf(second.DeviceType));
            });
        }

        private static Core.LicenseData.IDeviceUpdate GetDeviceUpdate(IFirmwareUpdate firmwareUpdate, HemiDeviceType deviceType)
        {
            if (firmwareUpdate == null)
            {
                return null;
            }

            // The first entry of the matching type wins; the result is null when no package is
            // given or no entry matches.
            return firmwareUpdate.DeviceUpdates.FirstOrDefault(d => d.DeviceType == deviceType);
        }

        private DeviceViewModel CreateDeviceVm(IDeviceInfo deviceInfo)
        {
            // Every device view model shares this view model's translation, ictInfo and
            // connectivity services.
            return new DeviceViewModel(deviceInfo, translationProvider, ictInfo, connectivity);
        }
    }
}
