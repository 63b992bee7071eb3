using System;
using System.Collections.Generic;

using UnityEngine;
using Object = System.Object;

namespace Renratix.Ui {
    /// Runs multiple actions concurrently.
    public class CompositeAction : DurationAction {
        // We swap out array elements that have finished and keep the far less volatile memory of the array itself.

        // The actions owned by the CompositeAction.
        private IAction[] actions;

        // The number of actions in this.actions.
        private int actionCount;

        // The number of elements in this.actions that represent our underlying actions (as opposed to garbage).
        private int activeActionCount;

        /// <summary>
        /// Copies the collection, so later changes to actionsList don't affect this composite.
        /// </summary>
        public CompositeAction(ICollection<IAction> actionsList) : base(0) {
            actions = new IAction[actionsList.Count];
            activeActionCount = 0;
            foreach (IAction action in actionsList) {
                actions[activeActionCount++] = action;
            }
            actionCount = activeActionCount;
            SetDuration();
        }

        public CompositeAction(params IAction[] actions) : base(0) {
            // The params array is used directly, not copied, and finished actions are packed
            // within it.
            this.actions = actions;
            activeActionCount = actions.Length;
            actionCount = activeActionCount;
            SetDuration();
        }

        /// The number of actions managed by this CompositeAction.
        public int Count {
            get { return actionCount; }
        }

        private void SetDuration() {
            Duration = 0f;
            for (int i = 0; i < activeActionCount; ++i) {
                float actionDuration = actions[i].Duration;
                if (Duration < actionDuration) {
                    Duration = actionDuration;
                }
            }
        }

        /// <summary>
        /// Still-running actions are packed to the front in place; order is kept and finished ones
        /// are dropped without allocating.
        /// </summary>
        public override bool Update(float dt) {
            Elapsed += dt;
            int i = 0;
            for (int j = 0; j < activeActionCount; ++j) {
                IAction curAction = actions[j];
                bool done = curAction.Update(dt);
                actions[i] = curAction;
                if (!done) {
                    ++i;
                }
            }
            activeActionCount = i;
            // Completion depends on the children finishing, not on Elapsed reaching Duration.
            return activeActionCount == 0;
        }

        public override void Finish() {
            base.Finish();
            for (int i = 0; i < activeActionCount; ++i) {
                actions[i].Finish();
            }
            // Only still-active children are finished, because those already done were dropped
            // from the active range.
            activeActionCount = 0;
        }

        public override void Rewind() {
            throw new NotSupportedException();
        }

        public CompositeAction And(IAction with) {
            if (Elapsed > 0) {
                Debug.Log("Adding an action to a CompositeAction that has already started. This is bad juju.");
            }
            if (with == null) {
                return this;
            }
            // Growth doubles the array; an empty array grows to two slots.
            if (activeActionCount == actions.Length) {
                // if we are out of space, double or allocate new space.
                var newActions = new IAction[Math.Max(actions.Length, 1) * 2];
                Array.Copy(actions, newActions, actions.Length);
                actions = newActions;
            }
            actions[activeActionCount++] = with;
            ++actionCount;
            // The composite lasts as long as its longest child.
            float actionDuration = with.Duration;
            if (actionDuration > Duration) {
                Duration = actionDuration;
            }
            return this;
        }
    }
}
