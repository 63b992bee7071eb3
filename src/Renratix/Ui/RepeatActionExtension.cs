/*
 * Short forms that wrap an action in a RepeatAction, either with a fixed count or with -1 to
 * repeat forever.
 */
namespace Renratix.Ui {
    /// Extensions that repeat an action.
    public static class RepeatActionExtension {
        public static RepeatAction Repeat(this IAction action, int count) {
            return new RepeatAction(action, count);
        }

        public static RepeatAction RepeatForever(this IAction action) {
            return new RepeatAction(action, -1);
        }
    }
}
