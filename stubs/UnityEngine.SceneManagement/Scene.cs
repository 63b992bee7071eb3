// Stand-in for UnityEngine.SceneManagement.Scene: the loaded scene's name and its root objects.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		readonly string m_Name;

		internal Scene(string name)
		{
			m_Name = name;
		}

		public string name
		{
			get { return m_Name; }
		}

		public GameObject[] GetRootGameObjects()
		{
			List<GameObject> roots = new List<GameObject>();
			foreach (GameObject go in Host.SceneObjects())
			{
				if (go.transform.parent == null && !go.m_DontDestroyOnLoad)
					roots.Add(go);
			}
			return roots.ToArray();
		}
	}
}
