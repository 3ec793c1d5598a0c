/*
 * Supplies the base address that request paths are appended to.
 */
namespace Synovia.Core.Connectivity
{
    public interface IHostAddress
    {
        string HostAddress { get; }
    }
}
