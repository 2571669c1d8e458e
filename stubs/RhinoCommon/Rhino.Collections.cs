// Stand-in for RhinoCommon's Rhino.Collections: RhinoList<T>, a list over System.Collections.Generic.List<T>
// (IndexOf/Contains/Remove use Equals), and Point3dList.
using System.Collections;
using System.Collections.Generic;
using Rhino.Geometry;

namespace Rhino.Collections
{
    public class RhinoList<T> : IList<T>
    {
        private readonly List<T> items;

        public RhinoList() { items = new List<T>(); }
        /// <summary>
        /// Internal here, while RhinoCommon's RhinoList and Point3dList constructors that take a
        /// collection are public, so code outside this assembly can only build empty lists.
        /// </summary>
        internal RhinoList(IEnumerable<T> collection) { items = new List<T>(collection); }
        public int Count => items.Count;
        public T this[int index] { get => items[index]; set => items[index] = value; }
        public bool IsReadOnly => false;
        public void Add(T item) => items.Add(item);
        public void Clear() => items.Clear();
        public bool Contains(T item) => items.Contains(item);
        public void CopyTo(T[] array, int arrayIndex) => items.CopyTo(array, arrayIndex);
        public int IndexOf(T item) => items.IndexOf(item);
        public void Insert(int index, T item) => items.Insert(index, item);
        public bool Remove(T item) => items.Remove(item);
        public void RemoveAt(int index) => items.RemoveAt(index);
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
    public class Point3dList : RhinoList<Point3d>
    {
        public Point3dList() { }
        internal Point3dList(IEnumerable<Point3d> collection) : base(collection) { }
    }
}
