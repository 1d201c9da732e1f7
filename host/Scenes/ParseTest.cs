// Scene "ParseTest" in its plainest form: the Parse debug menu (ParseTestScript, drawn with OnGUI) on one object.
using ValraNix;
using static Host.Kit;

namespace Host.Scenes
{
    public static class ParseTest
    {
        public static void Build()
        {
            Obj("ParseTest").AddComponent<ParseTestScript>();
        }
    }
}
