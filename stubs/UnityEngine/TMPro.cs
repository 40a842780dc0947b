// Stand-in for TMPro (TextMesh Pro): TextMeshProUGUI and TextMeshPro hold their text and look; nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TagType { None = 0x0, NumericalValue = 0x1, StringValue = 0x2, ColorValue = 0x4 }

    public abstract class TMP_Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
    }

    public class TextMeshProUGUI : TMP_Text { }

    // The 3D text: it draws through a renderer on the same GameObject (added when missing, as Unity's RequireComponent does).
    public class TextMeshPro : TMP_Text
    {
        public Renderer renderer => GetComponent<Renderer>() ?? gameObject.AddComponent<MeshRenderer>();
    }
}
