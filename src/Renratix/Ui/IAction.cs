namespace Renratix.Ui {
    /// A step of work that runs over time, driven by an ActionRunner or by an action that holds it.
    public interface IAction {
        /// The total duration of the action.
        float Duration { get; }

        /// The time elapsed since the start of the action.
        float Elapsed { get; }

        /// Performs the updates for this unit of time.  Returns true once the action has completed.
        bool Update(float dt);

        /// Jumps to the end state of the action.
        void Finish();

        /// Resets the action to its start so it can run again.
        void Rewind();
    }
}
