/*
 * One order: a timestamp and the features it contains.
 */
using System;
using System.Collections.Generic;

namespace Synovia.Core.Storage
{
    public interface IOrder
    {
        DateTime Timestamp { get; }
        IEnumerable<IOrderFeature> Features { get; }
    }
}
