/*
 * Steps of a feature installation, ending in Ready or Failed.
 */
namespace Synovia.Core.Features
{
    public enum FeatureInstallationState
    {
        Idle, Uploading, Installing, Ready, Failed
    }
}
