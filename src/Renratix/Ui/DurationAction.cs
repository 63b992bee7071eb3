using System;
using System.Collections;

using UnityEngine;

namespace Renratix.Ui {
    /// The base for any synchronous action implemented in Renratix.
    public abstract class DurationAction : IAction {
        /// <summary>
        /// The base for timed actions: Elapsed counts up and is clamped to Duration.
        /// </summary>
        public DurationAction(float duration) {
            Duration = duration;
        }

        ///  The total duration of the Action.
        public float Duration { get; protected set; }

        /// The time elapsed since the start of the action.
        public float Elapsed { get; protected set; }

        /// <summary>
        /// Performs any updates necessary to complete this unit of time.  Returns true if the action has completed.  Any
        /// implementers of Update should also update Elapsed.
        /// </summary>
        public virtual bool Update(float dt) {
            Elapsed += dt;
            // Overshoot is clamped, so Elapsed never exceeds Duration after an update.
            if (Elapsed >= Duration) {
                Elapsed = Duration;
                return true;
            }
            return false;
        }

        /// Resets an action to the 0 position so it can start from the beginning (again).
        public virtual void Rewind() {
            Elapsed = 0;
        }

        public IEnumerator AsCoroutine(bool ignoreTimeScale = false) {
            bool finished = false;
            do {
                // The first step runs right away with the current frame's delta, before the first
                // yield.
                finished = Update(ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime);
                yield return null;
            } while (!finished);
        }

        public virtual void Finish() {
            Elapsed = Duration;
        }

        /// <summary>
        /// Chains two actions into a CompositeAction, which performs both actions at the same time.  Useful for
        /// animating a few values at once.
        /// </summary>
        public static CompositeAction operator &(DurationAction first, IAction second) {
            return first.And(second);
        }

        public static SequenceAction operator +(DurationAction first, IAction second) {
            return first.Then(second);
        }

        public static SequenceAction operator +(DurationAction first, float time) {
            return first.ThenWait(time);
        }

        public static SequenceAction operator +(float time, DurationAction action) {
            // A zero-work runnable of the given length serves as a leading wait.
            return new RunnableAction(null, time).Then(action);
        }

        public static SequenceAction operator +(DurationAction first, RunnableAction.DoAction action) {
            return first.ThenRun(action);
        }

        public static RepeatAction operator *(DurationAction first, int count) {
            // A negative count or int.MaxValue means repeat forever.
            if (count == int.MaxValue || count < 0) {
                return first.RepeatForever();
            }
            return first.Repeat(count);
        }
    }
}
