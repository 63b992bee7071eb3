using UnityEngine;
using Renratix.Ui;

/// <summary>
/// Extension methods for game objects.
/// </summary>
public static class GameObjectExtensions {
    /// <summary>
    /// Sets the layer of the object and all of its decendents.
    /// </summary>
    /// <param name="obj">The object to change the layer of.</param>
    /// <param name="layer">The target layer ID.</param>
	public static void SetLayerRecursively(this GameObject obj, int layer) {
		// With true, GetComponentsInChildren includes obj itself and inactive descendants. Every
		// GameObject has a Transform, so this visits the whole tree.
		Transform[] childs = obj.GetComponentsInChildren<Transform>(true);
        foreach (Transform tr in childs) tr.gameObject.layer = layer;
	}

    /// <summary>
    /// Sets the sorting layer name of the object and all of its descendents.
    /// </summary>
    /// <param name="obj">The object to change the sorting layer of.</param>
    /// <param name="layerName">The name of the sorting layer to set.</param>
    public static void SetSortingLayerRecursively(this GameObject obj, string layerName) {
        Renderer[] childRenderers = obj.GetComponentsInChildren<Renderer>(true);
        foreach (Renderer r in childRenderers) {
            r.sortingLayerName = layerName;
        }
        // also grab the control layers (which by default don't have names for some reason)
        ControlLayer[] childLayers = obj.GetComponentsInChildren<ControlLayer>(true);
        foreach (ControlLayer layer in childLayers) {
            layer.layerName = layerName;
        }
    }
    
    /// <summary>
    /// Sets the sorting layer of the object and all of its descseendents.
    /// </summary>
    /// <param name="obj">The object to change the sorting layer of.</param>
    /// <param name="layerID">The ID of the sorting layer.</param>
    public static void SetSortingLayerRecursively(this GameObject obj, int layerID) {
        // Unlike the overload that takes a name, this one leaves ControlLayer components
        // unchanged.
        Renderer[] childRenderers = obj.GetComponentsInChildren<Renderer>(true);
        foreach (Renderer r in childRenderers) {
            r.sortingLayerID = layerID;
        }
    }

    /// <summary>
    /// Adjusts the sorting order of the game object and all of its descendents.
    /// </summary>
    /// <param name="obj">The object to affect.</param>
    /// <param name="adjustment">The amount by which to adjust the sorting order.</param>
    public static void AdjustSortingOrderRecursively(this GameObject obj, int adjustment) {
        Renderer[] childRenderers = obj.GetComponentsInChildren<Renderer>(true);
        foreach (Renderer r in childRenderers) {
            // The shift is relative, so the order among descendants is kept; e.g. orders 0 and 2
            // with an adjustment of +5 become 5 and 7.
            r.sortingOrder += adjustment;
        }
        // also grab the control layers (we only have those in UIs...for some reason)
        ControlLayer[] childLayers = obj.GetComponentsInChildren<ControlLayer>(true);
        foreach (ControlLayer layer in childLayers) {
            layer.orderInLayer += adjustment;
        }
    }
}
