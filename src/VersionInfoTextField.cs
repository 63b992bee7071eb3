/*
 * On Start, writes Format into the sibling Text, with Application.version as {0}, the literal held
 * in gitSHA as {1}, and zero as {2}.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class VersionInfoTextField : MonoBehaviour {
	[Tooltip("Parameters: version number, build name, build number")]
	public string Format = "Version {0} {1} (Build {2})";
	
	void Start () {
		string gitSHA = "google";
		int BuildNumber = 0;
		GetComponent<Text>().text = string.Format(Format, Application.version, gitSHA, BuildNumber);
	}
}
