using System;
using UnityEngine;
using UnityEngine.UI;

namespace Renratix.Ui {
    /// Action that animates changes to an object's color, according to the bezier curve(s) specified.
    public class ColorAction : BezierAction {
        // Determines if we should reset the first control point to the thing's current value when we first start the
        // animation.
        private bool resetFirstPoint;

        // Sets the color of the object.  Uses delegates to avoid type checking on every update.
        private SetColor setColor;
        /// <summary>
        /// Both delegates stay null for an unsupported component type, and the first update would
        /// then fail on the call.
        /// </summary>
        private GetColor getColor;

        /// <summary>
        /// Constructs a new ColorAction that transitions from the starting color to the ending color linearly.
        /// </summary>
        public ColorAction(
            Component theColorable,
            float duration,
            Color startColor,
            Color endColor) :
                    this(
                        theColorable,
                        duration,
                        new [] {
                            new [] { startColor.r, endColor.r }, new [] { startColor.g, endColor.g },
                            new [] { startColor.b, endColor.b }, new [] { startColor.a, endColor.a }
                        },
                        false
                    ) { }

        /// <summary>
        /// Constructs a new ColorAction that transitions from the current color to the supplied color.
        /// </summary>
        public ColorAction(
            Component theColorable,
            float duration,
            Color endColor) :
                    this(
                        theColorable,
                        duration,
                        new [] {
                            new [] { 0f, endColor.r }, new [] { 0f, endColor.g },
                            new [] { 0f, endColor.b }, new [] { 0f, endColor.a }
                        },
                        true
                    ) { }

        /// <summary>
        /// Constructs a new ColorAction that just sets the color.
        /// </summary>
        public ColorAction(
            Component theColorable,
            Color endColor) :
                    this(
                        theColorable,
                        0,
                        new [] {
                            new [] { endColor.r }, new [] { endColor.g },
                            new [] { endColor.b }, new [] { endColor.a }
                        },
                        false
                    ) { }

        /// <summary>
        /// Constructs a new ColorAction that transitions from the color described by the first element in each controlPoints
        /// array to the color described by the last element in each control point array.
        ///
        /// At this time, only 3 or 4 control point arrays are supported.  If the alpha array is missing, the current
        /// alpha is kept.
        ///
        /// You can get some interesting butterfly effects by not matching up the control point arrays in exciting,
        /// dangerous ways.
        /// </summary>
        public ColorAction(
            Component theColorable,
            float duration,
            float[][] controlPoints,
            bool shouldResetFirstPoint) : base (duration, controlPoints) {
            // Curves are read as r, g, b and optionally a, so any other count is rejected.
            if (controlPoints.Length < 3 || controlPoints.Length > 4) {
                throw new ArgumentException("Color Actions must have either 3 or 4 control point arrays.");
            }
            resetFirstPoint = shouldResetFirstPoint;

            SetupColorMethods(theColorable);
        }

        private void SetupColorMethods(Component theColorable) {
            // Type checks happen once here; the delegates capture the cast reference so updates
            // skip them.
            if (theColorable is SpriteRenderer) {
                var renderer = (SpriteRenderer) theColorable;
                setColor = c => renderer.color = c;
                getColor = () => renderer.color;
            } else if (theColorable is MeshRenderer) {
                var renderer = (MeshRenderer) theColorable;
                // Accessing material on a MeshRenderer gives that renderer its own material
                // instance, so other objects sharing the material are not recoloured.
                setColor = c => renderer.material.color = c;
                getColor = () => renderer.material.color;
            } else if (theColorable is Graphic) {
                var image = (Graphic)theColorable;
                setColor = c => image.color = c;
                getColor = () => image.color;
            } else if (theColorable is NinePoint) {
                var np = (NinePoint)theColorable;
                setColor = c => np.Color = c;
                getColor = () => np.Color;
            } else if (theColorable is TextBox) {
                var tb = (TextBox)theColorable;
                setColor = c => tb.Color = c;
                getColor = () => tb.Color;
            }
        }

        protected override void PrepareForFirstUpdate() {
            if (resetFirstPoint) {
                // The 0f placeholders from the "from current color" constructor are overwritten
                // here with the live colour.
                Color cur = getColor();
                ControlPoints[0][0] = cur.r;
                ControlPoints[1][0] = cur.g;
                ControlPoints[2][0] = cur.b;
                // With only three curves there is no alpha curve to reset, and the current alpha
                // is kept in Update instead.
                if (ControlPoints.Length > 3) {
                    ControlPoints[3][0] = cur.a;
                }
            }
        }

        protected override void Update(float[] values) {
            float a;
            // A missing alpha curve re-reads the live alpha every frame, so other changes to alpha
            // are not overwritten.
            if (values.Length > 3) {
                a = values[3];
            } else {
                a = getColor().a;
            }
            setColor(new Color(values[0], values[1], values[2], a));
        }

        delegate Color GetColor();
        delegate void SetColor(Color color);
    }
}
