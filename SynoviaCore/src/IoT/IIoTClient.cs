/*
 * Publishes string content through the IoT client.
 */
using System.Threading.Tasks;

namespace Synovia.Core.IoT
{
    public interface IIoTClient
    {
        Task PublishAsync(string content);
    }
}
