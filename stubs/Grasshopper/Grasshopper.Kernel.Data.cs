// Stand-in for Grasshopper's GH_Path: a branch address such as {0;1}, compared by value and
// ordered element by element, then by length.
using System;
using System.Linq;

namespace Grasshopper.Kernel.Data
{
    public class GH_Path : IComparable<GH_Path>
    {
        public GH_Path(int index) : this(new[] { index }) { }
        public GH_Path(params int[] args) => Indices = (int[])(args ?? new int[0]).Clone();
        public GH_Path(GH_Path other) : this(other.Indices) { }
        public int[] Indices { get; }
        public int Length => Indices.Length;

        // Both give a new path and leave this one as it is.
        public GH_Path AppendElement(int element) => new GH_Path(Indices.Append(element).ToArray());
        public GH_Path CullElement() => new GH_Path(Indices.Take(Math.Max(0, Length - 1)).ToArray());

        public int CompareTo(GH_Path other)
        {
            if (other == null)
                return 1;
            for (int i = 0; i < Math.Min(Length, other.Length); i++)
            {
                if (Indices[i] != other.Indices[i])
                    return Indices[i].CompareTo(other.Indices[i]);
            }
            return Length.CompareTo(other.Length);
        }

        public override bool Equals(object obj) => obj is GH_Path p && Indices.SequenceEqual(p.Indices);
        public override int GetHashCode() => Indices.Aggregate(17, (h, i) => h * 31 + i);
        public override string ToString() => "{" + string.Join(";", Indices) + "}";
    }
}
