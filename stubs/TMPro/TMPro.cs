// Stand-in for TextMeshPro (TMPro): text components that hold the text set on them.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        public string text = "";
    }

    /// <summary>Text on a canvas.</summary>
    public class TextMeshProUGUI : TMP_Text { }

    /// <summary>Text in the world.</summary>
    public class TextMeshPro : TMP_Text { }
}
