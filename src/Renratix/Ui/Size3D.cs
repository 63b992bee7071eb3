namespace Renratix.Ui
{
	using UnityEngine;

	/// <summary>
	/// Hit-tests touches inside the box defined by this object's
	/// <see cref="GameObject.transform">transform</see>, its size and its
	/// anchor, then raycasts into the 3D scene to find the touched control.
	/// </summary>
	public class Size3D : SizeBehavior
	{
		public Camera Camera3D;

		protected override Control HitTest(ConcreteTouch touch, ref LayerInfo bestSortingLayer)
		{
			var renderer = this.GetComponent<Renderer>();
			if (renderer != null)
			{
				var layer = GetLayerInfo(renderer);
				// Skips this object if it sorts at or below the best control found so far, so the
				// frontmost renderer wins ties.
				if (layer.layerID < bestSortingLayer.layerID ||
					(layer.layerID == bestSortingLayer.layerID && layer.orderInLayer <= bestSortingLayer.orderInLayer))
				{
					return null;
				}
			}

			Control touchedControl = null;

			var objCoords = touch.GetPositionInObject(this.gameObject);

			// Anchor is a 0..1 fraction of size. With anchor 0.5 and width 2, x must lie in [-1,
			// 1].
			if (objCoords.x >= -this.anchor.x * this.currentSize.x &&
				objCoords.y >= -this.anchor.y * this.currentSize.y &&
				objCoords.x <= (1 - this.anchor.x) * this.currentSize.x &&
				objCoords.y <= (1 - this.anchor.y) * this.currentSize.y)
			{
				RaycastHit hit;
				var worldSpacePoint = this.transform.TransformPoint(objCoords.x, objCoords.y, 0);
				// The point goes to screen space through Camera3D and back as a ray, so the 3D
				// scene is tested through its own camera.
				var hittingRay = this.Camera3D.ScreenPointToRay(this.Camera3D.WorldToScreenPoint(worldSpacePoint));
				if (Physics.Raycast(hittingRay, out hit))
				{
					touchedControl = hit.transform.GetComponent<Control>();
					if (touchedControl != null)
					{
						bestSortingLayer = GetLayerInfo(renderer);
					}
				}
			}

			return touchedControl;
		}
	}
}
