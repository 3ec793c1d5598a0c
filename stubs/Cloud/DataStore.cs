// Part of the cloud stand-in: the data store web site.
using System.Net;

namespace Cloud
{
    public partial class CloudServer
    {
        /// <summary>
        /// Serves the data store's pages and files; false for a path that is not the store's.
        /// </summary>
        private bool HandleStore(HttpListenerContext context, string path)
        {
            return false;
        }
    }
}
