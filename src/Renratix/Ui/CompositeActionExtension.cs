using UnityEngine;

namespace Renratix.Ui {
    /// Extensions that allow a user to chain DurationActions together to compose them.
    public static class CompositeActionExtension {
        /// <summary>
        /// Chains two actions into a CompositeAction, which performs both actions at the same time.  Useful for
        /// animating a few values at once.
        /// </summary>
        /// <returns>A CompositeAction that combines the first and second actions</returns>
        public static CompositeAction And(this IAction first, IAction with) {
            // Always returns a CompositeAction so chained calls can keep appending.
            if (with == null) {
                if (first is CompositeAction) {
                    return first as CompositeAction;
                }
                return new CompositeAction(first);
            }

            if (first is CompositeAction) {
                return (first as CompositeAction).And(with);
            }
            // The composite on the right is reused, so its existing actions come first and first
            // is appended.
            if (with is CompositeAction) {
                return (with as CompositeAction).And(first);
            }
            return new CompositeAction(first, with);
        }
    }
}
