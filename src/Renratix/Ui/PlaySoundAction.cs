using UnityEngine;

namespace Renratix.Ui
{
	/// <summary>
	/// Plays a clip at a point once the wait before it has passed.
	/// </summary>
	public class PlaySoundAction : AbstractRunnableAction
	{
		private AudioClip clip;
		private Vector3 position;

		public PlaySoundAction(AudioClip clip, Vector3 position, float delay) : base(delay)
		{
			this.clip = clip;
			this.position = position;
		}

		protected override void Run()
		{
			if (clip != null)
			{
				AudioSource.PlayClipAtPoint(clip, position);
			}
		}
	}
}
