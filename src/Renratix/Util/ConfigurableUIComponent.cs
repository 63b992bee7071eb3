/*
 * Applies a string-keyed configuration dictionary to the Unity UI components on the same
 * GameObject: Text, Image, LayoutElement, a horizontal or vertical layout group, and Shadow or
 * Outline effects. Any property whose key is missing keeps its current value, because each getter
 * takes that value as its fallback. An "ImageURL" value starts a coroutine on a shared static
 * URLLoader, which reads from Resources, a base64 data URL or the web. SetupImage then applies the
 * result to the image, and DestroyableTexture ties any texture the loader created to the image's
 * lifetime.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using UnityEngine;
using UnityEngine.UI;

namespace Renratix.Util
{
	public class ConfigurableUIComponent : MonoBehaviour {
		/// <summary>
		/// A null dictionary is ignored. Each group checks for its own component, so a missing Text
		/// does not stop the image, layout or effect settings from being applied.
		/// </summary>
		public void ApplyConfiguration(Dictionary<string, object> configuration) {
			if (configuration != null) {
				ApplyTextConfiguration (configuration);
				ApplyImageConfiguration (configuration);
				ApplyLayoutConfiguration (configuration);
				ApplyEffectConfiguration (configuration);
			}
		}

		/// <summary>
		/// The `!component` test uses Unity's object truth check, so a destroyed component counts
		/// as absent just like null. The method returns true on the first key found and false when
		/// no keys are given.
		/// </summary>
		private static bool CanApplyConfig(Component component, Dictionary<string, object> configuration, params string[] keys) {
			if (!component) {
				return false;
			}

			foreach (var key in keys) {
				if (configuration.ContainsKey (key)) {
					return true;
				}
			}
			return false;
		}

		private void ApplyTextConfiguration(Dictionary<string, object> configuration) {
			var text = GetComponent<Text>();
			if (CanApplyConfig(text, configuration, "Text", "TextColor", "TextSize", "LineSpacing",
				"TextAlignment", "HorizontalOverflow", "VerticalOverflow")) {
				text.text = GetString(configuration, "Text", text.text);
				text.color = GetColor(configuration, "TextColor", text.color);
				// GetNumber yields a double, and the int cast truncates: 14.7 becomes a font size
				// of 14.
				text.fontSize = (int)GetNumber(configuration, "TextSize", text.fontSize);
				text.lineSpacing = (float)GetNumber(configuration, "LineSpacing", text.lineSpacing);
				text.alignment = GetEnum(configuration, "TextAlignment", text.alignment);
				text.horizontalOverflow = GetEnum(configuration, "HorizontalOverflow", text.horizontalOverflow);
				text.verticalOverflow = GetEnum(configuration, "VerticalOverflow", text.verticalOverflow);
			}
		}

		private void ApplyImageConfiguration(Dictionary<string, object> configuration) {
			var image = GetComponent<Image>();
			// The ImageBorder keys are not in this gate, so border values alone never trigger
			// image configuration.
			if (CanApplyConfig(image, configuration, "ImageColor", "PreserveAspect", "ImageURL")) {
				Vector4? maybeBorder;
	
				image.color = GetColor(configuration, "ImageColor", image.color);
				image.preserveAspect = GetBool(configuration, "PreserveAspect", image.preserveAspect);
				var imageURL = GetString(configuration, "ImageURL", null);
				maybeBorder = null;
				// Border overrides apply only when the current sprite already has a border. The
				// edited Vector4 is a copy that leaves the current sprite unchanged. It is kept in
				// maybeBorder, with x left, y bottom, z right and w top, so a loaded texture can
				// be sliced the same way.
				if (image.hasBorder) {
					var extractedBorder = image.sprite.border;
					extractedBorder.x = (float)GetNumber(configuration, "ImageBorderLeft", extractedBorder.x);
					extractedBorder.y = (float)GetNumber(configuration, "ImageBorderBottom", extractedBorder.y);
					extractedBorder.z = (float)GetNumber(configuration, "ImageBorderRight", extractedBorder.z);
					extractedBorder.w = (float)GetNumber(configuration, "ImageBorderTop", extractedBorder.w);
					maybeBorder = extractedBorder;
				}
				// With "DeactivateImage" missing or true, the object is hidden during the load.
				// SetupImage activates it again only when the result yields a UI prefab or a
				// sprite.
				if (imageURL != null) {
					if (GetBool(configuration, "DeactivateImage", true)) {
						gameObject.SetActive(false);
					}
					// The lambda captures image and maybeBorder, so the loaded result is applied
					// to this image once the scheduled coroutine finishes.
					ThreadingUtil.Instance.RunLater(Loader.PerformTask(imageURL, (result) => {
						SetupImage(image, result, maybeBorder);
					}));
				}
			}
		}

		private void ApplyLayoutConfiguration(Dictionary<string, object> configuration) {
			var layoutElement = GetComponent<LayoutElement>();
			if (CanApplyConfig(layoutElement, configuration, "IgnoreLayout", "MinWidth", "MinHeight",
				"PreferredWidth", "PreferredHeight", "FlexibleWidth", "FlexibleHeight")) {
				// IgnoreLayout is read first. When it ends up true, the size fields are skipped
				// and keep their values.
				layoutElement.ignoreLayout = GetBool(configuration, "IgnoreLayout", layoutElement.ignoreLayout);
				if (!layoutElement.ignoreLayout) {
					layoutElement.minWidth = (float)GetNumber(configuration, "MinWidth", layoutElement.minWidth);
					layoutElement.minHeight = (float)GetNumber(configuration, "MinHeight", layoutElement.minHeight);
					layoutElement.preferredWidth = (float)GetNumber(configuration, "PreferredWidth", layoutElement.preferredWidth);
					layoutElement.preferredHeight = (float)GetNumber(configuration, "PreferredHeight", layoutElement.preferredHeight);
					layoutElement.flexibleWidth = (float)GetNumber(configuration, "FlexibleWidth", layoutElement.flexibleWidth);
					layoutElement.flexibleHeight = (float)GetNumber(configuration, "FlexibleHeight", layoutElement.flexibleHeight);
				}
			}

			var layoutGroup = GetComponent<HorizontalOrVerticalLayoutGroup>();
			if (CanApplyConfig(layoutGroup, configuration, "ExpandWidth", "ExpandHeight", "Spacing",
				"LayoutChildAlignment", "LeftPadding", "RightPadding", "TopPadding", "BottomPadding")) {
				layoutGroup.childForceExpandWidth = GetBool(configuration, "ExpandWidth", layoutGroup.childForceExpandWidth);
				layoutGroup.childForceExpandHeight = GetBool(configuration, "ExpandHeight", layoutGroup.childForceExpandHeight);
				layoutGroup.spacing = (float)GetNumber(configuration, "Spacing", layoutGroup.spacing);
				layoutGroup.childAlignment = GetEnum(configuration, "LayoutChildAlignment", layoutGroup.childAlignment);
				// Each side of the padding falls back to its current value before the offset is
				// assigned back to the group.
				var padding = layoutGroup.padding;
				padding.left = (int)GetNumber(configuration, "LeftPadding", padding.left);
				padding.right = (int)GetNumber(configuration, "RightPadding", padding.right);
				padding.top = (int)GetNumber(configuration, "TopPadding", padding.top);
				padding.bottom = (int)GetNumber(configuration, "BottomPadding", padding.bottom);
				layoutGroup.padding = padding;
			}
		}

		private void ApplyEffectConfiguration(Dictionary<string, object> configuration) {
			// GetComponents<Shadow> also returns Outline components, because Outline derives from
			// Shadow, so the loop sorts them by type. If there are several of a kind, the last one
			// wins. When the object has no Shadow-type effect at all, nothing is added, even if
			// colors are configured.
			var effects = GetComponents<Shadow>();
			if (effects != null && effects.Length > 0) {
				Outline outline = null;
				Shadow shadow = null;
				foreach (var effect in effects) {
					if (effect is Outline) {
						outline = (Outline)effect;
					}
					else {
						shadow = effect;
					}
				}

				// CanApplyConfig is false for a missing outline, so the extra ContainsKey check
				// lets an "OutlineColor" value alone add a new Outline. Distance or alpha keys
				// alone never create one.
				if (CanApplyConfig(outline, configuration, "OutlineColor", "OutlineDistanceX", "OutlineDistanceY", "OutlineUseGraphicAlpha") ||
					configuration.ContainsKey("OutlineColor")) {
					if (outline == null) {
						outline = gameObject.AddComponent<Outline>();
					}
					ApplyEffectConfiguration(configuration, outline, "Outline");
				}
				if(CanApplyConfig(shadow, configuration, "ShadowColor", "ShadowDistanceX", "ShadowDistanceY", "ShadowUseGraphicAlpha") ||
					configuration.ContainsKey("ShadowColor")) {
					if (shadow == null) {
						shadow = gameObject.AddComponent<Shadow>();
					}
					ApplyEffectConfiguration(configuration, shadow, "Shadow");
				}
			}
		}

		/// <summary>
		/// Keys are the prefix plus a suffix; for example, "Shadow" gives "ShadowColor" and
		/// "ShadowDistanceX". effectDistance is a Vector2 copy, so it must be assigned back after
		/// editing.
		/// </summary>
		private void ApplyEffectConfiguration(Dictionary<string, object> configuration, Shadow effect, string prefix) {
			effect.effectColor = GetColor(configuration, prefix + "Color", effect.effectColor);
			var effectDistance = effect.effectDistance;
			effectDistance.x = (float)GetNumber(configuration, prefix + "DistanceX", effectDistance.x);
			effectDistance.y = (float)GetNumber(configuration, prefix + "DistanceY", effectDistance.y);
			effect.effectDistance = effectDistance;
			effect.useGraphicAlpha = GetBool(configuration, prefix + "UseGraphicAlpha", effect.useGraphicAlpha);
		}

		/// <summary>
		/// The value is parsed with ColorUtility.TryParseHtmlString. A missing or unparsable value
		/// keeps the current color.
		/// </summary>
		private static Color GetColor(Dictionary<string, object> obj, string key, Color current) {
			Color result;
			if (obj.ContainsKey(key) && ColorUtility.TryParseHtmlString(obj.Get(key, string.Empty), out result)) {
				return result;
			}
			return current;
		}

		private static string GetString(Dictionary<string, object> obj, string key, string current) {
			return obj.Get(key, current);
		}

		private static double GetNumber(Dictionary<string, object> obj, string key, double current) {
			return obj.Get(key, current);
		}

		/// <summary>
		/// When the key is missing or EnumUtil.TryParse fails, the current enum value is kept.
		/// </summary>
		private static T GetEnum<T>(Dictionary<string, object> obj, string key, T current) where T : struct {
			T result;
			if (obj.ContainsKey(key) && EnumUtil.TryParse(obj.Get(key, string.Empty), true, out result)) {
				return result;
			}
			return current;
		}

		private static bool GetBool(Dictionary<string, object> obj, string key, bool current) {
			return obj.Get(key, current);
		}

		/// <summary>
		/// Resolves a loaded object to a sprite, recursing where needed. A material resolves to its
		/// main texture and a component to its GameObject. A GameObject gives the ItemResources
		/// icon if it has one, and otherwise the first child renderer's shared Texture2D. A texture
		/// becomes a new sprite covering the whole texture, with a centred pivot, at 100 pixels per
		/// unit, and with a full-rect mesh and the given border when one is supplied. Any other
		/// object gives null.
		/// </summary>
		private static Sprite ExtractSprite(UnityEngine.Object loadedObject, Vector4? borders) {
			if (loadedObject is Sprite) {
				return (Sprite)loadedObject;
			}
			else if (loadedObject is Texture2D) {
				var texture = (Texture2D)loadedObject;
				if (borders.HasValue) {
					return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect, borders.Value);
				}
				else {
					return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
				}
			}
			else if (loadedObject is Material) {
				return ExtractSprite(((Material)loadedObject).mainTexture, borders);
			}
			else if (loadedObject is Component) {
				return ExtractSprite(((Component)loadedObject).gameObject, borders);
			}
			else if (loadedObject is GameObject) {
				var gameObject = (GameObject)loadedObject;
				var itemResources = gameObject.GetComponentInChildren<Config.ItemResources>();
				if (itemResources != null) {
					return itemResources.Icon;
				}
				else {
					var renderer = gameObject.GetComponentInChildren<Renderer>();
					if (renderer != null) {
						var material = renderer.sharedMaterial;
						if (material != null && material.mainTexture is Texture2D) {
							return ExtractSprite(material.mainTexture, borders);
						}
					}
				}
			}
			return null;
		}

		private static void SetupImage(Image image, URLLoadResult result, Vector4? border) {
			if (image == null || result.Result == null) {
				return;
			}

			var obj = result.Result;
			// A loaded GameObject whose root has a RectTransform is treated as a UI prefab. It is
			// instantiated as a child of the image, keeping its local layout values, and the image
			// itself is made transparent.
			if (obj is GameObject) {
				GameObject go = (GameObject)obj;
				if (go.transform is RectTransform) {
					var layoutElement = image.gameObject.GetComponent<LayoutElement>();
					if (layoutElement) {
						GameObject.Destroy(layoutElement);
					}
					go = GameObject.Instantiate(go);
					go.transform.SetParent(image.transform, false);
					image.color = Color.clear;
					image.gameObject.SetActive(true);
					return;
				}
			}
			var sprite = ExtractSprite(obj, border);
			// The sprite's pixel size becomes the minimum size, so a 128x64 texture gives a
			// minWidth of 128 and a minHeight of 64.
			if (sprite != null) {
				// Ensure that we can scale this image using layout constraints
				var layoutConstraints = image.GetComponent<LayoutElement>() ?? image.gameObject.AddComponent<LayoutElement>();
				layoutConstraints.minWidth = sprite.rect.width;
				layoutConstraints.minHeight = sprite.rect.height;
				image.gameObject.SetActive(true);
				image.sprite = sprite;
				// Only textures flagged as destroyable are recorded, meaning those the loader
				// decoded from data URLs or downloads, not Resources or bundle assets. Each later
				// load on the same object replaces the recorded texture.
				if (result.DestroyableTexture) {
					var destroyable = image.GetComponent<DestroyableTexture>();
					if (destroyable == null) {
						destroyable = image.gameObject.AddComponent<DestroyableTexture>();
					}
					destroyable.Texture = sprite.texture;
				}
			}
		}

		private static URLLoader Loader = new URLLoader();

		// Content loaded by a URLLoader
		private struct URLLoadResult {
			public URLLoadResult(UnityEngine.Object obj) {
				Result = obj;
				DestroyableTexture = false;
			}
			public URLLoadResult(Texture2D tex, bool destroyable) {
				Result = tex;
				DestroyableTexture = destroyable;
			}
			public readonly UnityEngine.Object Result;
			public readonly bool DestroyableTexture;
		}

		// Loads a UnityEngine.Object from a URL
		// Currently supports res:// (for Resources folder), http(s):// (downloads textures & unity .unity3d files), and data:image (for data urls with PNG or JPEG data)
		private class URLLoader : MultiCallbackTaskPerformer<string, URLLoadResult> {
			protected override IEnumerator DoPerformTask(string url, ResultCallback loadedCallback) {
				if (url.StartsWith("res://")) {
					UnityEngine.Object loadedObject = null;
					var loader = PrefabLoader.LoadCoroutine<UnityEngine.Object>(url.Substring(6), (result) => { loadedObject = result; });
					while (loader.MoveNext()) {
						yield return loader.Current;
					}

					loadedCallback(new URLLoadResult(loadedObject));
				}
				else if (url.StartsWith("data:image/jpeg;base64,") || url.StartsWith("data:image/png;base64,")) {
					var jpeg = url.StartsWith ("data:image/jpeg");
					// The URL is split at the first comma only, which separates the media header
					// from the base64 payload. The 4x4 texture is a placeholder that LoadImage
					// resizes, and passing true makes it non-readable after upload. JPEG data gets
					// RGB24 and PNG data gets ARGB32.
					var parts = url.Split(new [] { ',' }, 2);
					if (parts.Length == 2) {
						var bytes = Convert.FromBase64String(parts[1]);
						if (bytes != null) {
							var tex = new Texture2D(4, 4, jpeg ? TextureFormat.RGB24 : TextureFormat.ARGB32, false);
							tex.wrapMode = TextureWrapMode.Clamp;
            				if (tex.LoadImage(bytes, true)) {
								loadedCallback(new URLLoadResult(tex, true));
							}
						}
					}
				}
				else {
					var www = WWWCache.LoadFromCacheOrDownload(url);
					yield return www;
					if (www != null && string.IsNullOrEmpty(www.error)) {
						var contentType = www.responseHeaders.Get ("CONTENT-TYPE", string.Empty);

						var dotIndex = url.LastIndexOf (".");
						var extension = dotIndex < 0 ? string.Empty : url.Substring (dotIndex).ToLowerInvariant ();

						var jpeg = contentType == "image/jpeg" || extension == ".jpg" || extension == ".jpeg";
						var png = jpeg || contentType == "image/png" || extension == ".png";
						var unity3d = extension == ".unity3d";

						// When neither the header nor the extension identified the format, the
						// first bytes are compared with pngHeader, jpegHeader and the Unity bundle
						// signature. The data must be longer than 8 bytes for this check. The XOR
						// makes png true when exactly one of the PNG and JPEG checks matched; JPEG
						// bytes, for example, set both png and jpeg.
						if (!png && !unity3d) {
							// Test the magic header so we can infer the format of the file
							var data = www.bytes;
							if(data.Length > 8) {
								byte[] pngHeader = new byte[] {137, 80, 78, 71, 13, 10, 26, 10};
								byte[] jpegHeader = new byte[] {255, 216, 255, 224};
								byte[] unityHeader = System.Text.Encoding.ASCII.GetBytes("UnityFS\0");
								var badPng = false;
								var badJpeg = false;
								var badUnity = false;
								for (int i = 0; i < pngHeader.Length; ++i) {
									if (data[i] != pngHeader[i]) {
										badPng = true;
									}
									if (i < jpegHeader.Length && data[i] != jpegHeader[i]) {
										badJpeg = true;
									}
									if (data[i] != unityHeader[i]) {
										badUnity = true;
									}
								}
								png = badPng ^ badJpeg;
								jpeg = !badJpeg;
								unity3d = !badUnity;
							}
						}

						if (png) {
							var tex = new Texture2D (4, 4, jpeg ? TextureFormat.RGB24 : TextureFormat.ARGB32, false);
							tex.wrapMode = TextureWrapMode.Clamp;
							www.LoadImageIntoTexture (tex);
							if (tex != null) {
									// The download is added to WWWCache only after it has been
									// decoded into a texture.
									WWWCache.AddToCache(www);
									loadedCallback (new URLLoadResult (tex, true));
							}
						}
						else if (unity3d) {
							// Load a unity3d AssetBundle
							var bundle = www.assetBundle;
							// A bundle is cached and returned only when it has a main asset. That
							// asset is passed on as non-destroyable.
							if (bundle != null && bundle.mainAsset != null) {
								WWWCache.AddToCache(www);
								loadedCallback (new URLLoadResult (bundle.mainAsset));
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Destroys the recorded loader-created texture when this object is destroyed.
		/// </summary>
		private class DestroyableTexture : MonoBehaviour {
			public Texture2D Texture;

			void OnDestroy() {
				if (Texture != null) {
					Destroy(Texture);
				}
			}
		}
	}
}
