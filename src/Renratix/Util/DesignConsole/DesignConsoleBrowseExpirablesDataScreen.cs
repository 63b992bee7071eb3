/*
 * Lists every expirable from the configuration file on each GUI pass, with its expiration date
 * read from the save game. Items that are still active show their expiry time with buttons to
 * refresh through an in-game purchase, expire now, or expire 15 seconds from now. Inactive items
 * show a purchase button. Controls are drawn immediate-mode through DisplayOnce helpers, so a
 * click is handled in the same pass that detects it.
 */
using UnityEngine;
using Renratix;
using Renratix.Saving;
using Renratix.Config;

namespace Renratix.Util.DesignConsole {
    public class DesignConsoleBrowseExpirablesDataScreen : DesignConsoleScreen
    {
        private ISaveGameBase SaveGame;

        public DesignConsoleBrowseExpirablesDataScreen(ISaveGameBase saveGame)
            :base("Expirables Data")
        {
            this.SaveGame = saveGame;
        }

        public override void OnGUI(DesignConsoleDisplayer displayer)
        {
            var expirables = this.SaveGame.Expirables;
            var configFile = ConfigurationFile.Instance;
            foreach (var expirable in configFile.Expirables)
            {
                var item = expirable;
                var expiration = expirables.GetExpirationDate(item);
                // Read once per item, so the comparison and both expire buttons use the same
                // instant.
                var now = GameTime.Now;
                // The comparison is strict, so an item set to expire at now shows as inactive on
                // the next pass; for example after "Expire Now" the row turns into a Purchase
                // button.
                if (expiration > now)
                {
                    DesignConsoleTextControl.DisplayOnce("<b>" + item.Name + "</b>: " + expiration);
                    if (DesignConsoleButtonControl.DisplayOnce("Refresh"))
                    {
                        expirables.PurchaseInGame(item);
                    }
                    if (DesignConsoleButtonControl.DisplayOnce("Expire Now"))
                    {
                        this.SaveGame.GameDataBase.Expirables.SetExpirationDate(item.ID, now, this.SaveGame);
                    }
                    if (DesignConsoleButtonControl.DisplayOnce("Expire In 15 Seconds"))
                    {
                        // Sets the expiry 15 seconds after now, so the item stays active for about
                        // that long and then turns inactive.
                        this.SaveGame.GameDataBase.Expirables.SetExpirationDate(item.ID, now.AddSeconds(15), this.SaveGame);
                    }
                }
                else
                {
                    DesignConsoleTextControl.DisplayOnce("<b>" + item.Name + "</b>: inactive");
                    if (DesignConsoleButtonControl.DisplayOnce("Purchase"))
                    {
                        expirables.PurchaseInGame(item);
                    }
                }
            }
        }
    }
}
