/*
 * Draws GameObjects as an expandable tree. Each row has an expand toggle, an active toggle and an
 * edit button, and edit pushes the component browser for that object. A null root means every
 * loaded scene's root objects are walked; otherwise only the subtree under the given root is
 * shown. The tree is rebuilt by recursion on each OnGUI call. Expansion flags are kept in a jagged
 * list keyed by depth and sibling position rather than by object, so they persist across frames.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace Renratix.Util.DesignConsole {
    public class DesignConsoleBrowseGameObjectsScreen : DesignConsoleScreen
    {
        private GameObject Root;
        private bool AllGameObjects;
        private GUIStyle textStyle;
        private GUIStyle toggleStyle;
        private GUIStyle buttonStyle;

        private float screenWidth;
        private float col1Width;
        private float col2Width;
        private float col3Width;

        /// <summary>
        /// Expansion flags as expanded[level][index]; the lists grow on demand in SetExpanded and
        /// missing entries read as collapsed.
        /// </summary>
        private List<List<bool>> expanded = new List<List<bool>>();
        public DesignConsoleBrowseGameObjectsScreen(string name, GameObject root)
            : base(name + " Configuration")
        {
            // A null root switches the screen to browsing every loaded scene, and the flag keeps
            // OnGUI drawing after Root itself is null.
            if (root == null) AllGameObjects = true;
            this.Root = root;
        }
        
        private void InitializeStyle()
        {
            if (textStyle==null)
            {
                this.textStyle = new GUIStyle(GUI.skin.label);
                this.textStyle.fontSize = (int)(12f * DesignConsoleControl.Scale);

                this.toggleStyle = new GUIStyle(GUI.skin.toggle);
                this.toggleStyle.fontSize = (int)(DesignConsoleControl.Scale * 14);
                int padding = (int)(6 * DesignConsoleControl.Scale);
                this.toggleStyle.margin = new RectOffset(padding, padding, padding, padding);

                this.buttonStyle = new GUIStyle(GUI.skin.button);
                this.buttonStyle.fontSize = (int)(14 * DesignConsoleControl.Scale);
                this.buttonStyle.margin = new RectOffset(padding, padding, padding, padding);
            }

        }
        public override void OnGUI(DesignConsoleDisplayer displayer)
        {
            // A destroyed Root compares false through Unity's bool conversion, but all-scenes mode
            // keeps drawing regardless.
            if (Root || AllGameObjects)
            {

                InitializeStyle();
                GUILayout.BeginHorizontal();

                screenWidth = displayer.WindowRect.width * .85f;
                // The window is split 3:1:1; a 1000-wide window gives screenWidth 850, col1Width
                // 510, and 170 for each of the other two columns.
                col1Width = 3 * screenWidth / 5f;
                col2Width = col3Width = screenWidth / 5f;

                GUILayout.Label("Expand", textStyle, GUILayout.Width(col1Width));
                GUILayout.Label("Active", textStyle, GUILayout.Width(col3Width));
                GUILayout.Label("Edit", textStyle, GUILayout.Width(col2Width));
                GUILayout.EndHorizontal();

                if (AllGameObjects)
                {
                    for (var i = 0; i < SceneManager.sceneCount; i++)
                    {
                        var scene = SceneManager.GetSceneAt(i);
                        GUILayout.Label("<b>" + scene.name + "</b>",textStyle);
                        var roots = scene.GetRootGameObjects();
                        for (int j = 0; j < roots.Length; j++)
                        {
                            // Scene roots start at level 1 with a two-space indent under the bold
                            // scene label, while a single root starts at level 0 with no indent.
                            DisplayCheckboxesForActivatedObjectsRecursively(displayer, roots[j], "  ", 1, j);    
                        }
                    }
                    
                }
                else
                {
                    DisplayCheckboxesForActivatedObjectsRecursively(displayer, Root, string.Empty, 0, 0);
                }
            }
            else
            {
                
                DesignConsoleTextControl.DisplayOnce("You've left the scene or reloaded it. Your current configuration was lost.");
            }
        }

        private void DisplayCheckboxesForActivatedObjectsRecursively(DesignConsoleDisplayer displayer, GameObject go, string prefix, int level, int index)
        {
            GUILayout.BeginHorizontal();
            // The stored flag feeds the toggle and the toggle's result is stored back every frame,
            // which also grows the expansion lists for every row that is drawn.
            SetExpanded(level, index, GUILayout.Toggle(GetExpanded(level, index), prefix + go.name, this.toggleStyle, GUILayout.Width(col1Width)));
            // The toggle shows activeSelf, the object's own flag, so an object under an inactive
            // parent still shows as ticked; SetActive is called every frame with the toggle
            // result.
            go.SetActive(GUILayout.Toggle(go.activeSelf, "active", this.toggleStyle, GUILayout.Width(col3Width)));
                    
            if (GUILayout.Button("edit",this.buttonStyle, GUILayout.Width(col2Width)))
            {
                displayer.PushScreen(new DesignConsoleBrowseComponentsScreen(go));
            }
            GUILayout.EndHorizontal();

            // Read again after SetExpanded, so a click expands or collapses the children in the
            // same pass.
            if (GetExpanded(level, index))
            {
                var childIndex = 0;
                // Enumerating a Transform yields its direct children in sibling order; childIndex
                // is their position, and the indent grows by four spaces per level.
                foreach (Transform child in go.transform)
                {
                    DisplayCheckboxesForActivatedObjectsRecursively(displayer, child.gameObject, prefix + "    ", level + 1,childIndex);
                    childIndex++;
                }
            }
        }
        private bool GetExpanded(int level, int index)
        {
            // Positions not yet stored read as collapsed without allocating anything.
            if (this.expanded.Count > level && this.expanded[level].Count > index)
            {
                return this.expanded[level][index];
            }
            return false;
        }

        private void SetExpanded(int level, int index, bool value)
        {
            // Pads with empty levels and false entries up to the position; on an empty store
            // SetExpanded(2, 3, true) creates three level lists and gives level 2 four entries
            // with only the last true.
            while (this.expanded.Count <= level)
            {
                this.expanded.Add(new List<bool>());
            }
            var levelList = this.expanded[level];

            while (levelList.Count <= index)
            {
                levelList.Add(false);
            }
            this.expanded[level][index] = value;
        }
    }
}
