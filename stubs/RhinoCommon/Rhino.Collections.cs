using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Rhino;
using Rhino.Collections;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.PlugIns;
using Rhino.UI;
using Eto.Forms;
using Color = System.Drawing.Color;

namespace Rhino.Collections
{
    public class RhinoList<T> : IList<T>
    {
        public int Count { get; set; }
        public T this[int index] { get => throw null; set { } }
        public bool IsReadOnly { get; set; }
        public void Add(T item) => throw null;
        public void Clear() => throw null;
        public bool Contains(T item) => throw null;
        public void CopyTo(T[] array, int arrayIndex) => throw null;
        public int IndexOf(T item) => throw null;
        public void Insert(int index, T item) => throw null;
        public bool Remove(T item) => throw null;
        public void RemoveAt(int index) => throw null;
        public IEnumerator<T> GetEnumerator() => throw null;
        IEnumerator IEnumerable.GetEnumerator() => throw null;
    }
    public class Point3dList : RhinoList<Point3d>
    {
    }
}
