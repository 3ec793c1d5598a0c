/*
 * Minimal contract for resolving an instance of any type T from a container.
 */
namespace Synovia.MaintenanceTool
{
    public interface IContainerResolver
    {
        T Resolve<T>();
    }
 }
