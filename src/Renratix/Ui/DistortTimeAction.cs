using UnityEngine;

namespace Renratix.Ui {
    /// Distorts the time spent on an action to give it a particular feel.
    /// Intended for use with a RunnableAction to allow users to programmatically easize whatever the action does, since
    /// we can't manipulate the output of a DelegateAction.
    public class DistortTimeAction : DurationAction {
        /// Function used to distort the time coordinates.  If the action should be .4 of the way through when .8 of
        /// its duration has passed, the EaseFunction should return .4 when passed in .8.
        public delegate float EaseFunction(float t);

        /// <summary>
        /// Maps the outer action's progress to how far the inner action should have progressed.
        /// </summary>
        private EaseFunction easeFunction;
        private IAction action;

        /// <summary>
        /// Takes the wrapped action's duration; the easing only reshapes time within it.
        /// </summary>
        public DistortTimeAction(IAction action, EaseFunction function) : base(action.Duration) {
            this.action = action;
            easeFunction = function;
        }

        public override bool Update(float dt) {
            bool done = base.Update(dt);
            // Check division by zero.
            float t = Duration == 0 ? 1 : Elapsed / Duration;
            float innerTime = easeFunction(t);
            // Only the difference between eased and already elapsed time is passed on. E.g. 2 s
            // duration, eased t 0.4, inner elapsed 0.6 gives a 0.2 s step.
            float delta = innerTime * Duration - action.Elapsed;
            // A curve that dips backward never rewinds the inner action; negative steps are
            // skipped.
            if (delta > 0) {
                action.Update(delta);
            }
            if (done) {
                // The last eased step may not land exactly on the end, so Finish makes sure the
                // inner action completes.
                action.Finish();
            }
            return done;
        }

        public override void Finish() {
            action.Finish();
            base.Finish();
        }

        public override void Rewind() {
            base.Rewind();
            action.Rewind();
        }

        public static EaseFunction BezierEaseFunction(float[] controlPoints) {
            // The length check makes the one-point branch below unreachable.
            if (controlPoints.Length < 2) {
                throw new System.ArgumentException("A distort time action must have an order of at least 2");
            }
            if (controlPoints[0] != 0) {
                throw new System.ArgumentException("The first element in a distort time action's control points must be 0");
            }
            if (controlPoints[controlPoints.Length - 1] != 1) {
                throw new System.ArgumentException("The last element in a distort time action's control points must be 1");
            }
            // We only support curves that eventually get around to their destination.
            for (int i = 1; i < controlPoints.Length; ++i) {
                // Non-decreasing points keep the eased time from going backward, since backward
                // steps are dropped in Update.
                if (controlPoints[i - 1] > controlPoints[i]) {
                    throw new System.ArgumentException(
                            "The elements in a distort time action's control points must be monotonically increasing");
                }
            }
            return t => {
                switch (controlPoints.Length) {
                    case 1:
                        return controlPoints[0];

                    // These cases are copied from the BezierAction where they are me being lazy.  We could do a better kind
                    // of caching on these, but I think for now, interpolation is probably easily fast enough, and I'd rather
                    // be lazy than fancy.
                    case 2:
                        return (controlPoints[1] - controlPoints[0]) * t + controlPoints[0];
                    case 3:
                        float inverse = 1 - t;
                        float inverseSq = inverse * inverse;
                        return inverseSq*controlPoints[0] +
                                2f*inverse*t*controlPoints[1] +
                                t*t*controlPoints[2];

                    default:
                        // Magic generalization from the wikipedia article site, which shows that beziers have binomial
                        // forms.
                        int order = controlPoints.Length - 1;
                        float ret = 0;
                        float inv = 1 - t;
                        for (var j = 0; j <= order; ++j) {
                            var temp = (
                                Mathf.Pow(inv, order - j) *
                                Mathf.Pow(t, j) *
                                Renratix.Util.MathUtilities.Binomial(order, j)
                            );
                            ret += (
                                temp *
                                controlPoints[j]
                            );
                        }
                        return ret;
                }
            };
        }

        public static EaseFunction PolynomialEaseFunction(float power) {
            // Written as !(power > 0) so NaN is rejected as well as zero and negatives.
            if (!(power > 0)) {
                throw new System.ArgumentException("Bad power " + power + "; powers must be positive");
            }
            return t => Renratix.Util.MathUtilities.TweenTime(t, power);
        }
    }

    public static class DistortTimeExtensions {
        public static DistortTimeAction Ease(this DurationAction originalAction, DistortTimeAction.EaseFunction function) {
            return new DistortTimeAction(originalAction, function);
        }

        public static DistortTimeAction EaseIn(this DurationAction originalAction) {
            // Points 0, .1, .15, 1 keep early progress slow and finish fast.
            return Ease(originalAction, DistortTimeAction.BezierEaseFunction(new float[] { 0, .1f, .15f, 1 }));
        }

        public static DistortTimeAction EaseOut(this DurationAction originalAction) {
            // Points 0, .85, .9, 1 give fast early progress that slows toward the end.
            return Ease(originalAction, DistortTimeAction.BezierEaseFunction(new float[] { 0, .85f, .9f, 1 }));
        }

        public static DistortTimeAction EaseInEaseOut(this DurationAction originalAction) {
            return Ease(originalAction, DistortTimeAction.BezierEaseFunction(new float[] { 0, .1f, .9f, 1 }));
        }

        public static DistortTimeAction EasePolynomial(this DurationAction originalAction, float power) {
            return Ease(originalAction, DistortTimeAction.PolynomialEaseFunction(power));
        }
    }
}
