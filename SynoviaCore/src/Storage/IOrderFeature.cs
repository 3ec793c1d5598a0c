/*
 * One feature in an order: a uint feature ID and an integer license count.
 */
namespace Synovia.Core.Storage
{
    public interface IOrderFeature
    {
        uint FeatureId { get; }
        int LicenseCount { get; }
    }
}
