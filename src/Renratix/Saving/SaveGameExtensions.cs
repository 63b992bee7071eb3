using Renratix.Util;

namespace Renratix.Saving {
    public static class SaveGameExtensions {
        /// <summary>
        /// Gets the save game context, returning null if there is no save game context available.
        /// </summary>
        /// <returns>The save game.</returns>
        /// <param name="context">Context.</param>
        public static ISaveGameBase GetSaveGame(this EvaluatorVariables context) {
            if(context == null) {
                // Without a context, this falls back to the active save, or null when there is no
                // save manager.
                return AbstractSaveManager.AbstractInstance != null ? AbstractSaveManager.AbstractInstance.CurrentSaveGameBase : null;
            } else {
                // The context value is tried first, and the active save is the default when it has
                // none.
                return context.GetContextValue("SaveGame", 
                    AbstractSaveManager.AbstractInstance != null ? AbstractSaveManager.AbstractInstance.CurrentSaveGameBase : null);
            }
        }
    }
}
