// Stand-in for RhinoCommon's Rhino.DocObjects: layers, object attributes and document objects.
using System;
using System.Linq;
using Rhino.Geometry;
using Color = System.Drawing.Color;

namespace Rhino.DocObjects
{
    public enum ObjectColorSource { ColorFromLayer }
    // Flags as in RhinoCommon; 0 (no filter) lets every kind of object through.
    [Flags]
    public enum ObjectType { Curve = 4 }
    public class ModelComponent
    {
        public Guid Id { get; } = Guid.NewGuid();
        public virtual string Name { get; set; }
    }
    public class Layer : ModelComponent
    {
        // The document whose layer table holds this layer; set when it is added.
        internal RhinoDoc Document;

        public Layer() { }
        public Color Color { get; set; } = Color.Black;
        public Guid ParentLayerId { get; set; }

        // Names joined by "::" from the top-level layer down.
        public string FullPath
        {
            get
            {
                var parent = Document?.Layers.All.FirstOrDefault(l => l.Id == ParentLayerId && ParentLayerId != Guid.Empty);
                return parent == null ? Name : parent.FullPath + "::" + Name;
            }
        }

        // Layers are never deleted in this stand-in's documents.
        public bool IsDeleted { get; }

        // The direct children, or null when there are none (as in RhinoCommon).
        public Layer[] GetChildren()
        {
            var children = Document?.Layers.All.Where(l => l.ParentLayerId == Id).ToArray();
            return children == null || children.Length == 0 ? null : children;
        }
    }
    public class ObjectAttributes
    {
        public ObjectAttributes() { }
        public int LayerIndex { get; set; }
        public ObjectColorSource ColorSource { get; set; }
    }
    public class RhinoObject
    {
        internal RhinoObject(GeometryBase geometry, ObjectAttributes attributes)
        {
            Geometry = geometry;
            Attributes = attributes;
        }

        internal readonly Guid Id = Guid.NewGuid();
        internal readonly ObjectAttributes Attributes;
        public GeometryBase Geometry { get; }
    }
    public class ObjRef
    {
        private readonly RhinoObject _object;

        internal ObjRef(RhinoObject rhinoObject) => _object = rhinoObject;

        public Curve Curve() => _object?.Geometry as Curve;
    }
}
