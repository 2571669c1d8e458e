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

namespace Rhino.UI
{
    public static class RhinoEtoApp
    {
        public static Window MainWindow { get; set; }
    }
    public class ToolbarFileCollection
    {
        public ToolbarFile FindByPath(string path) => throw null;
        public ToolbarFile Open(string path) => throw null;
    }
    public class ToolbarFile
    {
        public int GroupCount { get; set; }
        public ToolbarGroup GetGroup(int index) => throw null;
    }
    public class ToolbarGroup
    {
        public bool Visible { get; set; }
    }
}
