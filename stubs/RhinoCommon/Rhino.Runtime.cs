// Stand-in for RhinoCommon's Rhino.Runtime.HostUtils.
using System.Runtime.InteropServices;

namespace Rhino.Runtime
{
    public static class HostUtils
    {
        public static bool RunningOnOSX => RuntimeInformation.IsOSPlatform(OSPlatform.OSX);
    }
}
