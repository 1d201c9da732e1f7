/*
 * Overrides the user-ID callback so that it always returns an empty string.
 */
using UnityEngine;
using TapjoyUnity;

namespace TapjoyUnity
{
    public class TapjoyCallbacksSample : TapjoyRuntimeCallbacks
    {

        public override string GetFyberUserId()
        {
            return string.Empty;
        }

    }
}
