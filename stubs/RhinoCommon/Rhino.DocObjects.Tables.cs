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

namespace Rhino.DocObjects.Tables
{
    public class LayerTable
    {
        public Layer this[int index] => throw null;
        public int Add(Layer layer) => throw null;
        public int FindByFullPath(string layerPath, int notFoundReturnValue) => throw null;
        public Layer FindName(string layerName) => throw null;
        public IEnumerator<Layer> GetEnumerator() => throw null;
    }
    public class ObjectTable
    {
        public Guid AddBrep(Brep brep, ObjectAttributes attributes) => throw null;
        public Guid AddCurve(Curve curve) => throw null;
        public Guid AddCurve(Curve curve, ObjectAttributes attributes) => throw null;
        public Guid AddText(TextEntity text, ObjectAttributes attributes) => throw null;
        public RhinoObject[] FindByLayer(Layer layer) => throw null;
    }
    public class ViewTable
    {
        public IEnumerator<RhinoView> GetEnumerator() => throw null;
        public void Redraw() => throw null;
    }
}
