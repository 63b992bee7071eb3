using System;

using UnityEngine;
using UnityEngine.UI;

namespace Renratix.Ui {
    /// Adapts the two step fade action using bezier to handle Sprites and MeshRenderers
    public class FadeAction : BezierAction {
        /// Sets this fadable's opacity.  Null if this Fadable is not of a supported type.
        private SetOpacity setOpacity;
        private GetOpacity getOpacity;

        // Determines if the first control point is the start opacity or not.
        private bool resetFirstPoint;
        private bool resetLastPoint;

        /// <summary>
        /// Creates a fade action that will gently bring opacity from startOpacity to endOpacity.
        /// </summary>
        public FadeAction(
            Component theFadable,
            float duration,
            float startOpacity,
            float endOpacity) : base(duration,
                new [] { new [] { startOpacity, endOpacity } }
            ) {
            // The first control point holds startOpacity as given and is not read from the target.
            SetupOpacityMethods(theFadable);
            resetFirstPoint = false;
        }

        /// <summary>
        /// Creates a fade action that will gently bring opacity from the currently present opacity to endOpacity.
        /// </summary>
        public FadeAction(Component theFadable, float duration, float endOpacity) : base(duration,
            new [] { new [] { 0f, endOpacity } }) {
            SetupOpacityMethods(theFadable);
            resetFirstPoint = true;
        }

        /// <summary>
        /// Creates a fade action that will gently bring the opacity from startOpacity or endOpacity to the currently
        /// present opacity.
        ///
        /// If startOpacityGiven is true, the value of opacity will be the start point, otherwise it will be the end
        /// point.
        /// </summary>
        public FadeAction(Component theFadable, float duration, float opacity, bool startOpacityGiven) :
            base(duration, new [] { new float[2] }) {
            SetupOpacityMethods(theFadable);
            // The other end stays 0 until the first update replaces it with the live opacity.
            ControlPoints[0][startOpacityGiven ? 0 : 1] = opacity;
            resetFirstPoint = !startOpacityGiven;
            resetLastPoint = startOpacityGiven;
        }

        /// Creates a fade action that does not alter the opacity of the object.
        public FadeAction(Component theFadable) : this(theFadable, 0) {
            // Captures the opacity at construction, so running it later puts back that earlier
            // value.
            ControlPoints[0][0] = getOpacity();
        }

        /// <summary>
        /// Creates a fade action that sets the specified opacity at once.
        /// </summary>
        public FadeAction(Component theFadable, float opacity) : base(0,
            new [] { new [] { opacity }}) {
            SetupOpacityMethods(theFadable);
            resetFirstPoint = false;
        }

        /// <summary>
        /// Creates a fade action that will perform the specified fade curve over a given time period.
        /// </summary>
        public FadeAction(
            Component theFadable,
            float duration,
            float[] controlPoints,
            bool shouldResetFirstPoint) : base(duration, new[] { controlPoints }) {
            // Only the end points are checked; middle points may go below zero.
            if (controlPoints[0] < 0 || controlPoints[controlPoints.Length - 1] < 0) {
                throw new ArgumentException("Fade Actions must always start and end at an opacity above 0.");
            }

            SetupOpacityMethods(theFadable);
            resetFirstPoint = shouldResetFirstPoint;
        }

        protected override void PrepareForFirstUpdate() {
            if (resetFirstPoint) {
                ControlPoints[0][0] = getOpacity();
            }
            if (resetLastPoint) {
                ControlPoints[0][ControlPoints[0].Length - 1] = getOpacity();
            }
        }

        protected override void Update(float[] values) {
            setOpacity(values[0]);
        }

        /// <summary>
        /// CanvasGroup and CanvasRenderer come before Graphic, so such a component gets the alpha
        /// path meant for it.
        /// </summary>
        private void SetupOpacityMethods(Component theFadable) {
            if (theFadable is SpriteRenderer) {
                var renderer = (SpriteRenderer)theFadable;
                // Only alpha is written back; the RGB of the current colour is kept.
                setOpacity = a => {
                    Color color = renderer.color;
                    color.a = a;
                    renderer.color = color;
                };
                getOpacity = () => renderer.color.a;
            } else if (theFadable is MeshRenderer) {
                var renderer = (MeshRenderer)theFadable;
                setOpacity = a => {
                    Color c = renderer.material.color;
                    c.a = a;
                    renderer.material.color = c;
                };
                getOpacity = () => renderer.material.color.a;
            } else if (theFadable is CanvasGroup) {
                var group = (CanvasGroup)theFadable;
                setOpacity = a => group.alpha = a;
                getOpacity = () => group.alpha;
            } else if (theFadable is CanvasRenderer) {
                var renderer = (CanvasRenderer)theFadable;
                setOpacity = (a) => renderer.SetAlpha(a);
                getOpacity = () => renderer.GetAlpha();
            } else if (theFadable is Graphic) {
                var image = (Graphic)theFadable;
                setOpacity = a => {
                    Color color = image.color;
                    color.a = a;
                    image.color = color;
                };
                getOpacity = () => image.color.a;
            } else if (theFadable is NinePoint) {
                var np = (NinePoint)theFadable;
                setOpacity = a => {
                    Color c = np.Color;
                    c.a = a;
                    np.Color = c;
                };
                getOpacity = () => np.Color.a;
            }
        }

        delegate float GetOpacity();
        delegate void SetOpacity(float opacity);
    }
}
