using System.Text;

namespace Synovia.Core.Wbf
{
    /// <summary>
    /// One record of a WBF stream: a 16-bit identifier and its data, which may itself be a WBF
    /// stream.
    /// </summary>
    public class WbfRecord
    {
        public WbfRecord(ushort identifier, byte[] data)
        {
            Identifier = identifier;
            Data = data;
        }

        public ushort Identifier { get; }

        public byte[] Data { get; }

        /// <summary>
        /// The data as UTF-8 text, without trailing zero bytes.
        /// </summary>
        public string AsString()
        {
            return Encoding.UTF8.GetString(Data).TrimEnd('\0');
        }
    }
}
