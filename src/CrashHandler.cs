using UnityEngine;

/// <summary>
/// The player's way to reach the studio: the inbox's Contact button asks it for the feedback form,
/// which is a mail to the studio's support address.
/// </summary>
public class CrashHandler
{
	private const string FeedbackURL = "mailto:support@studio.example?subject=Feedback";

	private static CrashHandler instance = new CrashHandler();

	public static CrashHandler Instance
	{
		get { return instance; }
	}

	public void ShowFeedback()
	{
		Application.OpenURL(FeedbackURL);
	}
}
