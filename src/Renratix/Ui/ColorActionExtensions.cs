/*
 * Builds one composite action that recolors every NinePoint, SpriteRenderer, MeshRenderer and
 * Graphic on a GameObject and its children, inactive ones included. Each found component gets its
 * own ColorAction, and all of them run at the same time.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Renratix.Ui {
    public static class ColorActionExtensions {
        public static IAction FadeColorTo(this GameObject obj, float duration, Color color) {
            // The &= operator calls CompositeAction.And, which adds the action to this same object
            // and returns it. The composite's Duration grows to match its longest child.
            var headAction = new CompositeAction();
            foreach (NinePoint np in obj.GetComponentsInChildren<NinePoint>(true)) {
                // This ColorAction constructor reads each component's own current color at its
                // first update and uses that as the start point.
                headAction &= new ColorAction(np, duration, color);
            }
            foreach (SpriteRenderer sprite in obj.GetComponentsInChildren<SpriteRenderer>(true)) {
                headAction &= new ColorAction(sprite, duration, color);
            }
            foreach (MeshRenderer mesh in obj.GetComponentsInChildren<MeshRenderer>(true)) {
                headAction &= new ColorAction(mesh, duration, color);
            }
            foreach (Graphic img in obj.GetComponentsInChildren<Graphic>(true)) {
                headAction &= new ColorAction(img, duration, color);
            }
            // With no matching components the composite holds no actions, so Update reports done
            // on its first call.
            return headAction;
        }

        /// Animates all the color properties of the game object and its children according to the passed in values.
        public static IAction FadeColor(this GameObject obj, float duration, Color startColor, Color endColor) {
            var headAction = new CompositeAction();
            foreach (NinePoint np in obj.GetComponentsInChildren<NinePoint>(true)) {
                // Unlike FadeColorTo, every component animates from the same given startColor
                // rather than its own color.
                headAction &= new ColorAction(np, duration, startColor, endColor);
            }
            foreach (SpriteRenderer sprite in obj.GetComponentsInChildren<SpriteRenderer>(true)) {
                headAction &= new ColorAction(sprite, duration, startColor, endColor);
            }
            foreach (MeshRenderer mesh in obj.GetComponentsInChildren<MeshRenderer>(true)) {
                headAction &= new ColorAction(mesh, duration, startColor, endColor);
            }

            foreach (Graphic img in obj.GetComponentsInChildren<Graphic>(true)) {
                headAction &= new ColorAction(img, duration, startColor, endColor);
            }
            return headAction;
        }
    }
}
