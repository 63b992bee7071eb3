using System;
using UnityEngine;

namespace Renratix.Util.DesignConsole
{
    /**
     * A Design Console screen implementing a simple 'search/filter' style display
     * allowing one to set a property to any of the sprites in the game.
     * 
     * Usable because it displays the sprites... would want this for instance
     * to edit a sprite on a tile set if you need to create one from scratch.
     */
    public class DesignConsolePickSpriteScreen : DesignConsoleScreen
    {
        /**
         * Sprite that the user initially has selected... pick this to not choose something new.
         */
        private Sprite OriginalSprite;

        private Action<Sprite> Setter;

        /**
         * All the sprites we know about
         */
        private Sprite[] AllSprites;

        /**
         * To show only ones whose name contains some string, work well for looking for one directory
         * of sprites at a time.
         */
        private string Filter = string.Empty;

        private float SpriteSize;

        public DesignConsolePickSpriteScreen(Sprite originalSprite, Action<Sprite> setter)
        {
            Setter = setter;
            OriginalSprite = originalSprite;
            // Sprites are gathered once when the screen opens, so sprites loaded later do not
            // appear.
            AllSprites = Resources.FindObjectsOfTypeAll<Sprite>();
        }

        public override void OnGUI(DesignConsoleDisplayer displayer)
        {
            base.OnGUI(displayer);
            // Each preview is a square one fifth of the smaller window dimension.
            SpriteSize = Mathf.Min(displayer.WindowRect.width/5, displayer.WindowRect.height/5);

            DesignConsoleTextControl.DisplayOnce("<b>Original Sprite</b>", false);
            DisplaySprite(displayer, OriginalSprite);
            if( DesignConsoleButtonControl.DisplayOnce("Set to null") )
            {
                PickSprite(displayer, null);
            }

            Filter = DesignConsoleTextFieldControl.DisplayOnce("Filter", Filter);

            foreach (Sprite sprite in AllSprites)
            {
                // The original is already shown at the top, so it is skipped in the list.
                if (sprite == OriginalSprite) continue;
                // The filter is a case-sensitive substring match; an empty filter shows
                // everything.
                if (String.IsNullOrEmpty(Filter) || sprite.name.Contains(Filter))
                {
                    DisplaySprite(displayer, sprite);
                }
            }
        }

        private void DisplaySprite(DesignConsoleDisplayer displayer, Sprite sprite)
        {
            GUILayout.BeginHorizontal();
            DesignConsoleEditSpriteScreen.DrawProportionalSpriteInRect(sprite, SpriteSize, SpriteSize, true);
            GUILayout.BeginVertical();
            DesignConsoleTextControl.DisplayOnce(sprite == null ? "(null)" : sprite.name + ": " + sprite.rect.width + "x" + sprite.rect.height, false);
            if (DesignConsoleButtonControl.DisplayOnce("Choose " + (sprite == null ? "(null)" : sprite.name)))
            {
                PickSprite(displayer, sprite);
            }
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Calls the setter before closing the picker, so the choice is applied even though the
        /// screen pops.
        /// </summary>
        private void PickSprite(DesignConsoleDisplayer displayer, Sprite sprite)
        {
            Setter(sprite);
            displayer.PopScreen();
        }
    }
}
