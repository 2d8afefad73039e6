// Small building blocks for the scenes and prefabs: objects, colliders and UI controls.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    internal static class Kit
    {
        /// <summary>A scene root. Engine.RegisterScene's builder runs with Awake held back until it
        /// returns, so every component is wired before it wakes, as when Unity loads a scene.</summary>
        public static GameObject Root(string name, Vector3 position = default, int layer = 0, bool rect = false)
        {
            var go = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            go.layer = layer;
            go.transform.position = position;
            return go;
        }

        /// <summary>A child at a local position, on the parent's layer unless given.</summary>
        public static GameObject Child(GameObject parent, string name, Vector3 local = default, int layer = -1)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = local;
            go.layer = layer >= 0 ? layer : parent.layer;
            return go;
        }

        /// <summary>Adds a component and sets its serialized fields: name, value, name, value...</summary>
        public static T Add<T>(this GameObject go, params object[] pairs) where T : Component
        {
            T c = go.GetComponent<T>();
            if (c == null)
            {
                c = go.AddComponent<T>();
            }
            return Wire.Fill(c, pairs);
        }

        public static BoxCollider Box(GameObject go, Vector3 size, Vector3 center = default, bool trigger = false)
        {
            var box = go.AddComponent<BoxCollider>();
            box.size = size;
            box.center = center;
            box.isTrigger = trigger;
            return box;
        }

        public static SphereCollider Sphere(GameObject go, float radius, bool trigger)
        {
            var sphere = go.AddComponent<SphereCollider>();
            sphere.radius = radius;
            sphere.isTrigger = trigger;
            return sphere;
        }

        public static CharacterController Controller(GameObject go, float radius, float height)
        {
            var cc = go.AddComponent<CharacterController>();
            cc.radius = radius;
            cc.height = height;
            cc.center = new Vector3(0f, height * 0.5f, 0f);
            return cc;
        }

        /// <summary>An Animator whose default state loops; the others are added with State.</summary>
        public static Animator Animator(GameObject go, string idle)
        {
            var animator = go.AddComponent<Animator>();
            animator.AddState(idle, 1f, isDefault: true, loop: true);
            return animator;
        }

        /// <summary>A state played by trigger, sending the events (time, method) to the object.</summary>
        public static Animator State(this Animator animator, string name, float length, string trigger,
            params (float time, string method)[] events)
        {
            animator.AddState(name, length, trigger);
            foreach ((float time, string method) in events)
            {
                animator.AddEvent(name, time, method);
            }
            return animator;
        }

        public static int Mask(params string[] layers) => LayerMask.GetMask(layers);

        // ---- UI ----------------------------------------------------------------------------

        public static GameObject Ui(GameObject parent, string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null)
            {
                go.transform.SetParent(parent.transform, false);
                go.layer = parent.layer;
            }
            return go;
        }

        /// <summary>A canvas with a CanvasGroup; a root when parent is null.</summary>
        public static GameObject Canvas(GameObject parent, string name, out Canvas canvas, out CanvasGroup group)
        {
            GameObject go = parent == null ? Root(name, default, 5, true) : Ui(parent, name);
            canvas = go.AddComponent<Canvas>();
            group = go.AddComponent<CanvasGroup>();
            return go;
        }

        public static TextMeshProUGUI Text(GameObject parent, string name, string text)
        {
            var label = Ui(parent, name).AddComponent<TextMeshProUGUI>();
            label.text = text;
            return label;
        }

        public static Image Image(GameObject parent, string name) => Ui(parent, name).AddComponent<Image>();

        /// <summary>A button named for what it does, with its label and the UI sounds.</summary>
        public static Button Button(GameObject parent, string name, string label = null)
        {
            GameObject go = Ui(parent, name);
            go.AddComponent<Image>();
            var button = go.AddComponent<Button>();
            go.AddComponent<UIButtonSound>();
            Text(go, "Label", label ?? name);
            return button;
        }

        public static Slider Slider(GameObject parent, string name, float value)
        {
            var slider = Ui(parent, name).AddComponent<Slider>();
            slider.minValue = 0f;
            slider.maxValue = 1f;
            slider.value = value;
            return slider;
        }
    }
}
