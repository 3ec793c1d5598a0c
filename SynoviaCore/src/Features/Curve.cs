/*
 * Holds a read-only uint identifier and name, both fixed at construction.
 */
namespace Synovia.Core.Features
{
    public class Curve
    {
        public Curve(uint id, string name)
        {
            Id = id;
            Name = name;
        }

        public uint Id { get; }
        public string Name { get; }
    }
}
