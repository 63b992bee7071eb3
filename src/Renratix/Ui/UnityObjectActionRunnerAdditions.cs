using UnityEngine;

namespace Renratix.Ui {
    /// <summary>
    /// Per-object helpers that queue actions on a GameObject's ActionRunner, creating one on first
    /// use.
    /// </summary>
    public static class UnityObjectActionRunnerAdditions {
        /// If a GameObject doesn't have an ActionRunner instance, this will create a new one, add it to the Object, and
        /// return it.
        public static ActionRunner GetActionRunner(this GameObject obj) {
            // Runners already flagged Destroyed are skipped; when several live ones exist, the
            // last in component order wins.
            ActionRunner[] actionRunners = obj.GetComponents<ActionRunner>();
            ActionRunner actionRunner = null;
            foreach (ActionRunner runner in actionRunners) {
                if (!runner.Destroyed) {
                    actionRunner = runner;
                }
            }
            // A runner created here disposes itself once its queue finishes, so a later call
            // simply makes a fresh one.
            if (actionRunner == null) {
                actionRunner = obj.AddComponent<ActionRunner>();
                actionRunner.DisposeOnFinish = true;
            }
            return actionRunner;
        }

        /// If the GameObject that this Component is attached to doesn't have an ActionRunner instance, this will create a
        /// new one, add it to the Object, and return it.
        public static ActionRunner GetActionRunner(this Component obj) {
            // Same lookup as the GameObject overload; GetComponents on a Component searches the
            // GameObject it is attached to.
            ActionRunner[] actionRunners = obj.GetComponents<ActionRunner>();
            ActionRunner actionRunner = null;
            foreach (ActionRunner runner in actionRunners) {
                if (!runner.Destroyed) {
                    actionRunner = runner;
                }
            }
            if (actionRunner == null) {
                actionRunner = obj.gameObject.AddComponent<ActionRunner>();
                actionRunner.DisposeOnFinish = true;
            }
            return actionRunner;
        }

        /// Use this in your normal loading routines.
        public static void AddAction(this GameObject obj, IAction action, bool compositeWithLastAction = false) {
            // With compositeWithLastAction set, the runner is asked to combine this action with
            // the previously added one instead of queuing it after.
            GetActionRunner(obj).AddAction(action, compositeWithLastAction);
        }

        public static void AddAction(this Component obj, IAction action, bool compositeWithLastAction = false) {
            GetActionRunner(obj).AddAction(action, compositeWithLastAction);
        }

        /// Use this in your normal loading routines.
        public static void AddAction(this GameObject obj, RunnableAction.DoAction action) {
            obj.AddAction(new RunnableAction(action));
        }

        public static void AddAction(this Component obj, RunnableAction.DoAction action) {
            obj.AddAction(new RunnableAction(action));
        }

        /// Use this in your normal loading routines.
        public static void AddWait(this GameObject obj, float duration) {
            GetActionRunner(obj).AddWait(duration);
        }

        public static void AddWait(this Component obj, float duration) {
            GetActionRunner(obj).AddWait(duration);
        }

        public static void AddBreakPoint(this GameObject obj) {
            GetActionRunner(obj).AddBreakPoint();
        }

        public static void AddBreakPoint(this Component obj) {
            GetActionRunner(obj).AddBreakPoint();
        }
    }
}
