using System.Collections.Generic;
using System.IO;

namespace Synovia.Core.Kbf
{
    /// <summary>
    ///     KBF writer class.
    /// </summary>
    public interface IKbfWriter
    {
        /// <summary>
        ///     Write KBF file to a stream.
        /// </summary>
        /// <param name="writeStream">Stream to write the KBF file to.</param>
        /// <param name="meta">Metadata for the KBF file.</param>
        /// <param name="records">KBF records to write.</param>
        void WriteKbf(Stream writeStream, KbfCreationMetadata meta, IEnumerable<KbfRecord> records);
    }
}
