/*
 * Builds an editor screen for any object with one field per public instance field, sorted
 * alphabetically by name so the order stays stable.
 */
using System;
using System.Reflection;
using UnityEngine;

#pragma warning disable 219, 414

namespace Renratix.Util.DesignConsole
{
	internal class DesignConsoleConfigurationFileItemScreen : DesignConsoleEditorScreen
	{

		public DesignConsoleConfigurationFileItemScreen(string name, object item) : base(name)
		{
			var fields = item.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
			Array.Sort(fields, (FieldInfo a, FieldInfo b) => a.Name.CompareTo(b.Name));

			foreach (var field in fields)
			{
				AddField(item, field);
			}
		}
	}
}
