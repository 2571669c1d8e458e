// Stand-in for RhinoCommon's Rhino.Input: the outcome of a get.
namespace Rhino.Input
{
    public enum GetResult { Object, Cancel }
}
