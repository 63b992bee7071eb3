/*
 * A camera on this object renders the chosen layers into a RenderTexture, which this object's
 * renderer shows through its material. The object is scaled to ClippingSize, and the camera's
 * orthographic size and aspect are matched to it. ResetCamera, run from Start, reuses the
 * material's texture when its size fits and otherwise makes a new one. Visibility callbacks switch
 * the camera off while the quad is unseen, and OnPreRender clears the target.
 */
using UnityEngine;
using Renratix.Ui;

namespace Renratix.Ui {
	/// <summary>
	/// A transparent quad in the scene can be used to clip certain objects.
	/// A render texture is rendered to dynamically, where transparent pixels
	/// in the render texture block rendering in the targeted camera.
	/// </summary>
	[ExecuteInEditMode]
	public class ClippingRect : MonoBehaviour
	{

		public LayerMask ClippingLayers;

		public Vector2 ClippingSize;
		
		public bool Transparent;
		public bool DisableRenderOnInvisible = true;

		RenderTexture texture;

		bool reenableOnVisible;
		
		bool doClear;

		public void ResetCamera()
		{
			Camera clippingCamera = GetComponent<Camera>();
			clippingCamera.orthographicSize = ClippingSize.y/2;
			clippingCamera.cullingMask = ClippingLayers;
			
			// ClippingSize.y must be nonzero for this ratio.
			clippingCamera.aspect = ClippingSize.x / ClippingSize.y;
			this.transform.localScale = ClippingSize;
			
			Material clippingMaterial = GetComponent<Renderer>().sharedMaterial; 
			if(clippingMaterial == null)
			{
				clippingMaterial = new Material(Shader.Find("Sprites/Default"));
				GetComponent<Renderer>().material = clippingMaterial;
			}
			RenderTexture clippingTexture = GetComponent<Renderer>().sharedMaterial.GetTexture(0) as RenderTexture;
			
			// The texture uses 100 pixels per unit, so a size of 2.5 by 1 gives 250 by 100.
			int wantedX = (int)(ClippingSize.x * 100);
			int wantedY = (int)(ClippingSize.y * 100);
			
			if(clippingTexture == null || clippingTexture.width != wantedX || clippingTexture.height != wantedY)
			{
				// Destroy it
				if(clippingTexture)
					Destroy(clippingTexture);
				
				// make a new one
				texture = new RenderTexture(wantedX, wantedY, 0);
				string name = "Clipping Rect [";
				bool first = true;
				// Walks the mask from its lowest bit upward. A value of 5 (bits 0 and 2) names the
				// texture "Clipping Rect [layer0name, layer2name]".
				for(int mask = ClippingLayers.value, layer = 0; mask > 0; mask >>= 1, layer++)
				{
					if((mask & 1) == 1)
					{
						if(!first) name += ", ";
						name +=  LayerMask.LayerToName(layer);
						first = false;
					}
				}
				name += "]";
				texture.name = name;
				clippingMaterial.SetTexture(0, texture);
				clippingCamera.targetTexture = texture;
				// The first render into a new texture starts from a cleared target.
				doClear = true;
			}
			else
			{
				clippingCamera.targetTexture = clippingTexture;
			}
		}
		
		void OnDestroy()
		{
			// Only a texture made by ResetCamera is held in this field. A reused material texture
			// is not destroyed here.
			if(texture != null)
			{
				if(Application.isPlaying)
					Destroy(texture);
				else
					DestroyImmediate(texture);
			}
		}
		
		void Start () {
			ResetCamera();
		}

		void OnBecameVisible()
		{
			if(reenableOnVisible)
			{
				reenableOnVisible = false;
				GetComponent<Camera>().enabled = true;
			}
		}

		void OnBecameInvisible()
		{
			if(DisableRenderOnInvisible)
			{
				// Remember that this component turned the camera off, so OnBecameVisible only
				// re-enables a camera it disabled.
				reenableOnVisible = true;
				GetComponent<Camera>().enabled = false;
			}
		}

		void OnPreRender()
		{
			if(Transparent || doClear)
			{
				doClear = false;
				// Clears both depth and color to fully transparent: every frame when Transparent,
				// otherwise once after a new texture.
				GL.Clear(true, true, Color.clear);
			}
		}
	}
}
