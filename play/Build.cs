using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Play
{
    /// <summary>Small helpers for building scene objects in code.</summary>
    public static class Build
    {
        /// <summary>A new object under parent (null: a root), active unless told otherwise.</summary>
        public static GameObject Obj(string name, Transform parent, bool active = true)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            go.SetActive(active);
            return go;
        }

        public static GameObject Obj(string name, GameObject parent, bool active = true)
        {
            return Obj(name, parent == null ? null : parent.transform, active);
        }

        /// <summary>A UI object with a RectTransform.</summary>
        public static GameObject UI(string name, GameObject parent, bool active = true)
        {
            var go = Obj(name, parent, active);
            go.AddComponent<RectTransform>();
            return go;
        }

        public static Text Text(string name, GameObject parent, string text = "")
        {
            var t = UI(name, parent).AddComponent<Text>();
            t.text = text;
            return t;
        }

        public static Image Image(string name, GameObject parent, Sprite sprite = null)
        {
            var i = UI(name, parent).AddComponent<Image>();
            i.sprite = sprite;
            return i;
        }

        /// <summary>A button with an Image, a "Text" child holding its label, and its click handler.</summary>
        public static Button Button(string name, GameObject parent, string label, UnityAction onClick)
        {
            var go = UI(name, parent);
            go.AddComponent<Image>();
            var b = go.AddComponent<Button>();
            if (label != null) Text("Text", go, label);
            if (onClick != null) b.onClick.AddListener(onClick);
            return b;
        }

        public static Slider Slider(string name, GameObject parent, float min, float max, float value)
        {
            var s = UI(name, parent).AddComponent<Slider>();
            s.minValue = min;
            s.maxValue = max;
            s.value = value;
            return s;
        }

        /// <summary>
        /// Blank placeholder art: a w x h pixel texture, pivot at the centre, 100 pixels to a unit
        /// (so bounds are w/100 x h/100 and pivot is (w/2, h/2) in pixels).
        /// </summary>
        public static Sprite BlankSprite(string name, int w, int h)
        {
            var tex = new Texture2D(w, h);
            tex.name = name;
            var s = Sprite.Create(tex, new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f), 100f);
            s.name = name;
            return s;
        }

        public static T Add<T>(GameObject go) where T : Component
        {
            return go.AddComponent<T>();
        }
    }
}
