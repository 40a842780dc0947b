// Stand-in for UnityEngine.UI (Unity UI): Graphic, Image, Text, Selectable, Button, InputField, ScrollRect, ContentSizeFitter. They hold values; nothing is drawn.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// UI components hold their values for the game's code to read and set; nothing is drawn, laid
    /// out or edited.
    /// </summary>
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
        /// <summary>
        /// Does nothing in this stub, unlike Unity, where it resizes the graphic's RectTransform to
        /// its sprite's native size.
        /// </summary>
        public virtual void SetNativeSize() { }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1f;
    }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class InputField : Selectable
    {
        string _text = "";
        public int characterLimit { get; set; }
        public bool shouldHideMobileInput { get; set; }
        // Text longer than characterLimit (when > 0) is cut, as typing could not go past it.
        public string text { get => _text; set { var v = value ?? ""; _text = characterLimit > 0 && v.Length > characterLimit ? v.Substring(0, characterLimit) : v; } }
        /// <summary>
        /// Does nothing in this stub, unlike Unity, where it ends the field's editing.
        /// </summary>
        public void DeactivateInputField() { }
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content;
        public bool horizontal = true, vertical = true;
        public class ScrollRectEvent : UnityEvent<Vector2> { }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
        public Vector2 velocity { get; set; }
        Vector2 _normalizedPosition;
        public Vector2 normalizedPosition { get => _normalizedPosition; set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); } }
        public float verticalNormalizedPosition { get => _normalizedPosition.y; set => SetNormalizedPosition(value, 1); }
        // Sets one axis (0: x, 1: y; 0 is left/bottom, 1 right/top) and raises onValueChanged, as a scroll does.
        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            value = Mathf.Clamp01(value);
            if (axis == 0) _normalizedPosition.x = value; else _normalizedPosition.y = value;
            onValueChanged.Invoke(_normalizedPosition);
        }
    }

    public class ContentSizeFitter : UIBehaviour { }
}
