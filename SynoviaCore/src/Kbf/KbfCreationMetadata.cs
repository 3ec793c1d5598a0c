using System;

namespace Synovia.Core.Kbf
{
    /// <summary>
    /// Who made a KBF file and when; carried by its Bof record.
    /// </summary>
    public class KbfCreationMetadata
    {
        public string Creator { get; set; }

        public DateTime CreationTime { get; set; }
    }
}
