// What of the UI a player sees and can use: canvases, canvas groups and selectables.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    internal static class UiQuery
    {
        /// <summary>
        /// Shown on screen: active, every Canvas above it enabled, every CanvasGroup above it with
        /// alpha above zero, and under some Canvas at all.
        /// </summary>
        public static bool IsVisible(Component component)
        {
            if (component == null || !component.gameObject.activeInHierarchy) return false;
            bool underCanvas = false;
            for (Transform t = component.transform; t != null; t = t.parent)
            {
                Canvas canvas = t.GetComponent<Canvas>();
                if (canvas != null)
                {
                    if (!canvas.enabled) return false;
                    underCanvas = true;
                }
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && group.alpha <= 0f) return false;
            }
            return underCanvas;
        }

        /// <summary>
        /// Every enabled CanvasGroup above lets the pointer through (interactable and blocksRaycasts),
        /// up to one that ignores its parents.
        /// </summary>
        public static bool GroupsInteractable(Component component)
        {
            for (Transform t = component.transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                {
                    if (!group.enabled) continue;
                    if (!group.interactable || !group.blocksRaycasts) return false;
                    if (group.ignoreParentGroups) return true;
                }
            }
            return true;
        }

        /// <summary>
        /// Visible, enabled and interactable (a Selectable's own flag too), with every group above
        /// letting the pointer through.
        /// </summary>
        public static bool IsUsable(Behaviour control)
        {
            if (!IsVisible(control) || !control.enabled || !GroupsInteractable(control)) return false;
            return !(control is Selectable selectable) || selectable.interactable;
        }

        public static IEnumerable<T> Visible<T>() where T : Component =>
            Engine.Components<T>().Where(IsVisible);

        public static IEnumerable<T> Usable<T>() where T : Behaviour =>
            Engine.Components<T>().Where(IsUsable);

        /// <summary>
        /// The object's name, any case. A name with slashes names the object and then ancestors
        /// above it in order, e.g. "DialogueBox/Continue" when two buttons share a name.
        /// </summary>
        public static bool Named(Component component, string name)
        {
            string[] parts = name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return false;
            Transform t = component.transform;
            if (!SameName(t, parts[parts.Length - 1])) return false;
            for (int i = parts.Length - 2; i >= 0; i--)
            {
                do
                {
                    t = t.parent;
                }
                while (t != null && !SameName(t, parts[i]));
                if (t == null) return false;
            }
            return true;
        }

        private static bool SameName(Transform t, string name) =>
            string.Equals(t.name, name, StringComparison.OrdinalIgnoreCase);

        /// <summary>The nearest Canvas above (or on) the component.</summary>
        public static Canvas CanvasOf(Component component)
        {
            for (Transform t = component.transform; t != null; t = t.parent)
            {
                Canvas canvas = t.GetComponent<Canvas>();
                if (canvas != null) return canvas;
            }
            return null;
        }

        /// <summary>Product of the CanvasGroup alphas from the transform up.</summary>
        public static float Alpha(Transform transform)
        {
            float alpha = 1f;
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled) alpha *= group.alpha;
            }
            return alpha;
        }

        public static string Path(Transform transform)
        {
            var names = new List<string>();
            for (Transform t = transform; t != null; t = t.parent) names.Add(t.name);
            names.Reverse();
            return string.Join("/", names);
        }

        /// <summary>Path from (not including) the ancestor down to the transform.</summary>
        public static string PathFrom(Transform ancestor, Transform transform)
        {
            var names = new List<string>();
            for (Transform t = transform; t != null && t != ancestor; t = t.parent) names.Add(t.name);
            names.Reverse();
            return string.Join("/", names);
        }
    }
}
