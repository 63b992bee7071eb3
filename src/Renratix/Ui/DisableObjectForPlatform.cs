using UnityEngine;

namespace Renratix.Ui {

	public class DisableObjectForPlatform : MonoBehaviour {

		public bool DisableForAndroid;
		public bool DisableForiOS;
		public bool DisableForOther;

		private void Awake() {
			gameObject.SetActive(!DisableForAndroid );
		}
	}
}
