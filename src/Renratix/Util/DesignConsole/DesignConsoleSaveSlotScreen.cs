/*
 * Manages one save slot: it shows the slot's state and offers use, save, load and clear actions,
 * each in a group whose visibility comes from a predicate. The predicates compare this slot with
 * the enabled slot stored in PlayerPrefs and ask GameplayConfigurationConstantsManager whether a
 * file exists. Each action reports its result by passing a prefix to UpdateMessage.
 */
using UnityEngine;

namespace Renratix.Util.DesignConsole
{
	public class DesignConsoleSaveSlotScreen : DesignConsoleScreen
	{
		int slot;
		DesignConsoleTextControl message;
		
    	public DesignConsoleSaveSlotScreen(int slot) : base("Save Slot " + slot)
    	{
    		this.slot = slot;
    		
        	message = new DesignConsoleTextControl(string.Empty, false);
			UpdateMessage();
			AddControl(message);
			AddGroup(CanUseSlot,
					 new DesignConsoleButtonControl("Use slot", Use),
					 new DesignConsoleTextControl("Using a slot saves the current configuration to it immediately (overwriting existing values, if any.) Changes are automatically saved to this slot and this slot is used automatically on the next launch", false)
					);
			AddGroup(CanSaveSlot,
					 new DesignConsoleButtonControl("Save current configuration to slot", Save),
					 new DesignConsoleTextControl("Saving the current configuration writes the current configuration to another slot you are not using", false)
					);
			AddGroup(CanLoadSlot,
					 new DesignConsoleButtonControl("Load configuration from slot", Load),
					 new DesignConsoleTextControl("Loads the configuration in this slot, but does not automatically save to this slot or load it on a future launch. If you are already using a different save slot, pressing this button will copy the data from this slot to that slot.", false)
					);
			AddGroup(CanDeleteSlot,
					 new DesignConsoleButtonControl("Clear this slot", Delete),
					 new DesignConsoleTextControl("Deletes all saved data for this slot.", false)
					);
		}
		
		/// <summary>
		/// True whenever another slot, or none (-1), is enabled; false for the active slot, which
		/// therefore hides all four groups.
		/// </summary>
		bool CanUseSlot()
		{
			return PlayerPrefs.GetInt(GameplayConfigurationConstantsManager.EnabledSaveSlotKey, -1) != slot;
		}
		
		/// <summary>
		/// Loading and clearing also need an existing file for this slot.
		/// </summary>
		bool CanLoadSlot()
		{
			return CanUseSlot() && GameplayConfigurationConstantsManager.GetSaveFileExists(slot);
		}
		
		bool CanDeleteSlot()
		{
			return CanLoadSlot();
		}
		
		bool CanSaveSlot()
		{
			return CanUseSlot();
		}
		
		/// <summary>
		/// The slot is enabled before saving, so the message Save builds already reports it as
		/// active; the final call then rebuilds the message without the Saved or Error prefix.
		/// </summary>
		void Use()
		{
			PlayerPrefs.SetInt(GameplayConfigurationConstantsManager.EnabledSaveSlotKey, slot);
			Save();
			UpdateMessage();
		}
		
		void Save()
		{
			string text;
			if(GameplayConfigurationConstantsManager.SaveFile(slot))
			{
				text = "Saved.";
			}
			else
			{
				text = "Error saving.";
			}
			UpdateMessage(text);
		}
		
		void Load()
		{
			string text;
			// A null result from LoadFile counts as success; any other result is reported as an
			// error.
			if(GameplayConfigurationConstantsManager.LoadFile(slot) == null)
			{
				text = "Loaded.";
			}
			else
			{
				text = "Error loading.";
			}
			UpdateMessage(text);
		}
		
		void Delete()
		{
			string text;
			if(GameplayConfigurationConstantsManager.DeleteFile(slot))
			{
				text = "Deleted.";
			}
			else
			{
				text = "Error deleting.";
			}
			UpdateMessage(text);
		}
		
		/// <summary>
		/// Picks one state text, then prefixes extraText if given; for example, Save on an inactive
		/// slot with a file yields "Saved. Data last saved in this slot on" followed by the time.
		/// </summary>
		void UpdateMessage(string extraText = null)
		{
			int saveSlot = PlayerPrefs.GetInt(GameplayConfigurationConstantsManager.EnabledSaveSlotKey, -1);
			if(saveSlot == slot)
			{
				message.Text = "Changes are being saved automatically to this slot and it will be reloaded on application launch";
			}
			else if(GameplayConfigurationConstantsManager.GetSaveFileExists(slot))
			{
				message.Text = "Data last saved in this slot on " + GameplayConfigurationConstantsManager.GetSaveFileModificationTime(slot);
			}
			else
			{
				message.Text = "No data exists in this file.";
			}
			
			if(extraText != null)
			{
				message.Text = extraText + " " + message.Text;
			}
		}
	}
}
