using System;
using System.Collections.Generic;

namespace Renratix.Ui {
    /// Runs actions one after another; time left over when one ends goes on to the next in the same update.
    public class SequenceAction : DurationAction {
        private readonly List<IAction> actions = new List<IAction>();

        // The index of the action that runs now.
        private int current;

        public SequenceAction(params IAction[] actions) : base(0) {
            foreach (IAction action in actions) {
                Append(action);
            }
        }

        /// Adds an action at the end of the sequence.
        public SequenceAction Append(IAction action) {
            actions.Add(action);
            Duration += action.Duration;
            return this;
        }

        public override bool Update(float dt) {
            while (current < actions.Count) {
                IAction next = actions[current];
                float duration = next.Duration;
                if (dt <= 0 && duration > 0) {
                    return false;
                }
                float remaining = Math.Max(duration - next.Elapsed, 0);
                bool done = next.Update(dt);
                Elapsed += done ? Math.Min(remaining, dt) : dt;
                if (!done) {
                    return false;
                }
                dt -= remaining;
                current++;
            }
            return true;
        }

        /// Finishes the actions that have not run yet, in order; those that already ran are left alone.
        public override void Finish() {
            while (current < actions.Count) {
                // Moved past before Finish, so an action that finishes the sequence again does not run twice.
                IAction action = actions[current++];
                action.Finish();
            }
            base.Finish();
        }

        public override void Rewind() {
            base.Rewind();
            foreach (IAction action in actions) {
                action.Rewind();
            }
            current = 0;
        }
    }
}
