/*
 * Prints a text snapshot of the running scene to a writer, in this order: the scene name, the
 * controls, the texts, the cards grouped by location, any score animations, the pegs, the UI
 * texts, native dialogs and GUI labels. Program's "show" command sends it to the console. Notch
 * turns a slider handle's position into the nearest notch name, and PrintCards lists cards by the
 * location that holds them.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Renratix.Ui;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Start
{
	// What a player would see: the scene, the controls one can touch, the texts, the cards on the table
	// (face-down ones only counted), the score animations, the pegs and the GUI labels.
	public static class Show
	{
		public static void Print(TextWriter output)
		{
			output.WriteLine("== " + SceneManager.GetSceneAt(0).name);
			List<string> controls = new List<string>();
			foreach (Control control in Object.FindObjectsOfType<Control>())
			{
				// Cards are listed separately by PrintCards, and scrollers have no label worth
				// showing.
				if (control is CardController || control is ScrollController)
				{
					continue;
				}
				TextBox label = control.GetComponentInChildren<TextBox>();
				string entry = control.name;
				// A label is added only when it differs from the name. A button "Inbox" labelled
				// "Inbox" prints as "Inbox", while "Sound" labelled "Sound: off" prints as "Sound
				// [Sound: off]".
				if (label != null && label.Text != control.name)
				{
					entry += " [" + label.Text + "]";
				}
				if (control is SliderHandle)
				{
					entry += " at " + Notch((SliderHandle)control);
				}
				// "(off)" wins over "(on)": a disabled control that is also selected shows only
				// "(off)".
				if (!control.InteractionEnabled || control.Disabled)
				{
					entry += " (off)";
				}
				else if (control.Selected)
				{
					entry += " (on)";
				}
				controls.Add(entry);
			}
			output.WriteLine("controls: " + string.Join(", ", controls));
			foreach (TextBox text in Object.FindObjectsOfType<TextBox>())
			{
				// Skips empty texts, root-level texts and texts under a Control or a ValueSlider,
				// because those already appear as button labels or notch names.
				if (text.Text.Length > 0 && text.transform.parent != null && text.transform.parent.GetComponent<Control>() == null
					&& text.transform.parent.GetComponent<ValueSlider>() == null)
				{
					output.WriteLine("text " + text.name + ": " + text.Text);
				}
			}
			PrintCards(output);
			foreach (PlayScoreAnimation score in Object.FindObjectsOfType<PlayScoreAnimation>())
			{
				output.WriteLine("score animation: +" + Sprite(score.Digit1) + Sprite(score.Digit2) + " " + Sprite(score.Type));
			}
			BoardView board = Object.FindObjectOfType<BoardView>();
			GameController game = Object.FindObjectOfType<GameController>();
			if (board != null && game != null && game.Human != null)
			{
				// Each side defaults to "A" or "B" and is then renamed through the players'
				// PegType indices. For example, human PegType 0 and computer PegType 1 print the
				// human's name first.
				string[] owners = { "A", "B" };
				owners[game.Computer.PegType] = game.Computer.Name;
				owners[game.Human.PegType] = game.Human.Name;
				output.WriteLine("pegs (back/front hole): " + owners[0] + " " + board.GetCurrentPegHoleIndex(0, 0) + "/" + board.GetCurrentPegHoleIndex(0, 1)
					+ ", " + owners[1] + " " + board.GetCurrentPegHoleIndex(1, 0) + "/" + board.GetCurrentPegHoleIndex(1, 1));
			}
			foreach (UnityEngine.UI.Text text in Object.FindObjectsOfType<UnityEngine.UI.Text>())
			{
				if (text.text.Length > 0)
				{
					output.WriteLine("text " + text.name + ": " + text.text);
				}
			}
			foreach (string dialog in Host.NativeDialogs)
			{
				output.WriteLine("native dialog: " + dialog);
			}
			if (Host.GuiLabels.Count > 0)
			{
				List<string> gui = new List<string>();
				for (int i = 0; i < Host.GuiLabels.Count; i++)
				{
					gui.Add(Host.GuiLabels[i] + (Host.GuiLabelOn(i) ? " (on)" : ""));
				}
				output.WriteLine("gui: " + string.Join(" | ", gui));
			}
		}

		static void PrintCards(TextWriter output)
		{
			// Views are used only to collect distinct locations in first-seen order. The cards
			// themselves are then read from each location's Cards list.
			Dictionary<CardLocation, List<CardView>> byLocation = new Dictionary<CardLocation, List<CardView>>();
			List<CardLocation> order = new List<CardLocation>();
			foreach (CardView view in Object.FindObjectsOfType<CardView>())
			{
				if (view.Location == null)
				{
					continue;
				}
				if (!byLocation.ContainsKey(view.Location))
				{
					byLocation[view.Location] = new List<CardView>();
					order.Add(view.Location);
				}
			}
			foreach (CardLocation location in order)
			{
				StringBuilder line = new StringBuilder("cards " + location.name + ":");
				int faceDown = 0;
				foreach (CardView view in location.Cards)
				{
					if (!view.FaceActive)
					{
						faceDown++;
						continue;
					}
					line.Append(" " + Finger.CardName(view.Card));
					// The asterisk marks a selection only at locations that take card input.
					if (view.Selected && location.GetComponent<CardLocationInputHandler>() != null)
					{
						line.Append("*");
					}
					if (view.CantPlay)
					{
						line.Append("(dim)");
					}
				}
				if (faceDown > 0)
				{
					// The count covers face-down cards, but the range spans every card in the
					// location. For example, "2 face down (Crib#1..Crib#4)" for a four-card
					// location.
					line.Append(" " + faceDown + " face down (" + location.name + "#1.." + location.name + "#" + location.Cards.Count + ")");
				}
				output.WriteLine(line);
			}
		}

		static string Sprite(SpriteRenderer renderer)
		{
			// Returns an empty string for a missing, inactive or sprite-less renderer, so an
			// unused digit adds nothing to the score text.
			return renderer != null && renderer.gameObject.activeSelf && renderer.sprite != null ? renderer.sprite.name : "";
		}

		static string Notch(SliderHandle handle)
		{
			Transform slider = handle.transform.parent;
			Transform nearest = null;
			foreach (Transform child in slider)
			{
				// Only notch labels are considered: the handle itself and the "Title" text are
				// excluded. Because the comparison is strict, a tie keeps the earlier child.
				if (child != handle.transform && child.GetComponent<TextBox>() != null && child.name != slider.name + "Title"
					&& (nearest == null || Mathf.Abs(child.localPosition.x - handle.transform.localPosition.x) < Mathf.Abs(nearest.localPosition.x - handle.transform.localPosition.x)))
				{
					nearest = child;
				}
			}
			return nearest == null ? "" : nearest.name;
		}
	}
}
