using UnityEngine;
using Renratix.Ui;

/// <summary>
/// On the inbox: shows the content of the pressed tab (0 the messages, 1 social) and marks its tab
/// button; the tab buttons reach TabPressed through SendMessageOnClick.
/// </summary>
public class InboxTabController : MonoBehaviour
{
	public GameObject[] Tabs;
	public Button[] TabButtons;

	public void TabPressed(int tab)
	{
		for (int i = 0; i < Tabs.Length; i++)
		{
			Tabs[i].SetActive(i == tab);
			TabButtons[i].Selected = (i == tab);
		}
	}
}
