using System;
using System.Collections.Generic;
using UnityEngine;

namespace Renratix.Ui {
/// <summary>
/// A basic implementation of an action runner.
/// Use the concrete Action to wrap around ControlFuture.
/// </summary>
public class ActionRunner : MonoBehaviour
{
	/// <summary>
	/// If true, run the actions at the front of the array in parallel.
	/// They all get the current frame's duration, though.
	/// </summary>
	public bool RunInParallel = false;
	
	/// <summary>
	/// If true, the object is deleted after finishing actions.
	/// You may not use the object after calling finish().
	/// </summary>
	public bool DisposeOnFinish = false;
	
	/// <summary>
	/// Controls whether this method uses Time.deltaTime or Time.unscaledDeltaTime on update.
	/// Default false, uses Time.deltaTime.
	/// </summary>
	public bool UnscaledTime = false;

	/// <summary>
	/// Sentinal IAction used for implementing breakpoints.
	/// </summary>
	private class BreakPointAction : IAction
	{
        public BreakPointAction()
        {
        }

        public float Duration { get { return 0; } }

        public float Elapsed { get { return 0; } }

        public void Finish()
        {
            // Do nothing.
        }

        /// <summary>
        /// Completes at once with zero duration, so a sequential Update passes over a breakpoint
        /// within the same frame.
        /// </summary>
        public bool Update(float dt)
        {
            // Do nothing.
            return true;
        }

        public void Rewind()
        {
            // Do nothing.
        }

    }

	/// <summary>
	/// If false, FinishToNextBreakPoint does nothing.
	/// Default true, allow the runner to finish actions early.
	/// </summary>
	public bool Finishable = true;

	/// <summary>
	/// The actions, executed from front to back.
	/// </summary>
	private List<IAction> actions;

	/// <summary>
	/// Used when iterating through the actions, calling the update method.
	/// </summary>
	private int currentUpdatingIndex;

	/// <summary>
	/// Used when iterating through the actions, calling the update method.
	/// </summary>
	private int indexToRemove;

	public ActionRunner()
	{
		actions = new List<IAction>();
	}

	/// <summary>
	/// Adds an action to the end of the runner, optionally running it together with the last action.
	/// </summary>
	public virtual void AddAction(IAction action, bool compositeWithLastAction = false)
	{
		if (compositeWithLastAction && actions.Count > 0) {
			IAction lastAction = actions[actions.Count - 1];

			// A breakpoint is never folded into a composite; the new action goes after it instead.
			if (!(lastAction is BreakPointAction)) {
				action = new CompositeAction(new IAction[] { lastAction, action });
				actions.RemoveAt(actions.Count - 1);
			}
		}

		actions.Add(action);
	}

    /// <summary>
    /// Adds an action to the runner, calling the given delegate.
    /// Convenience method.
    /// </summary>
    public virtual void AddAction(RunnableAction.DoAction action)
    {
        AddAction(new RunnableAction(action), false);
    }

    public virtual void AddWait(float duration)
    {
        AddAction(new RunnableAction(null, duration), false);
    }

    /// <summary>
    /// Adds a (sentinal) break point to the list, stopping us from running FinishToNextBreakPoint once we got here.
    /// Note that if you don't add any actions, then the break point won't be added.
    /// </summary>
    public void AddBreakPoint()
    {
        // No breakpoint right after another, where a tap would stop at nothing.
        if (actions.Count > 0 && !(actions[actions.Count - 1] is BreakPointAction))
        {
            AddAction(new BreakPointAction(), false);
        }
    }

    /// <summary>
    /// Immediately plays actions in the given batch and removes them from the queue.
    /// This follows the same "fast pass" every-action batch associated with the old Play.tillNextBreakPoint.
    /// </summary>
    public void FinishToNextBreakPoint()
    {
        if (actions.Count > 0 && Finishable)
        {
            while (actions.Count > 0)
            {
                IAction action = actions[0];
                // Removed before Finish, so an action that edits the queue during Finish does not
                // see itself.
                actions.RemoveAt(0);
                //For each action in the given batch, play the end-state.
                action.Finish();

                if (action is BreakPointAction)
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Gets a copy of the action list.
    /// </summary>
    /// <returns>
    /// The actions.
    /// </returns>
    public List<IAction> GetActions()
    {
        return new List<IAction>(actions);
    }

    /// <summary>
    /// Remove the given action from the runner. 
    /// </summary>
    /// <param name='action'>
    /// The action to remove.
    /// </param>
    public virtual bool RemoveAction(IAction action)
    {
        int index = actions.IndexOf(action);
        if (index >= 0)
        {
            actions.RemoveAt(index);

            // Correct currentUpdatingId as we've deleted an object. There are several cases:
            if (indexToRemove == index)
            {
                // We've removed the index that the updating process was going to remove next --
                // indexToRemove applies to the NEW list, so set it to -1 and current index to a number
                // such that we'll (uselessly) increment index to another value that's <.
                indexToRemove = -1;
                currentUpdatingIndex--;
            }
            else if (indexToRemove > index)
            {
                // We've deleted an object before the one we want to delete next, so we need to correct the index.
                // Note the side-effect of having a location where we "knew" the object would be next.
                indexToRemove--;
                currentUpdatingIndex--;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Remove all actions from the runner.
    /// </summary>
    public virtual void RemoveAllActions()
    {
        actions.Clear();
        // -1 makes an in-progress parallel loop skip its removal and restart from index 0.
        currentUpdatingIndex = indexToRemove = -1;
    }

    /// <summary>
    /// Count the actions in the action runner.
    /// For debugging.
    /// </summary>
    public int Count { get { return actions.Count; } }

	/// <summary>
	/// Tick the action runner, applying changes to the actions within it, updating their states, and removing completed actions.
	/// </summary>
	public virtual void Update()
	{
        if (actions.Count > 0)
        {
            float dt = UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;

            if (RunInParallel)
            {
                //Set these up so that child actions finishing (and we remove them here) can correct for us having made a To-Do list.
                currentUpdatingIndex = 0;
                while (currentUpdatingIndex < actions.Count)
                {
                    // Set before each Update so that a RemoveAction call from inside the action
                    // can shift or cancel this removal.
                    indexToRemove = currentUpdatingIndex;
                    IAction a = actions[currentUpdatingIndex];
                    bool done = a.Update(dt);
                    if (done && indexToRemove >= 0)
                    {
                        actions.RemoveAt(indexToRemove);
                        currentUpdatingIndex--;
                    }

                    currentUpdatingIndex++;
                }
            }
            else
            {
                int iterateTo = actions.Count;
                while (iterateTo > 0)
                {
                    IAction next = actions[0];
                    float duration = next.Duration;

                    //If this is true, we're more iterating through empties in an infinite-duration sequence -- we just need to tick the first one.
                    if (dt <= 0 && duration > 0) break;

                    float elapsed = next.Elapsed;
                    bool done = next.Update(dt);
                    if (!done) break;

                    //Note that since we're running in sequence, we want to account for some of the dt within the next action.
                    dt -= Math.Max(duration - elapsed, 0);
                    actions.Remove(next);

                    //Not in parallel, so account for the update using sequence, plus the removal.
                    iterateTo = Math.Min(iterateTo - 1, actions.Count);
                }
            }
        }

        if (DisposeOnFinish && actions.Count == 0)
        {
            Destroyed = true;
            // Destroys only this component, not its GameObject.
            Destroy(this);
        }
	}

	public bool Destroyed { get; set; }
}

}
