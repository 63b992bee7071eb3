// Stand-in for UnityEngine.SceneManagement.Scene: the loaded scene's name, handle and root objects.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		readonly string m_Name;
		readonly int m_Handle;

		internal Scene(string name, int handle)
		{
			m_Name = name;
			m_Handle = handle;
		}

		public string name
		{
			get { return m_Name; }
		}

		public int handle
		{
			get { return m_Handle; }
		}

		public GameObject[] GetRootGameObjects()
		{
			List<GameObject> roots = new List<GameObject>();
			// Ignores this scene's handle; Unity returns only that scene's roots.
			foreach (GameObject go in Host.SceneObjects())
			{
				if (go.transform.parent == null && !go.m_DontDestroyOnLoad)
					roots.Add(go);
			}
			return roots.ToArray();
		}
	}
}
