using System;
using System.Collections.Generic;
using Grasshopper.Kernel.Data;

namespace Grasshopper.Kernel.Data
{
    public class GH_Path
    {
        public GH_Path(int index) { }
        public GH_Path(params int[] args) { }
        public GH_Path(GH_Path other) { }
        public int[] Indices { get; set; }
        public int Length { get; set; }
        public GH_Path AppendElement(int element) => throw null;
        public GH_Path CullElement() => throw null;
        public override bool Equals(object obj) => base.Equals(obj);
        public override string ToString() => base.ToString();
    }
}
