// Stand-in for RhinoCommon's GetObject. With no one to click, it selects every object of the active
// document that passes its filters, as a user selecting them all would.
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;

namespace Rhino.Input.Custom
{
    public delegate bool GetObjectGeometryFilter(RhinoObject rhObject, GeometryBase geometry, ComponentIndex componentIndex);
    public class GetObject
    {
        private string _prompt;
        private GetObjectGeometryFilter _filter;
        private bool _postSelect = true;
        private List<RhinoObject> _picked = new List<RhinoObject>();

        public GetObject() { }
        public void SetCommandPrompt(string prompt) => _prompt = prompt;
        public ObjectType GeometryFilter { get; set; }
        public void SetCustomGeometryFilter(GetObjectGeometryFilter filter) => _filter = filter;
        public bool GroupSelect { get; set; }
        public bool SubObjectSelect { get; set; }

        // The documents hold no pre-selection, so this has nothing to take.
        public void EnablePreSelect(bool enable, bool ignoreUnacceptablePreselectedObjects) { }

        public void EnablePostSelect(bool enable) => _postSelect = enable;

        // A maximum of 0 means no limit. Cancel when fewer than the minimum qualify.
        public GetResult GetMultiple(int minimumNumber, int maximumNumber)
        {
            var doc = RhinoDoc.ActiveDoc;
            var fit = !_postSelect || doc == null ? new List<RhinoObject>() : doc.Objects.All.Where(Passes).ToList();
            if (maximumNumber > 0)
                fit = fit.Take(maximumNumber).ToList();
            RhinoApp.WriteLine($"{_prompt}: {fit.Count} object(s) selected");
            bool enough = fit.Count >= minimumNumber;
            _picked = enough ? fit : new List<RhinoObject>();
            return enough ? GetResult.Object : GetResult.Cancel;
        }

        public int ObjectCount => _picked.Count;
        public ObjRef Object(int index) => new ObjRef(_picked[index]);

        private bool Passes(RhinoObject o) =>
            (GeometryFilter == 0 || (GeometryFilter.HasFlag(ObjectType.Curve) && o.Geometry is Curve))
            && (_filter == null || _filter(o, o.Geometry, default));
    }
}
