// Stand-in for the world SDK's reference assemblies (VRC.SDKBase, VRC.Udon.Common): declarations
// only, the types that the event registry and the extern signatures name. Nothing here runs.
using System;

namespace VRC.SDKBase
{
    public class VRCPlayerApi
    {
    }
}

namespace VRC.Udon.Common.Interfaces
{
    public enum NetworkEventTarget
    {
        All,
        Owner
    }
}

namespace VRC.Udon.Common
{
    public struct DeserializationResult
    {
    }
}
