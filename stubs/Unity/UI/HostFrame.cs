// Stand-in for the Unity engine (UnityEngine): the frame hook of the Host that the packages' own
// update loops (DOTween) run on. Host.Step raises it once a frame, after the Update calls.
using System;

namespace UnityEngine
{
    public static partial class Host
    {
        public static event Action Frame;
    }
}
