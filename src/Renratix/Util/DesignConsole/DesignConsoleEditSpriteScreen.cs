/*
 * Edits a sprite-valued member. One button opens the generic object editor on the sprite. When the
 * member is settable, another button opens a picker whose choice is written both to the member and
 * to the cached Sprite field. OnGUI draws that cached sprite below the controls through
 * DrawProportionalSpriteInRect, which the picker screen also uses for its thumbnails.
 */
using UnityEngine;

namespace Renratix.Util.DesignConsole
{
    /// <summary>
    /// A design console screen that adds some functionality specific to sprites, namely that it displays
    /// the sprite, and is limited to showing only properties that can be tweaked for managing their creation in the game.
    /// </summary>
    public class DesignConsoleEditSpriteScreen : DesignConsoleScreen
    {
        private DesignConsoleEditUnityObjectScreen.FieldOrProperty Member;
        private Sprite Sprite;

        public DesignConsoleEditSpriteScreen(DesignConsoleEditUnityObjectScreen.FieldOrProperty member) : base("Edit " + member.Name)
        {
            Member = member;
            // A non-Sprite member value throws here; a null one leaves the member unassigned.
            Sprite = (Sprite) member.Value;
            string[] hidden = null;
            // The packing fields are hidden only for a non-null sprite that is not packed; in
            // every other case nothing is hidden.
            if (Sprite != null && !Sprite.packed)
            {
                hidden = new[] { "packingMode", "packingRotation" };
            }
            // Reads the Sprite field when clicked, so after a pick this opens the new sprite; the
            // hidden list is still the one computed at construction.
            AddButton("View/Edit Sprite Values", delegate( DesignConsoleButtonControl.ButtonClickParameters p ) { p.Displayer.PushScreen( new DesignConsoleEditUnityObjectScreen( Sprite, "Edit " + Sprite.name, hidden ) ); } );
            if (Member.Settable)
            {
                AddButton("Pick New Sprite", delegate( DesignConsoleButtonControl.ButtonClickParameters p )
                {
                    p.Displayer.PushScreen(new DesignConsolePickSpriteScreen(Sprite, delegate( Sprite s )
                    {
                        // The cached field is updated as well so that OnGUI draws the new choice.
                        Member.Value = s;
                        Sprite = s;
                    }));
                });
            }
        }

        public override void OnGUI( DesignConsoleDisplayer displayer )
        {
            base.OnGUI( displayer );
            Rect windowRect = displayer.WindowRect;
            // Leaves a 50-pixel margin, with 30 as the floor for small windows.
            float maxWidth = Mathf.Max(windowRect.width - 50f, 30f);
            float maxHeight = Mathf.Max(windowRect.height - 50f, 30f);
            DrawProportionalSpriteInRect(Sprite, maxWidth, maxHeight, false);
        }

        /// <summary>
        /// Scales the sprite uniformly by the smaller of the two fit ratios, so it fills one bound
        /// and stays within the other. Nothing is drawn for a null or zero-size sprite.
        /// </summary>
        public static void DrawProportionalSpriteInRect(Sprite sprite, float maxWidth, float maxHeight, bool center)
        {
            if (sprite == null) return;
            Rect spriteRect = sprite.rect;
            float spriteWidth = spriteRect.width;
            float spriteHeight = spriteRect.height;
            if (spriteWidth <= 0 || spriteHeight <= 0) return;

            float width, height;
            float widthScale = maxWidth/spriteWidth;
            float heightScale = maxHeight/spriteHeight;
            // For example, a 200x100 sprite in a 300x300 box gives widthScale 1.5 and heightScale
            // 3, so width 300 and height 150.
            if (widthScale <= heightScale)
            {
                width = maxWidth;
                height = spriteHeight*widthScale;
            }
            else
            {
                width = spriteWidth*heightScale;
                height = maxHeight;
            }

            Rect imageRect;
            if (center)
            {
                // When centering, the full maxWidth x maxHeight box is reserved. The side that did
                // not reach its bound is then shrunk proportionally, and the original center is
                // restored.
                imageRect = GUILayoutUtility.GetRect(maxWidth, maxHeight, GUILayout.Width(maxWidth));
                Vector2 center2 = imageRect.center;
                if (width != maxWidth)
                {
                    imageRect.width = imageRect.width/ maxWidth * width;
                }
                else
                {
                    imageRect.height = imageRect.height/ maxHeight * height;
                }
                imageRect.center = center2;
            }
            else
            {
                imageRect = GUILayoutUtility.GetRect(width, height);
            }

            // The rect is reserved on every event to keep the layout consistent, but drawing
            // happens only on repaint.
            if (Event.current.type == EventType.Repaint)
            {
                Texture2D tex = sprite.texture;
                // Converts the pixel rect into 0..1 texture coordinates, as
                // DrawTextureWithTexCoords expects. Rect is a struct, so this changes only the
                // local copy and not sprite.rect.
                spriteRect.xMin /= tex.width;
                spriteRect.xMax /= tex.width;
                spriteRect.yMin /= tex.height;
                spriteRect.yMax /= tex.height;
                GUI.DrawTextureWithTexCoords(imageRect, tex, spriteRect);
            }
        }
    }
}
