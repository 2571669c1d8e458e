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

namespace Rhino.DocObjects
{
    public enum ObjectColorSource { ColorFromLayer }
    public enum ObjectType { Curve }
    public class ModelComponent
    {
        public Guid Id { get; set; }
        public virtual string Name { get; set; }
    }
    public class Layer : ModelComponent
    {
        public Layer() { }
        public Color Color { get; set; }
        public Guid ParentLayerId { get; set; }
        public string FullPath { get; set; }
        public bool IsDeleted { get; set; }
        public Layer[] GetChildren() => throw null;
    }
    public class ObjectAttributes
    {
        public ObjectAttributes() { }
        public int LayerIndex { get; set; }
        public ObjectColorSource ColorSource { get; set; }
    }
    public class RhinoObject
    {
        public GeometryBase Geometry { get; set; }
    }
    public class ObjRef
    {
        public Curve Curve() => throw null;
    }
}
