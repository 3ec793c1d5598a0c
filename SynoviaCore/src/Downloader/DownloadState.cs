/*
 * States of a download, from idle to the final finished, canceled or failed states.
 */
namespace Synovia.Core.Downloader
{
    public enum DownloadState
    {
        Idle, Initializing, Downloading, Finished, Canceled, Failed
    }
}
