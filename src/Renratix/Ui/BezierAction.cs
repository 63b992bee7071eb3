using System;
using UnityEngine;

using Renratix.Util;

namespace Renratix.Ui {
    /// <summary>
    /// A base class for actions that perform an action on one or more bezier curves.
    /// </summary>
    public abstract class BezierAction : DurationAction {
        /// <summary>
        /// Where the control points of the bezier curve will be specified.
        /// </summary>
        protected float[][] ControlPoints;
        private float[] outputValues;

        /// Describes how to apply the bezier curves calculated by this action.  The most recently calculated values are
        /// passed in as an array that contains 1-4 values (depending on the number of bezier curves used).
        protected abstract void Update(float[] values);

        private bool firstUpdate = true;

        /// <summary>
        /// Creates a bezier action.
        /// </summary>
        /// <param name="duration">The duration of the action, in seconds.</param>
        /// <param name="controlPoints">
        /// The control points of the bezier curve to calculate over.  The basic format is as follows:
        ///
        /// 1 curve:
        /// <code>{ { P0, P1 } }</code>
        ///
        /// 2 curves:
        /// <code>{ { Px0, Px1 }, { Py0, Py1 } }</code>
        ///
        /// 3 curves:
        /// <code>{ { Rx0, Rx1, Rx2 }, { Gy0, Gy1, Gy2 }, { Bz0, Bz1, Bz2 } }</code>
        ///
        /// 4 curves:
        /// <code>{ { P0, P1 }, { P0, P1 }, { P0, P1 }, { P0, P1 } }</code>
        ///
        /// It is also possible to use curves of different orders by using assigning curves different amounts of control
        /// points.
        ///
        /// The formula to calculate the bezier curve according to the time ('t' is time progress, 'p' is a control point):
        /// <code>total = (p0 * (1-t)^2) + 2(p1 * t(1-t)) + p2 * t^2)</code>
        ///
        /// This method allows for arbitrary-order bezier curves as well, using the method detailed here:
        /// https://en.wikipedia.org/wiki/B%C3%A9zier_curve#Generalization
        /// </param>
        public BezierAction(float duration, float[][] controlPoints) : base(duration) {
            if (controlPoints.Length == 0) {
                throw new ArgumentException("Bezier actions must have at least one array to animate over.");
            }
            for (int i = 0; i < controlPoints.Length; ++i) {
                if (controlPoints[i].Length == 0) {
                    throw new ArgumentException("Bezier action control arrays must have at least one value.");
                }
            }
            ControlPoints = controlPoints;
            outputValues = new float[controlPoints.Length];
        }

        /// <summary>
        /// The base update runs first so Elapsed is already clamped to Duration when t is taken,
        /// which keeps t within 0 to 1 on the last frame.
        /// </summary>
        public override bool Update(float dt) {
            bool done = base.Update(dt);
            // First-point resets are deferred to the first update rather than construction, so
            // they read the target's value when the action actually starts, not when it was
            // queued.
            if (firstUpdate) {
                firstUpdate = false;
                PrepareForFirstUpdate();
            }
            float t;
            // A zero duration jumps straight to the end of the curve, e.g. a one-shot "set"
            // action.
            if (Duration != 0) {
                t = Elapsed / Duration;
            } else {
                t = 1;
            }
            UpdateValues(t);
            Update(outputValues);
            return done;
        }

        public override void Finish() {
            base.Finish();
            // Finish sets Elapsed to Duration, so a zero-time update applies the end values
            // immediately.
            Update(0);
        }

        public override void Rewind() {
            // Clearing the flag lets a rewound action re-read the current value on its next first
            // update.
            firstUpdate = true;
            base.Rewind();
        }

        /// <summary>
        /// Called right before the first update of an action.  Some bezier actions will wish to reset certain control
        /// points to "all representative" values here.
        /// </summary>
        protected virtual void PrepareForFirstUpdate() {}

        /// <summary>
        /// One output per curve; each curve is evaluated independently and may have a different
        /// order.
        /// </summary>
        private void UpdateValues(float t) {
            for (int i = 0; i < ControlPoints.Length; ++i) {
                switch(ControlPoints[i].Length) {
                    case 1:
                        // A single control point is a constant, regardless of t.
                        outputValues[i] = ControlPoints[i][0];
                        break;
                    case 2:
                        // Linear interpolation; for points {0.2, 1} at t = 0.5 the output is 0.6.
                        outputValues[i] = (ControlPoints[i][1] - ControlPoints[i][0]) * t + ControlPoints[i][0];
                        break;
                    case 3:
                        // Quadratic Bernstein form; for points {0, 1, 0} at t = 0.5 the output is
                        // 0.25 + 0.5*1*... = 0.5.
                        float inverse = 1 - t;
                        float inverseSq = inverse * inverse;
                        outputValues[i] =
                                inverseSq*ControlPoints[i][0] +
                                2f*inverse*t*ControlPoints[i][1] +
                                t*t*ControlPoints[i][2];
                        break;
                    default:
                        // Magic generalization from the wikipedia article site, which shows that beziers have binomial
                        // forms.
                        int order = ControlPoints[i].Length - 1;
                        // Must be cleared because the loop below accumulates into an array reused
                        // between frames.
                        outputValues[i] = 0;
                        float inv = 1 - t;
                        // Sum over j of C(order, j) * (1-t)^(order-j) * t^j * Pj; for four points
                        // this is the cubic curve.
                        for (var j = 0; j <= order; ++j) {
                            var temp = (
                                    Mathf.Pow(inv, order - j) *
                                    Mathf.Pow(t, j) *
                                    MathUtilities.Binomial(order, j)
                            );
                            outputValues[i] += (
                                    temp *
                                    ControlPoints[i][j]
                            );
                        }
                        break;
                }
            }
        }

        /// Describes how to interpret the first element in a Bezier array of control points.
        ///
        /// If the BezierAction is a RelativeAction, FirstPointUnknown is treated the same as Relative.
        public enum OffsetType {
            /// The control point is the absolute value to animate towards.
            Absolute,
            /// The first control point is the value that we will animate away from (most likely the value the thing we
            /// are animating had when we started).
            FirstPointUnknown,
            /// The control point is the offset from the value that is currently there.
            Relative
        }
    }
}
