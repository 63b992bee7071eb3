/*
 * Shows the autosave state and offers buttons to turn autosave off, reset values, or open one save
 * slot. The enabled slot lives in PlayerPrefs under EnabledSaveSlotKey, where -1 or an absent key
 * means autosave is off; UpdateMessage rereads it.
 */
using UnityEngine;
using System;

namespace Renratix.Util.DesignConsole
{
	public class DesignConsoleSaveScreen : DesignConsoleScreen
	{
		DesignConsoleTextControl message;
		
    	public DesignConsoleSaveScreen() : base("Save Design Console")
    	{
        	message = new DesignConsoleTextControl(string.Empty, false);
			UpdateMessage();
			AddControl(message);
			AddButton("Disable Autosave", DisableAutoSave);
			AddButton("Reset To Defaults", ResetToDefaults);
			
			for(int i = 0; i < GameplayConfigurationConstantsManager.MaxSaveFiles; i++)
			{
				// The slot number is stored as the button context and is cast back to int when the
				// slot screen is opened.
				AddButton("Slot " + i + "...", GotoSaveSlotScreen, i);
			}
		}
		
		void UpdateMessage()
		{
			int saveSlot = PlayerPrefs.GetInt(GameplayConfigurationConstantsManager.EnabledSaveSlotKey, -1);
			if(saveSlot == -1)
			{
				message.Text = "Changes are <b>NOT</b> being autosaved. Console values will revert to their defaults on application launch.";
			}
			else
			{
				message.Text = "Changes are being automatically saved to slot " + saveSlot + ". On application launch, " + saveSlot + " will be automatically loaded.";
			}
		}
		
		void DisableAutoSave()
		{
			PlayerPrefs.SetInt(GameplayConfigurationConstantsManager.EnabledSaveSlotKey, -1);
			UpdateMessage();
		}
		
		void ResetToDefaults()
		{
			GameplayConfigurationConstantsManager.ResetToDefaults();
		}

		void GotoSaveSlotScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
        {
			parameters.Displayer.PushScreen(new DesignConsoleSaveSlotScreen((int)parameters.Context));
		}
		
		/// <summary>
		/// Refreshes the text on return from a slot screen, where a slot may have been enabled.
		/// </summary>
		public override void OnAppear()
		{
			UpdateMessage();
		}
	}
}
