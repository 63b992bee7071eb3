/*
 * A zero-length action whose Update returns whatever the supplied condition currently returns,
 * polled on each call. Finish and Rewind do nothing.
 */
using Renratix.Ui;
using System;

namespace Renratix.Ui
{
    public class WaitUntilConditionAction : IAction
    {
        Func<bool> Condition;

        public WaitUntilConditionAction(Func<bool> condition)
        {
            Condition = condition;
        }

        public float Duration { get { return 0; } }

        public float Elapsed { get { return 0; } }

        public virtual void Finish() { }

        public virtual bool Update(float dt)
        {
            return Condition();
        }

        public virtual void Rewind() { }
    }
}
