/*
 * Represents a welding system found over WiFi Direct in the connection list and turns a tap into a
 * ConnectRequested event; the view model itself does not connect.
 */
using System;
using System.Windows.Input;
using Synovia.Core.Connectivity;
using Synovia.Core.Localization;
using Xamarin.Forms;

namespace Synovia.MaintenanceTool.ViewModels
{
    /// <summary>
    /// Carries the device itself, not its view model, to ConnectRequested handlers.
    /// </summary>
    public class ConnectibleDeviceEventArgs : EventArgs
    {
        public ConnectibleDeviceEventArgs(IConnectibleDevice device)
        {
            Device = device;
        }

        public IConnectibleDevice Device { get; }
    }

    /// <summary>
    /// A welding system in WiFi Direct range, which the user can connect to.
    /// </summary>
    public class ConnectableDeviceViewModel
    {
        private readonly IConnectibleDevice device;
        private readonly ITranslationProvider translationProvider;

        public ConnectableDeviceViewModel(IConnectibleDevice device, ITranslationProvider translationProvider)
        {
            this.device = device;
            this.translationProvider = translationProvider;
            // Sender is this view model; with no subscriber the tap does nothing.
            ConnectCommand = new Command(() => ConnectRequested?.Invoke(this, new ConnectibleDeviceEventArgs(device)));
        }

        /// <summary>
        /// A missing name shows the translated Unknown text, looked up on every read.
        /// </summary>
        public string Name => string.IsNullOrEmpty(device.Name) ? translationProvider.Translate("Unknown") : device.Name;

        public SignalStrength SignalStrength => device.SignalStrength;

        public ICommand ConnectCommand { get; }

        public event EventHandler<ConnectibleDeviceEventArgs> ConnectRequested;
    }
}
