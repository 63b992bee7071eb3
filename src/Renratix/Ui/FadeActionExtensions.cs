using UnityEngine;

using System.Collections.Generic;

using UnityEngine.UI;

namespace Renratix.Ui {
    public static class FadeActionExtensions {
        /// <summary>
        /// Yields fadable components under obj, inactive children included.
        /// </summary>
        private static IEnumerable<Component> Fadables(GameObject obj) {
            foreach (NinePoint np in obj.GetComponentsInChildren<NinePoint>(true)) {
                yield return np;
            }
            foreach (SpriteRenderer sprite in obj.GetComponentsInChildren<SpriteRenderer>(true)) {
                yield return sprite;
            }
            foreach (MeshRenderer mesh in obj.GetComponentsInChildren<MeshRenderer>(true)) {
                // A mesh that also carries a NinePoint is skipped, so it is faded through the
                // NinePoint only.
                if (!mesh.GetComponent<NinePoint>()) {
                    yield return mesh;
                }
            }
            foreach (CanvasRenderer canvasRenderer in obj.GetComponentsInChildren<CanvasRenderer>(true)) {
                yield return canvasRenderer;
            }
        }

        /// <summary>
        /// Animates the fade of all the fadable things in this game object to the target opacity.
        /// </summary>
        public static DurationAction FadeTo(this GameObject obj, float duration, float opacity) {
            var headAction = new CompositeAction();
            foreach (Component fadable in Fadables(obj)) {
                // Each fadable starts from its own current opacity when the fade begins.
                headAction &= new FadeAction(fadable, duration, opacity);
            }
            return headAction;
        }

        /// <summary>
        /// Animates the fade of all the fadable things in this game object, according to the curve specified by the
        /// binomial defined by the passed in values.
        /// </summary>
        public static DurationAction Fade(this GameObject obj, float duration, float startOpacity, float endOpacity) {
            var headAction = new CompositeAction();
            foreach (Component fadable in Fadables(obj)) {
                headAction &= new FadeAction(fadable, duration, startOpacity, endOpacity);
            }
            return headAction;
        }

        /// <summary>
        /// Animates the fade of all the fadable things in this game object, from invisible to their current opacity.
        /// </summary>
        public static IAction FadeIn(this GameObject obj, float duration) {
            // The object is turned on before fading so components update and the first frame is
            // visible.
            var enableAction = new RunnableAction(() => {
                obj.SetActive(true);
            }, 0);

            var headAction = new CompositeAction();
            foreach (Component fadable in Fadables(obj)) {
                // Fades from 0 up to the opacity each component has when the fade starts.
                headAction &= new FadeAction(fadable, duration, 0, true);
            }
            return enableAction.Then(headAction);
        }

        /// <summary>
        /// Animates the fade of all the fadable things in this game object, from visible to invisible over the given
        /// duration.  The game object is disabled at the end of the animation, and the opacity of any image components
        /// is restored to its value from before the fade.
        /// </summary>
        public static IAction FadeOut(this GameObject obj, float duration) {
            // The list is built now so the same components are later restored.
            var fadables = new List<Component>();
            foreach (Component fadable in Fadables(obj)) {
                fadables.Add(fadable);
            }

            var restoreOpacity = new CompositeAction();
            DurationAction fadeTo = obj.FadeTo(duration, 0);
            // Runs before the fade, capturing each current opacity into restore actions that are
            // appended to the composite before it runs.
            var captureOpacity = new RunnableAction(() => {
                foreach (Component fadable in fadables) {
                    restoreOpacity &= new FadeAction(fadable);
                }
            }, 0);
            var disableAction = new RunnableAction(() => {
                obj.SetActive(false);
            }, 0);

            // Order matters: capture, fade to 0, deactivate, then restore opacity on the now
            // inactive object so a later show is at full opacity.
            return new SequenceAction(captureOpacity, fadeTo, disableAction, restoreOpacity);
        }
    }

    /// <summary>
    /// Adapts the two step fade action using bezier to handle AudioSources.  Opacity is irrelevant for this action; we
    /// treat it as a volume bezier curve.
    /// </summary>
    public class FadeAudioAction : BezierAction {
        // Determines if the first control point is the start opacity or not.
        private bool resetFirstPoint;

        /// <summary>
        /// Volume is animated along the same curve logic used for opacity.
        /// </summary>
        private AudioSource source;

        public FadeAudioAction(AudioSource source, float duration, float startVolume, float endVolume) :
                this(source, duration, new[] { startVolume, endVolume }, false) { }

        public FadeAudioAction(AudioSource source, float duration, float endVolume) :
                this(source, duration, new[] { 0f, endVolume }, true) { }

        public FadeAudioAction(AudioSource source, float volume) :
                this(source, 0, new[] { volume }, false) { }

        public FadeAudioAction(AudioSource source, float duration, float[] controlPoints,
                bool shouldResetFirstPoint) : base(duration, new[] { controlPoints }) {
            this.source = source;
            resetFirstPoint = shouldResetFirstPoint;
        }

        protected override void PrepareForFirstUpdate() {
            if (resetFirstPoint) {
                // Read at the first update, so the fade starts from whatever volume is playing
                // then.
                ControlPoints[0][0] = source.volume;
            }
        }

        protected override void Update(float[] values) {
            source.volume = values[0];
        }
    }
}
