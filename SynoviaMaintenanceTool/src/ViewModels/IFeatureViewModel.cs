/*
 * View model contract for one feature, extending ILicenseViewModel with the IFeature, four string
 * lists of curves and functions, an Unselect call, and events raised when selection or
 * installability change. It is IDisposable, so whoever holds one should dispose it when done.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Synovia.Core.Features;

namespace Synovia.MaintenanceTool.ViewModels
{
    public interface IFeatureViewModel : ILicenseViewModel, INotifyPropertyChanged, IDisposable
    {
        IFeature Feature { get; }

        IEnumerable<string> TimeCurves { get; }
        IEnumerable<string> Curves { get; }
        IEnumerable<string> Functions { get; }
        IEnumerable<string> TimeFunctions { get; }

        void Unselect();

        event EventHandler<EventArgs> IsSelectedChanged;
        event EventHandler<EventArgs> IsInstallableChanged;
    }
}
