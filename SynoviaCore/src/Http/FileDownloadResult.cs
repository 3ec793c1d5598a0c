namespace Synovia.Core.Http
{
    /// <summary>
    /// A downloaded file: its bytes and the name it was served under.
    /// </summary>
    public class FileDownloadResult
    {
        public byte[] Content { get; set; }

        public string FileName { get; set; }
    }
}
