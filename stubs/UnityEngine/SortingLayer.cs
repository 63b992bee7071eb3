// Stand-in for UnityEngine.SortingLayer: "Default" is id 0; any other name asked for gets the next id and keeps it.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct SortingLayer
	{
		static readonly List<string> names = new List<string> { "Default" };

		public static int NameToID(string name)
		{
			lock (names)
			{
				int index = names.IndexOf(name);
				if (index < 0)
				{
					names.Add(name);
					index = names.Count - 1;
				}
				return index;
			}
		}

		public static string IDToName(int id)
		{
			lock (names)
			{
				return id >= 0 && id < names.Count ? names[id] : "<unknown layer>";
			}
		}
	}
}
