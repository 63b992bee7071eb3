/*
 * Lists every item of an item database as buttons sorted by SortOrder. A bold heading is inserted
 * whenever the sorted sequence switches to a different subclass of T. Clicking a button pushes a
 * configuration item screen for that item. OpenItem is virtual, so a subclass can open a different
 * screen.
 */
using UnityEngine;
using System.Linq;
using Renratix.Config;

namespace Renratix.Util.DesignConsole {
    public class DesignConsoleConfigurationFileBrowserScreen<T> : DesignConsoleScreen
        where T : Item
    {
        public DesignConsoleConfigurationFileBrowserScreen(ItemDatabase<T> database, string configurationFileName)
            : base(configurationFileName+" " + typeof(T).Name + " Browser")
        {
            System.Type currentType = null;
            foreach (var item in database.OrderBy(e => e.SortOrder))
            {
                // Items whose type is exactly T get no heading, and a heading is added only when
                // the type changes; sorted Sub1, Sub1, Sub2, Sub1 gives the headings Sub1, Sub2,
                // Sub1.
                if (item.GetType() != typeof(T) && currentType != item.GetType())
                {
                    currentType = item.GetType();
                    AddText("          <b><size=20>" + currentType.Name + "</size></b>", false);

                }
                AddButton(item.Name, OpenItem, item);
            }
        }


        protected virtual void OpenItem(DesignConsoleButtonControl.ButtonClickParameters parameters)
        {
            // The button context is the item passed in the constructor, so this cast back to T
            // matches it.
            T item = (T)parameters.Context;
            parameters.Displayer.PushScreen(new DesignConsoleConfigurationFileItemScreen(item.Name, item));
        }
    }
}
