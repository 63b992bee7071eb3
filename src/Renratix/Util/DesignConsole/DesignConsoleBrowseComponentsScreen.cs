/*
 * Lists the components of one GameObject as a two-column IMGUI table. Each row has either a toggle
 * for the enabled flag or a plain label, plus an edit button that pushes a component editor screen
 * onto the displayer. Styles are built on the first OnGUI call, so GUI.skin is read from inside a
 * GUI pass. Column widths are recomputed every frame from the displayer's window width. Once the
 * object is destroyed, Unity's overloaded bool check on Go turns false and only a notice is drawn.
 */
using UnityEngine;

namespace Renratix.Util.DesignConsole {
    public class DesignConsoleBrowseComponentsScreen : DesignConsoleScreen
    {
        /// <summary>
        /// Target object held by reference; OnGUI tests it with Unity's implicit bool so a
        /// destroyed object counts as missing even though the field is not null.
        /// </summary>
        private GameObject Go;
        private GUIStyle columnHeaderStyle;
        private GUIStyle nonBehaviourComponentStyle;
        private GUIStyle toggleStyle;
        private GUIStyle buttonStyle;

        private float screenWidth;
        private float col1Width;
        private float col2Width;
        
        public DesignConsoleBrowseComponentsScreen(GameObject go)
            : base(go.name + " Components")
        {
            this.Go = go;
        }
        private void InitializeStyle()
        {
            // All four styles are created together in this block, so the header style being null
            // is enough to tell that none of them exist yet.
            if (this.columnHeaderStyle==null)
            {
                this.columnHeaderStyle = new GUIStyle(GUI.skin.label);
                // Sizes scale with DesignConsoleControl.Scale; for example Scale 2 gives header
                // text 24, other text 28 and a 12-pixel margin on every side.
                this.columnHeaderStyle.fontSize = (int) (12f*DesignConsoleControl.Scale);
                var padding = (int) (6*DesignConsoleControl.Scale);

                this.nonBehaviourComponentStyle = new GUIStyle(this.columnHeaderStyle);
                this.nonBehaviourComponentStyle.fontSize = (int) (14*DesignConsoleControl.Scale);
                this.nonBehaviourComponentStyle.margin = new RectOffset(padding, padding, padding, padding);

                this.toggleStyle = new GUIStyle(GUI.skin.toggle);
                this.toggleStyle.fontSize = (int)(DesignConsoleControl.Scale * 14);
                this.toggleStyle.margin = new RectOffset(padding, padding, padding, padding);

                this.buttonStyle = new GUIStyle(GUI.skin.button);
                this.buttonStyle.fontSize = (int) (14*DesignConsoleControl.Scale);
                this.buttonStyle.margin = new RectOffset(padding, padding, padding, padding);
            }
            
        }
        public override void OnGUI(DesignConsoleDisplayer displayer)
        {
            if (Go)
            {
                InitializeStyle();

                GUILayout.BeginHorizontal();

                // Widths split 85% of the window 4:1; a 1000-wide window gives screenWidth 850,
                // col1Width 680 and col2Width 170.
                screenWidth = displayer.WindowRect.width*.85f;
                col1Width = 4 * screenWidth / 5f;
                col2Width = screenWidth / 5f;

                GUILayout.Label("Enabled", this.columnHeaderStyle, GUILayout.Width(col1Width));
                // The header style is a shared field that persists across frames, so right
                // alignment is applied only for the Edit header and put back to left straight
                // after.
                this.columnHeaderStyle.alignment = TextAnchor.MiddleRight;
                GUILayout.Label("Edit", this.columnHeaderStyle, GUILayout.Width(col2Width));
                this.columnHeaderStyle.alignment = TextAnchor.MiddleLeft;
                GUILayout.EndHorizontal();

                // Queried on every GUI pass, so components added or removed at runtime show up on
                // the next frame.
                var components = Go.GetComponents<Component>();
                foreach (var component in components)
                {
                    GUILayout.BeginHorizontal();

                    // Renderer and Collider do not derive from Behaviour but each has its own
                    // enabled flag, so all three casts are tried in turn to decide whether a
                    // toggle can be shown.
                    var behaviour = component as Behaviour;
                    var renderer = component as Renderer;
                    var collider = component as Collider;
                    if (behaviour != null)
                    {
                        // Toggle returns the possibly changed state and it is written back every
                        // frame, so one click flips the component on or off at once.
                        behaviour.enabled = GUILayout.Toggle(behaviour.enabled, behaviour.GetType().Name,this.toggleStyle, GUILayout.Width(col1Width));
                    }
                    else if (renderer != null)
                    {
                        renderer.enabled = GUILayout.Toggle(renderer.enabled, renderer.GetType().Name, this.toggleStyle, GUILayout.Width(col1Width));
                    }
                    else if (collider != null)
                    {
                        collider.enabled = GUILayout.Toggle(collider.enabled, collider.GetType().Name, this.toggleStyle, GUILayout.Width(col1Width));
                    }
                    else
                    {
                        // Components with no enabled flag, such as Transform, get a label whose
                        // margin matches the toggles so the rows line up.
                        GUILayout.Label(component.GetType().Name, this.nonBehaviourComponentStyle, GUILayout.Width(col1Width));
                    }

                    if (GUILayout.Button("edit", this.buttonStyle, GUILayout.Width(col2Width)))
                    {
                        // A failure while building the edit screen is logged rather than thrown,
                        // so the GUI pass goes on and the EndHorizontal below still pairs with
                        // this row's BeginHorizontal.
                        try
                        {
                            displayer.PushScreen(new DesignConsoleEditComponentScreen(component));
                        }
                        catch (System.Exception e)
                        {
                            UnityEngine.Debug.LogException(e);
                        }
                    }

                    GUILayout.EndHorizontal();
                }
            }
            else
            {
                DesignConsoleTextControl.DisplayOnce("The game object you were editing has been destroyed. Your current configuration was lost.");
            }

        }
    }
}
