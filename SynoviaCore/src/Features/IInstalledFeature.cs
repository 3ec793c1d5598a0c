/*
 * A feature already installed on the machine: its name, description and id, and its curves and
 * functions, with the time-based lists kept apart.
 */
using System.Collections.Generic;

namespace Synovia.Core.Features
{
    public interface IInstalledFeature
    {
        string FeatureName { get; }
        string Description { get; }
        uint FeatureId { get; }

        IList<Curve> TimeCurves { get; }
        IList<Curve> Curves { get; }
        IList<Function> Functions { get; }
        IList<Function> TimeFunctions { get; }
    }
}
