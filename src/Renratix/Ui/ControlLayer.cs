/*
 * Gives a layer name and order to a GameObject that must also carry a Control.
 */
using UnityEngine;

namespace Renratix.Ui
{
	[RequireComponent(typeof(Control))]
	public class ControlLayer : MonoBehaviour
	{
		public string layerName;
		public int orderInLayer;
	}
}
