namespace Renratix.Ui
{
	using UnityEngine;

	/// <summary>
	/// When attached to an object, causes SendMessage on its target
	/// when clicked.
	/// </summary>
	public class SendMessageOnClick : MonoBehaviour
	{
		public string MethodName;
		public Component Target;
		public int IntArgument;
		public string StringArgument;

		public bool UseStringArgument;

		/// <summary>
		/// Target and MethodName must be set. Only one argument is sent, chosen by
		/// UseStringArgument.
		/// </summary>
		public void OnClick()
		{
			if (this.UseStringArgument)
			{
				this.Target.SendMessage(this.MethodName, this.StringArgument);
			}
			else
			{
				this.Target.SendMessage(this.MethodName, this.IntArgument);
			}
		}
	}
}
