/*
 * An action that waits for an outside Finish call. Finish sets Signaled, fires an optional
 * Animator trigger and callback, and the next Update returns true.
 */
using UnityEngine;
using Renratix.Ui;

namespace Renratix.Ui
{
    public class WaitUntilSignaledAction : IAction
    {
        private Animator myAnimator;
        private OnSkipSignal signal;
        private string triggerName;

        public delegate void OnSkipSignal();
        public bool Signaled;

        public WaitUntilSignaledAction(Animator animator = null, OnSkipSignal skipSignal = null, string skipTrigger = "Skip")
        {
            myAnimator = animator;
            signal = skipSignal;
            triggerName = skipTrigger;
        }

        public float Duration { get { return 0; } }

        public float Elapsed { get { return 0; } }

        public virtual void Finish() {
            if (myAnimator != null)
            {
                myAnimator.SetTrigger(triggerName);
            }
            Signaled = true;

            if (signal != null)
            {
                signal();
            }
        }

        public virtual bool Update(float dt)
        {
            // The flag is consumed when read, so one Finish makes at most one Update return true.
            // A Rewind between Finish and the next Update drops the signal.
            bool ret = Signaled;
            Signaled = false;
            return ret;
        }

        public virtual void Rewind()
        {
            Signaled = false;
        }
    }
}
