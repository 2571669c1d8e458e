using System;
using System.Collections.Generic;
using Grasshopper.Kernel.Data;

namespace Grasshopper.Kernel.Types
{
    public abstract class GH_Goo<T>
    {
        public virtual T Value => throw null;
    }
    public class GH_ObjectWrapper : GH_Goo<object>
    {
        public GH_ObjectWrapper(object data) { }
    }
    public class GH_Number : GH_Goo<double>
    {
        public GH_Number(double number) { }
    }
}
