/*
 * Feature store built on IStorage; it lists features and removes a given one.
 */
using Synovia.Core.Features;
using System.Collections.Generic;

namespace Synovia.Core.Storage
{
    public interface IFeatureStorage : IStorage
    {
        IEnumerable<IFeature> Features { get; }

        void RemoveFeature(IFeature feature);
    }
}
