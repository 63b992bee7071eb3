// Stand-in for UnityEngine.Resources: loads what the host registered by path (made once, kept as an asset),
// or a TextAsset from a file in the host's resource folders ("p", "p.bytes" or "p.txt").
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		internal static readonly Dictionary<string, Func<Object>> makers = new Dictionary<string, Func<Object>>();
		internal static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
		internal static readonly List<string> folders = new List<string>();

		internal static void Clear()
		{
			makers.Clear();
			loaded.Clear();
			folders.Clear();
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			Object asset = Find(path, systemTypeInstance);
			if (asset == null)
				return null;
			if (systemTypeInstance.IsInstanceOfType(asset))
				return asset;
			if (asset is GameObject && typeof(Component).IsAssignableFrom(systemTypeInstance))
				return ((GameObject)asset).GetComponent(systemTypeInstance);
			return null;
		}

		static Object Find(string path, Type type)
		{
			Object asset;
			if (loaded.TryGetValue(path, out asset) && asset != null)
				return asset;
			Func<Object> make;
			if (makers.TryGetValue(path, out make))
			{
				asset = Host.MakeAsset(make);
				loaded[path] = asset;
				return asset;
			}
			if (!type.IsAssignableFrom(typeof(TextAsset)))
				return null;
			foreach (string folder in folders)
			{
				foreach (string suffix in new string[] { "", ".bytes", ".txt" })
				{
					string file = Path.Combine(folder, path + suffix);
					if (File.Exists(file))
					{
						asset = new TextAsset(File.ReadAllBytes(file));
						asset.name = Path.GetFileName(path);
						loaded[path] = asset;
						return asset;
					}
				}
			}
			return null;
		}

		public static ResourceRequest LoadAsync(string path, Type type)
		{
			ResourceRequest r = new ResourceRequest();
			r.m_Asset = Load(path, type);
			r.m_IsDone = true;
			return r;
		}

		/// <summary>
		/// This does nothing in this stub, and the asset stays in loaded. Unity frees the asset
		/// from memory.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload)
		{
		}

		/// <summary>
		/// This stub finds only assets loaded through this class, unlike Unity, which also returns
		/// scene objects and every other loaded object of the type.
		/// </summary>
		public static T[] FindObjectsOfTypeAll<T>() where T : Object
		{
			List<T> found = new List<T>();
			foreach (Object o in loaded.Values)
			{
				if (o is T && o)
					found.Add((T)o);
			}
			return found.ToArray();
		}

		/// <summary>
		/// This stub gives a blank new T named after the path and keeps it per path, not Unity's
		/// built-in asset.
		/// </summary>
		public static T GetBuiltinResource<T>(string path) where T : Object
		{
			Object asset;
			if (!loaded.TryGetValue("builtin:" + path, out asset))
			{
				asset = (Object)Activator.CreateInstance(typeof(T), true);
				asset.name = Path.GetFileNameWithoutExtension(path);
				loaded["builtin:" + path] = asset;
			}
			return (T)asset;
		}
	}
}
