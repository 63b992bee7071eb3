/*
 * Wraps one action and replays it, rewinding it after each completed run, until the count is used
 * up, or forever when the count is negative. Time left over from a finished run goes into the next
 * run in the same update. The duration is the inner duration times the count, or infinity for
 * forever.
 */
namespace Renratix.Ui {
    /// Runs an action again and again: a number of times, or forever.
    public class RepeatAction : DurationAction {
        private readonly IAction action;

        // How many runs are left; negative means forever.
        private int remaining;
        private readonly int count;

        public RepeatAction(IAction action, int count) : base(count < 0 ? float.PositiveInfinity : action.Duration * count) {
            this.action = action;
            this.count = count;
            remaining = count;
        }

        public override bool Update(float dt) {
            Elapsed += dt;
            while (remaining != 0) {
                float duration = action.Duration;
                float elapsed = action.Elapsed;
                if (!action.Update(dt)) {
                    return false;
                }
                // Only the part of dt this run still needed is used up; e.g. duration 1, elapsed
                // 0.8 and dt 0.5 leave 0.3 for the next run.
                dt -= System.Math.Max(duration - elapsed, 0);
                if (remaining > 0) {
                    remaining--;
                }
                if (remaining != 0) {
                    action.Rewind();
                    if (dt <= 0) {
                        return false;
                    }
                }
            }
            return true;
        }

        public override void Finish() {
            if (remaining != 0) {
                action.Finish();
                remaining = 0;
            }
            base.Finish();
        }

        public override void Rewind() {
            base.Rewind();
            action.Rewind();
            remaining = count;
        }
    }
}
