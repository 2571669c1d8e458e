// Grasshopper namespaces that src/ names only in using directives; a namespace exists in a
// compiled assembly only when it holds a type, so each holds an empty placeholder.
namespace Grasshopper.Kernel { internal static class NamespacePlaceholder { } }
namespace Grasshopper.Kernel.Attributes { internal static class NamespacePlaceholder { } }
namespace Grasshopper.Kernel.Categories { internal static class NamespacePlaceholder { } }
namespace Grasshopper.Kernel.Geometry { internal static class NamespacePlaceholder { } }
namespace Grasshopper.Kernel.Geometry.Delaunay { internal static class NamespacePlaceholder { } }
namespace Grasshopper.Kernel.Geometry.Voronoi { internal static class NamespacePlaceholder { } }
namespace Grasshopper.Kernel.Parameters { internal static class NamespacePlaceholder { } }
namespace Grasshopper.Kernel.Special { internal static class NamespacePlaceholder { } }
namespace Grasshopper.Kernel.Types.Transforms { internal static class NamespacePlaceholder { } }
