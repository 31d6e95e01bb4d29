// Stand-in for Unity's UnityEngine.UI controls (Selectable, Button, InputField, Dropdown, ScrollRect, layout groups, raycaster): state and events only.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }

        /// <summary>
        /// Only the control's own flag counts here; Unity also returns false when a parent
        /// CanvasGroup blocks interaction.
        /// </summary>
        public virtual bool IsInteractable()
        {
            return interactable;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
            {
                onClick.Invoke();
            }
        }
    }

    public class InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        string m_Text = "";

        public OnValidateInput onValidateInput;
        public int characterLimit { get; set; }
        public ContentType contentType { get; set; }
        public LineType lineType { get; set; }

        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        public void Type(string input)
        {
            foreach (char ch in input)
            {
                if (characterLimit > 0 && m_Text.Length >= characterLimit)
                {
                    return;
                }
                char c = ch;
                if (contentType == ContentType.Alphanumeric && !(c < 128 && char.IsLetterOrDigit(c)))
                {
                    c = '\0';
                }
                if (c != '\0' && onValidateInput != null)
                {
                    c = onValidateInput(m_Text, m_Text.Length, c);
                }
                if (c != '\0')
                {
                    m_Text += c;
                }
            }
        }
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        [Serializable]
        public class OptionData
        {
            public string text;

            public OptionData(string text)
            {
                this.text = text;
            }
        }

        int m_Value;

        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public int value
        {
            get { return m_Value; }
            set
            {
                int v = Math.Max(0, Math.Min(value, options.Count - 1));
                if (v != m_Value)
                {
                    m_Value = v;
                    onValueChanged.Invoke(v);
                }
            }
        }

        public void AddOptions(List<string> texts)
        {
            foreach (string t in texts)
            {
                options.Add(new OptionData(t));
            }
        }

        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
        }

        public void RefreshShownValue() { }
    }

    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        Vector2 m_Position = new Vector2(0f, 1f);

        public RectTransform content { get; set; }
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        public Vector2 normalizedPosition
        {
            get { return m_Position; }
            // Only the stored value changes and the event fires; unlike Unity, the content is not
            // moved.
            set
            {
                if (value != m_Position)
                {
                    m_Position = value;
                    onValueChanged.Invoke(value);
                }
            }
        }

        public float verticalNormalizedPosition
        {
            get { return m_Position.y; }
            set { normalizedPosition = new Vector2(m_Position.x, value); }
        }
    }

    public class GraphicRaycaster : BaseRaycaster { }

    /// <summary>
    /// Empty in this stub, so nothing is resized; Unity's fitter sets the rect size from its
    /// content.
    /// </summary>
    public class ContentSizeFitter : UIBehaviour { }

    public abstract class LayoutGroup : UIBehaviour
    {
        /// <summary>
        /// Children are stacked edge to edge from the left or the top; unlike Unity's groups,
        /// padding, spacing, alignment and child size control are not applied.
        /// </summary>
        protected void Arrange(int axis)
        {
            var rt = transform as RectTransform;
            if (rt == null)
            {
                return;
            }
            Rect r = rt.rect;
            float cursor = axis == 0 ? r.xMin : r.yMax;
            foreach (Transform child in transform)
            {
                var c = child as RectTransform;
                if (c == null || !c.gameObject.activeSelf)
                {
                    continue;
                }
                Vector3 p = c.localPosition;
                if (axis == 0)
                {
                    p.x = cursor + c.rect.width * c.pivot.x;
                    cursor += c.rect.width;
                }
                else
                {
                    p.y = cursor - c.rect.height * (1 - c.pivot.y);
                    cursor -= c.rect.height;
                }
                c.localPosition = p;
            }
        }

        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup { }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void SetLayoutHorizontal() { Arrange(0); }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void SetLayoutVertical() { Arrange(1); }
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            foreach (LayoutGroup g in layoutRoot.GetComponentsInChildren<LayoutGroup>())
            {
                if (g.IsActive())
                {
                    g.SetLayoutHorizontal();
                    g.SetLayoutVertical();
                }
            }
        }
    }
}
