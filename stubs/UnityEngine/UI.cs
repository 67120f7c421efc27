// Headless stand-in of the Unity engine written for this project (no renderer): events and the UI components (state only, nothing drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>Listeners of a UI event. Instantiate copies them, rebinding those aimed inside the cloned hierarchy.</summary>
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> m_listeners = new List<Delegate>();

        internal UnityEventBase CloneFor(Dictionary<Object, Object> map)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (var d in m_listeners) copy.m_listeners.Add(Cloner.Remap(d, map));
            return copy;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => m_listeners.Add(call);
        public void Invoke()
        {
            foreach (UnityAction a in m_listeners.ToArray()) a();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => m_listeners.Add(call);
        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> a in m_listeners.ToArray()) a(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }

    /// <summary>Touches in this stand-in are world touches: none is ever over a UI object.</summary>
    public class EventSystem : UIBehaviour
    {
        static EventSystem s_fallback;
        static EventSystem s_current;

        /// <summary>The last EventSystem enabled, else a detached one (so scripts never see null).</summary>
        public static EventSystem current
        {
            get => s_current ? s_current : (s_fallback ?? (s_fallback = new EventSystem()));
            set => s_current = value;
        }

        void OnEnable() { s_current = this; }

        public bool IsPointerOverGameObject() => false;
        public bool IsPointerOverGameObject(int pointerId) => false;
    }
}

namespace UnityEngine
{
    public sealed class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
    }

    /// <summary>Groups UI: alpha and the interactable/raycast flags that children's Selectables obey.</summary>
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
        public bool ignoreParentGroups;
    }

    public sealed class Canvas : Behaviour
    {
        public bool overrideSorting;
        public int sortingOrder;
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;
    using UnityEngine.EventSystems;

    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        string m_text = "";
        public string text { get => m_text; set => m_text = value ?? ""; }
        public Font font;
        public int fontSize = 14;
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        float m_fillAmount = 1f;
        public float fillAmount { get => m_fillAmount; set => m_fillAmount = Mathf.Clamp01(value); }

        /// <summary>Sizes the RectTransform to the sprite's pixels (at the canvas' 100 reference pixels per unit).</summary>
        public void SetNativeSize()
        {
            if (sprite != null && transform is RectTransform rt)
                rt.sizeDelta = sprite.rect.size * (100f / sprite.pixelsPerUnit);
        }
    }

    public class Outline : UIBehaviour
    {
        public Color effectColor = new Color(0, 0, 0, 0.5f);
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;

        /// <summary>Interactable, and not locked by a CanvasGroup above it.</summary>
        public bool IsInteractable()
        {
            if (!interactable) return false;
            for (var t = transform; t != null; t = t.parent)
            {
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (g.enabled && !g.interactable) return false;
                    if (g.enabled && g.ignoreParentGroups) return true;
                }
            }
            return true;
        }
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    /// <summary>Keeps its value within [minValue, maxValue]; onValueChanged fires on every change.</summary>
    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();

        float m_min, m_max = 1f, m_value;

        public float minValue { get => m_min; set { if (m_min == value) return; m_min = value; Set(m_value); } }
        public float maxValue { get => m_max; set { if (m_max == value) return; m_max = value; Set(m_value); } }
        public float value { get => m_value; set => Set(value); }

        void Set(float v)
        {
            v = m_max < m_min ? Mathf.Clamp(v, m_max, m_min) : Mathf.Clamp(v, m_min, m_max);
            if (v == m_value) return;
            m_value = v;
            onValueChanged.Invoke(v);
        }
    }

    public class InputField : Selectable
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        public SubmitEvent onEndEdit = new SubmitEvent();

        /// <summary>The Text that shows the input; it follows text.</summary>
        public Text textComponent;

        string m_text = "";
        public string text
        {
            get => m_text;
            set
            {
                m_text = value ?? "";
                if (textComponent != null) textComponent.text = m_text;
            }
        }
    }
}
