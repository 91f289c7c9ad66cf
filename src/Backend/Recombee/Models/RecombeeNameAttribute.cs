/*
 * Attribute naming the source property for a RecombeeItemData member. ToRecombeeItem sets only
 * properties that carry a non-empty name.
 */
using System;

namespace Sydenor.Backend.Recombee.Models
{
    public class RecombeeNameAttribute : Attribute
    {
        public string Name { get; }

        public RecombeeNameAttribute(string name)
        {
            Name = name;
        }
    }
}
