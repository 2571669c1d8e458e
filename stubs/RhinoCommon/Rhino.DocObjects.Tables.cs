// Stand-in for RhinoCommon's document tables: layers, objects and views of a RhinoDoc.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Display;
using Rhino.Geometry;

namespace Rhino.DocObjects.Tables
{
    public class LayerTable
    {
        private readonly RhinoDoc _doc;
        private readonly List<Layer> _layers = new List<Layer>();

        internal LayerTable(RhinoDoc doc) => _doc = doc;

        public Layer this[int index] => index >= 0 && index < _layers.Count ? _layers[index] : null;

        // Returns the new index, or -1 for a missing name or one already used under the same parent.
        public int Add(Layer layer)
        {
            if (layer == null || string.IsNullOrWhiteSpace(layer.Name) || _layers.Contains(layer)
                || _layers.Any(l => l.ParentLayerId == layer.ParentLayerId && Same(l.Name, layer.Name)))
                return -1;
            layer.Document = _doc;
            _layers.Add(layer);
            return _layers.Count - 1;
        }

        public int FindByFullPath(string layerPath, int notFoundReturnValue)
        {
            int i = _layers.FindIndex(l => !l.IsDeleted && Same(l.FullPath, layerPath));
            return i < 0 ? notFoundReturnValue : i;
        }

        public Layer FindName(string layerName) => _layers.FirstOrDefault(l => !l.IsDeleted && Same(l.Name, layerName));

        public IEnumerator<Layer> GetEnumerator() => _layers.GetEnumerator();

        internal IEnumerable<Layer> All => _layers;
        internal int IndexOf(Layer layer) => _layers.IndexOf(layer);

        // Layer names compare without regard to case, as in Rhino.
        private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }
    public class ObjectTable
    {
        private readonly RhinoDoc _doc;
        private readonly List<RhinoObject> _objects = new List<RhinoObject>();

        internal ObjectTable(RhinoDoc doc) => _doc = doc;

        public Guid AddBrep(Brep brep, ObjectAttributes attributes) => Add(brep, attributes);
        public Guid AddCurve(Curve curve) => Add(curve, null);
        public Guid AddCurve(Curve curve, ObjectAttributes attributes) => Add(curve, attributes);
        public Guid AddText(TextEntity text, ObjectAttributes attributes) => Add(text, attributes);

        public RhinoObject[] FindByLayer(Layer layer)
        {
            int index = _doc.Layers.IndexOf(layer);
            return _objects.Where(o => index >= 0 && o.Attributes.LayerIndex == index).ToArray();
        }

        // The document keeps a copy of the geometry; invalid or missing geometry is refused.
        private Guid Add(GeometryBase geometry, ObjectAttributes attributes)
        {
            var copy = geometry != null && geometry.IsValid ? geometry.Duplicate() : null;
            if (copy == null)
                return Guid.Empty;
            var a = attributes ?? new ObjectAttributes();
            // Only the layer index and color source are kept, unlike RhinoCommon, which stores the
            // rest of the attributes too, such as the name and object color.
            var stored = new ObjectAttributes { LayerIndex = a.LayerIndex, ColorSource = a.ColorSource };
            var added = new RhinoObject(copy, stored);
            _objects.Add(added);
            return added.Id;
        }

        internal IEnumerable<RhinoObject> All => _objects;
    }
    public class ViewTable
    {
        private readonly List<RhinoView> _views = new List<RhinoView> { new RhinoView() };

        public IEnumerator<RhinoView> GetEnumerator() => _views.GetEnumerator();

        public void Redraw() => _views.ForEach(v => v.Redraw());
    }
}
