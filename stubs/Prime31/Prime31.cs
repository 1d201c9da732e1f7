// Stand-in for the Prime31 helper classes: MonoBehaviourGUI is a plain component base (draws nothing); Utils.logObject
// logs its argument.
using UnityEngine;

namespace Prime31
{
    public class MonoBehaviourGUI : MonoBehaviour { }

    public static class Utils
    {
        public static void logObject(object obj) => Debug.Log(obj);
    }
}
