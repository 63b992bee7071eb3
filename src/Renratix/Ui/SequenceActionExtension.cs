namespace Renratix.Ui {
    /// Extensions that chain actions to run one after another.
    public static class SequenceActionExtension {
        /// Runs next after first; a sequence on the left is extended in place.
        public static SequenceAction Then(this IAction first, IAction next) {
            if (first is SequenceAction) {
                return (first as SequenceAction).Append(next);
            }
            return new SequenceAction(first, next);
        }

        /// Calls action once first has finished.
        public static SequenceAction ThenRun(this IAction first, RunnableAction.DoAction action) {
            return first.Then(new RunnableAction(action));
        }

        /// Waits the given time once first has finished.
        public static SequenceAction ThenWait(this IAction first, float seconds) {
            return first.Then(new RunnableAction(null, seconds));
        }
    }
}
