/*
 * Opens a component in the generic object edit screen, titled "<game object name>:<component type
 * name>", with a fixed list of member names passed to the base screen as hidden.
 */
using UnityEngine;

namespace Renratix.Util.DesignConsole
{
    /**
     * Like DesignConsoleEditUnityObjectScreen, but gives more control over viewing the component itself.
     */
    public class DesignConsoleEditComponentScreen : DesignConsoleEditUnityObjectScreen
    {
		/// <summary>
		/// Names of Component's built-in accessor properties for sibling components, passed to the
		/// base screen as its hidden list.
		/// </summary>
		private static readonly string[] DefaultHiddenNames = new [] { 
			"rigidbody", 
			"rigidbody2D", "camera", "light", "animation", "constantForce", "renderer", "audio", "guiText", "networkView", "guiElement", "guiTexture", "collider", "collider2D", "hingeJoint", "particleEmitter", "particleSystem" };

        public Component Component;

        /// <summary>
        /// The component must not be null, because its game object and type are read for the title
        /// before the body runs.
        /// </summary>
        public DesignConsoleEditComponentScreen(Component component)
            : base(component, component.gameObject.name + ":" + component.GetType().Name, DefaultHiddenNames)
        {
            Component = component;
        }
    }
}
