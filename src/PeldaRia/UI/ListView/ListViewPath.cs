using System;

namespace PeldaRia.UI.ListView
{
    /// <summary>
    /// The place of a row in a list view: its section and its row in that section.
    /// </summary>
    public struct ListViewPath : IEquatable<ListViewPath>, IComparable<ListViewPath>
    {
        public readonly int Section;

        public readonly int Row;

        public ListViewPath(int section, int row)
        {
            Section = section;
            Row = row;
        }

        public bool Equals(ListViewPath other)
        {
            return Section == other.Section && Row == other.Row;
        }

        public override bool Equals(object obj)
        {
            return obj is ListViewPath other && Equals(other);
        }

        public override int GetHashCode()
        {
            return Section * 397 ^ Row;
        }

        /// <summary>
        /// Orders paths as the list shows them: by section, then by row.
        /// </summary>
        public int CompareTo(ListViewPath other)
        {
            return Section != other.Section ? Section.CompareTo(other.Section) : Row.CompareTo(other.Row);
        }

        public override string ToString()
        {
            return "[" + Section + "," + Row + "]";
        }
    }
}
