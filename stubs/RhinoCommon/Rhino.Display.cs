// Stand-in for RhinoCommon's Rhino.Display: a view of the document with nothing to draw on.
using Rhino.Geometry;

namespace Rhino.Display
{
    public class RhinoView
    {
        public RhinoViewport ActiveViewport { get; } = new RhinoViewport();
        // Nothing to draw on without a screen.
        public void Redraw() { }
    }
    public class RhinoViewport
    {
        // The box the view was last zoomed to.
        internal BoundingBox Zoomed;

        // An invalid box leaves the view as it is and gives false.
        public bool ZoomBoundingBox(BoundingBox box)
        {
            if (!box.IsValid)
                return false;
            Zoomed = box;
            return true;
        }
    }
}
