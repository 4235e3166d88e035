// Stand-in for the engine's text package (TextMesh Pro): text components that hold their text.
using UnityEngine;

namespace TMPro
{
    /// <summary>A text shown on screen.</summary>
    public class TMP_Text : Behaviour
    {
        public string text = "";
    }

    /// <summary>A text shown on the UI canvas.</summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
