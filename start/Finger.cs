using System;
using System.Collections.Generic;
using Renratix.Ui;
using UnityEngine;

namespace Start
{
	// The player's finger: touches go through Input.touches at the screen point where the named object
	// is seen, so the game's own dispatcher, hit tests and handlers take them.
	public static class Finger
	{
		const int DragSteps = 8;

		// Touch down and up on the object; false if no active object has that name.
		public static bool Tap(string name, float frameStep)
		{
			Vector2 point;
			if (!Find(name, out point))
			{
				return false;
			}
			TouchAt(point, frameStep);
			return true;
		}

		// Touch down and up at a screen point (pixels, y up).
		public static void TouchAt(Vector2 point, float frameStep)
		{
			Touch(TouchPhase.Began, point, frameStep);
			Touch(TouchPhase.Ended, point, frameStep);
		}

		// Touch down on one object, move onto the other, lift.
		public static bool Drag(string from, string to, float frameStep)
		{
			Vector2 start, end;
			if (!Find(from, out start) || !Find(to, out end))
			{
				return false;
			}
			Touch(TouchPhase.Began, start, frameStep);
			for (int i = 1; i <= DragSteps; i++)
			{
				Touch(TouchPhase.Moved, start + (end - start) * ((float)i / DragSteps), frameStep);
			}
			Touch(TouchPhase.Ended, end, frameStep);
			return true;
		}

		static void Touch(TouchPhase phase, Vector2 point, float frameStep)
		{
			Touch touch = new Touch();
			touch.fingerId = 0;
			touch.phase = phase;
			touch.position = point;
			touch.tapCount = 1;
			Host.QueueTouch(touch);
			Host.Step(frameStep);
		}

		// The screen point of the named card, the n-th card of a location ("DeckFan#7"), or the named
		// control or text; of controls that share a name, the top one, or the n-th from the top
		// ("DeleteMessage#2").
		public static bool Find(string name, out Vector2 point)
		{
			point = Vector2.zero;
			CardView card = FindCard(name);
			if (card != null)
			{
				return CardPoint(card, out point);
			}
			TouchDispatcher dispatcher = UnityEngine.Object.FindObjectOfType<TouchDispatcher>();
			if (dispatcher == null)
			{
				return false;
			}
			Camera camera = dispatcher.GetComponent<Camera>();
			int hash = name.LastIndexOf('#');
			int number;
			if (hash <= 0 || !int.TryParse(name.Substring(hash + 1), out number))
			{
				number = 1;
			}
			else
			{
				name = name.Substring(0, hash);
			}
			List<GameObject> targets = new List<GameObject>();
			foreach (SizeBehavior box in UnityEngine.Object.FindObjectsOfType<SizeBehavior>())
			{
				if (Matches(box.gameObject, name))
				{
					targets.Add(box.gameObject);
				}
			}
			if (targets.Exists(target => target.GetComponent<Control>() != null))
			{
				targets.RemoveAll(target => target.GetComponent<Control>() == null);
			}
			if (targets.Count == 0)
			{
				List<GameObject> texts = new List<GameObject>();
				foreach (TextBox text in UnityEngine.Object.FindObjectsOfType<TextBox>())
				{
					Control button = text.transform.parent != null ? text.transform.parent.GetComponent<Control>() : null;
					if (button != null && string.Equals(text.Text, name, StringComparison.OrdinalIgnoreCase))
					{
						targets.Add(button.gameObject);
					}
					else if (Matches(text.gameObject, name))
					{
						texts.Add(text.gameObject);
					}
				}
				if (targets.Count == 0)
				{
					targets = texts;
				}
			}
			List<Vector2> points = targets.ConvertAll(target => ScreenPoint(target, camera));
			points.Sort((a, b) => a.y != b.y ? b.y.CompareTo(a.y) : a.x.CompareTo(b.x));
			if (number < 1 || number > points.Count)
			{
				return false;
			}
			point = points[number - 1];
			return true;
		}

		static Vector2 ScreenPoint(GameObject target, Camera camera)
		{
			Vector3 centre = target.transform.position;
			SizeBehavior size = target.GetComponent<SizeBehavior>();
			if (size != null)
			{
				centre = target.transform.TransformPoint(new Vector3((0.5f - size.Anchor.x) * size.Size.x, (0.5f - size.Anchor.y) * size.Size.y, 0f));
			}
			return camera.WorldToScreenPoint(centre);
		}

		static bool Matches(GameObject go, string name)
		{
			return string.Equals(go.name, name, StringComparison.OrdinalIgnoreCase);
		}

		static CardView FindCard(string name)
		{
			int hash = name.LastIndexOf('#');
			foreach (CardView view in UnityEngine.Object.FindObjectsOfType<CardView>())
			{
				if (view.Location == null)
				{
					continue;
				}
				if (hash > 0)
				{
					int index;
					if (Matches(view.Location.gameObject, name.Substring(0, hash)) && int.TryParse(name.Substring(hash + 1), out index)
						&& index >= 1 && index <= view.Location.Cards.Count)
					{
						return view.Location.Cards[index - 1];
					}
				}
				else if (string.Equals(CardName(view.Card), name, StringComparison.OrdinalIgnoreCase))
				{
					return view;
				}
			}
			return null;
		}

		// A card as a player types it: rank and suit letter, as AH, 10D, KS.
		public static string CardName(Card card)
		{
			return card.ToString().Replace("♥", "H").Replace("♦", "D").Replace("♣", "C").Replace("♠", "S");
		}

		// A point of the card's touch box that no card in front of it covers, on the card camera's screen.
		static bool CardPoint(CardView card, out Vector2 point)
		{
			point = Vector2.zero;
			BoxCollider box = card.GetComponent<BoxCollider>();
			CardController controller = UnityEngine.Object.FindObjectOfType<CardController>();
			if (box == null || controller == null)
			{
				return false;
			}
			Camera camera = controller.Camera3D;
			for (int i = 0; i <= 8; i++)
			{
				for (int j = 0; j <= 8; j++)
				{
					float fx = (i % 2 == 0 ? i / 2 : -(i + 1) / 2) / 8f;
					float fy = (j % 2 == 0 ? j / 2 : -(j + 1) / 2) / 8f;
					Vector3 local = box.center + new Vector3(box.size.x * fx, box.size.y * fy, 0f);
					Vector3 screen = camera.WorldToScreenPoint(card.transform.TransformPoint(local));
					if (OnTop(card, camera.ScreenPointToRay(screen)))
					{
						point = screen;
						return true;
					}
				}
			}
			// Covered or not touchable now: the finger goes to its middle all the same.
			point = camera.WorldToScreenPoint(card.transform.TransformPoint(box.center));
			return true;
		}

		static bool OnTop(CardView card, Ray ray)
		{
			bool hit = false;
			foreach (RaycastHit h in Physics.RaycastAll(ray))
			{
				CardView other = h.transform.GetComponent<CardView>();
				if (other == card)
				{
					hit = true;
				}
				else if (other != null && other.OrderInLayer >= card.OrderInLayer)
				{
					return false;
				}
			}
			return hit;
		}
	}
}
