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

namespace Rhino.Input.Custom
{
    public delegate bool GetObjectGeometryFilter(RhinoObject rhObject, GeometryBase geometry, ComponentIndex componentIndex);
    public class GetObject
    {
        public GetObject() { }
        public void SetCommandPrompt(string prompt) => throw null;
        public ObjectType GeometryFilter { get; set; }
        public void SetCustomGeometryFilter(GetObjectGeometryFilter filter) => throw null;
        public bool GroupSelect { get; set; }
        public bool SubObjectSelect { get; set; }
        public void EnablePreSelect(bool enable, bool ignoreUnacceptablePreselectedObjects) => throw null;
        public void EnablePostSelect(bool enable) => throw null;
        public GetResult GetMultiple(int minimumNumber, int maximumNumber) => throw null;
        public int ObjectCount { get; set; }
        public ObjRef Object(int index) => throw null;
    }
}
