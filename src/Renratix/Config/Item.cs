/*
 * Base class for config-defined items: it reads the ID, name, icon resource name, description and
 * numeric ID from a dictionary, and takes the sort order from the item's position. It also keeps
 * lazily loaded resources per resource name. LoadResource starts one PrefabLoader load per name,
 * queues callers until it finishes and caches the result for GetResource, and UnloadResource drops
 * it. The icon helpers load the icon prefab, take the Sprite from its ItemResources component and
 * assign it to a sprite renderer or UI image.
 */
using Renratix.Util;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Renratix.Config {
	public class Item {
		public readonly string ID;
		public string Name;
		public readonly string IconResource;
		public string Description;
		public readonly int SortOrder;
		public readonly int NumericID;

		/// <summary>
		/// Null until a LoadIcon call has finished.
		/// </summary>
		public Sprite Icon { get { return GetResource<Sprite>(IconResource); } }

		/// <summary>
		/// Load state for one resource name; Callback collects waiting callers, and Finish fires
		/// them once with LoadedResource, which may be null, then clears them.
		/// </summary>
		private class ResourceInfo {
			public UnityEngine.Object LoadedResource;
			public Action<object> Callback;
			public bool Loading;

			public ResourceInfo() {
			}

			public void Finish<T>() where T : UnityEngine.Object {
				Loading = false;
				if (Callback != null) {
					Callback(LoadedResource);
				}
				Callback = null;
			}
		}
		private Dictionary<string, ResourceInfo> resources;

		protected Item(Dictionary<string, object> dict, int sortOrder) {
			// An override of GetDefaultID runs before the subclass constructor body, so it can
			// only rely on the dictionary.
			this.ID = dict.Get("id", GetDefaultID(dict));
			if (string.IsNullOrEmpty(this.ID)) {
				throw new ArgumentException("ID is missing");
			} else {
				this.Name = dict.Get("name", null as string);
				this.IconResource = dict.Get("icon", null as string);
				this.Description = dict.Get("description", "description not provided");
				this.SortOrder = sortOrder;
				// NumericID defaults to SortOrder, the item's index among accepted entries.
				this.NumericID = dict.Get("numericID", this.SortOrder);
			}
		}

		protected virtual string GetDefaultID(Dictionary<string, object> dict) {
			return null;
		}

		public void LoadIcon(Action<Sprite> callback = null) {
			LoadResource<Sprite>(IconResource, (loadedObject) =>
				{
					// A missing ItemResources component or icon logs an error and yields null,
					// which the callback then receives.
					ItemResources resources = loadedObject.GetComponent<ItemResources>();
					if (resources == null || resources.Icon == null) {
						Debug.LogError("Item " + this.Name + " (" + this.ID + ") is missing its icon resource.");
						return null;
					} else {
						return resources.Icon;
					}
				},
				(Sprite result) =>
				{
					if (callback != null) {
						callback(result);
					}
				}, true);
		}

		public void LoadIcon(SpriteRenderer target, bool activate = false) {
			LoadIcon((Sprite sprite) =>
				{
					// Unity's bool check skips targets destroyed before an asynchronous load
					// finishes.
					if (target) {
						target.sprite = sprite;
						if (activate) {
							target.gameObject.SetActive(true);
						}
					}
				});
		}

		public void LoadIcon(Image target, bool activate = false) {
			LoadIcon((Sprite sprite) =>
				{
					if (target) {
						target.sprite = sprite;
						if (activate) {
							target.gameObject.SetActive(true);
						}
					}
				});
		}

		public void LoadOverrideIcon(Image target) {
			LoadIcon((Sprite sprite) =>
				{
					if (target) {
						target.overrideSprite = sprite;
					}
				});
		}

		public void LoadIcon(RawImage target, bool activate = false) {
			LoadIcon((Sprite sprite) =>
				{
					if (target) {
						// The whole sprite texture is used, or null when no sprite loaded.
						target.texture = sprite ? sprite.texture : null;
						if (activate) {
							target.gameObject.SetActive(true);
						}
					}
				});
		}

		public void UnloadIcon() {
			UnloadResource(IconResource);
		}

		protected void LoadResource<T>(string resourceName, Func<GameObject, T> resourceExtractor = null, Action<T> callback = null, bool asynchronous = true)
			where T : UnityEngine.Object {
			// An empty name calls back at once with null and caches nothing.
			if (string.IsNullOrEmpty(resourceName)) {
				if (callback != null) {
					callback(null);
				}
			} else {
				ResourceInfo info;
				if (resources == null) {
					resources = new Dictionary<string, ResourceInfo>();
					info = null;
				} else {
					info = resources.Get(resourceName, null);
				}
				if (info == null) {
					info = new ResourceInfo();
					resources[resourceName] = info;
				}
				if (callback != null) {
					// The callback is queued before the state checks, so it fires either right
					// away from the cache or when the pending load finishes; "as T" gives null for
					// a mismatched type.
					info.Callback += (obj) => callback(obj as T);
				}
				if (info.LoadedResource != null) {
					info.Finish<T>();
				} else if (!info.Loading) {
					info.Loading = true;
					PrefabLoader.Load(resourceName, (GameObject loadedObject) =>
					{
						// If the load failed or UnloadResource cleared Loading in the meantime,
						// waiting callers get the current (null) resource and nothing is stored.
						if (loadedObject == null || !info.Loading) {
							info.Finish<T>();
							return;
						}
						if (resourceExtractor == null) {
							info.LoadedResource = loadedObject;
						} else {
							info.LoadedResource = resourceExtractor(loadedObject);
						}
						info.Finish<T>();
					}, asynchronous);
				}
			}
		}

		/// <summary>
		/// Returns null when the name was never requested, is still loading or was unloaded.
		/// </summary>
		protected T GetResource<T>(string resourceName) where T : UnityEngine.Object {
			if (resources == null) {
				return null;
			}
			ResourceInfo resource = resources.Get(resourceName, null);
			if (resource == null) {
				return null;
			}
			return resource.LoadedResource as T;
		}

		protected void UnloadResource(string resourceName) {
			if (resources == null) {
				return;
			}
			ResourceInfo resource = resources.Get(resourceName, null);
			if (resource != null) {
				resource.Loading = false;
				var loadedObject = resource.LoadedResource;
				if (loadedObject is GameObject || loadedObject is Component) {
					// Don't free game objects. They can go through the cache.
				} else {
					Resources.UnloadAsset(resource.LoadedResource);
				}
				// Cleared in both cases so GetResource returns null and the next LoadResource
				// loads again.
				resource.LoadedResource = null;
			}
		}

		public override string ToString() { return Name; }
	}
}
