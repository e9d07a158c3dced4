// Stand-in for the Unity engine, not the engine itself: the base class of plug-ins and the three
// text components whose text setters SyveTo patches. Each setter only stores the value.
namespace UnityEngine
{
    public class MonoBehaviour
    {
    }

    public class TextMesh
    {
        public string text { get; set; }
    }
}

namespace UnityEngine.UI
{
    public class Text
    {
        public string text { get; set; }
    }
}

namespace TMPro
{
    public class TMP_Text
    {
        public string text { get; set; }
    }
}
