// Stand-in for Grasshopper's goo types: values wrapped for data trees.
namespace Grasshopper.Kernel.Types
{
    public abstract class GH_Goo<T>
    {
        protected GH_Goo(T value) => Value = value;
        public virtual T Value { get; }
    }
    public class GH_ObjectWrapper : GH_Goo<object>
    {
        public GH_ObjectWrapper(object data) : base(data) { }
    }
    public class GH_Number : GH_Goo<double>
    {
        public GH_Number(double number) : base(number) { }
    }
}
