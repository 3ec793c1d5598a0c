/*
 * Holds a read-only byte identifier and name, so identifiers range from 0 to 255.
 */
namespace Synovia.Core.Features
{
    public class Function
    {
        public Function(byte id, string name)
        {
            Id = id;
            Name = name;
        }

        public byte Id { get; }
        public string Name { get; }
    }
}
