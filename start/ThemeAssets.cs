using System.Collections.Generic;
using UnityEngine;

namespace Start
{
	// The resource "classic_theme": 52 card faces, the card back, two peg sprites, the board with its
	// 120 holes a side and the table; blank art throughout.
	public static class ThemeAssets
	{
		public static Object Make()
		{
			GameObject go = Build.Obj("classic_theme", null);
			Theme theme = Build.Add<Theme>(go);
			theme.CardPrefabs = new Object[52];
			for (int i = 0; i < 52; i++)
			{
				theme.CardPrefabs[i] = CardSide("Face");
			}
			theme.CardBack = CardSide("Back");
			theme.Pegs = new Sprite[] { Named("PegA"), Named("PegB") };
			theme.Board = Board();
			theme.Environment = Build.Obj("Table", null);
			return go;
		}

		// A card side: every child has a sprite renderer, which dimming tints.
		static GameObject CardSide(string name)
		{
			GameObject go = Build.Obj(name, null);
			Build.Sprite("Art", go.transform, "Cards");
			return go;
		}

		public static Sprite Named(string name)
		{
			Sprite sprite = Build.Blank();
			sprite.name = name;
			return sprite;
		}

		static GameObject Board()
		{
			GameObject go = Build.Obj("Board", null);
			BoardView board = Build.Add<BoardView>(go);
			board.PegPrefabA = Peg("PegA");
			board.PegPrefabB = Peg("PegB");
			board.SmallParticlesPrefab = Build.Obj("SmallParticles", null);
			board.MediumParticlesPrefab = Build.Obj("MediumParticles", null);
			board.LargeParticlesPrefab = Build.Obj("LargeParticles", null);
			// Two tracks of 120 holes, a start pair before each and the game hole at the end.
			board.PegLocationsA = Holes(-1f);
			board.PegLocationsB = Holes(1f);
			board.PegRotationsA = Rotations(120);
			board.PegRotationsB = Rotations(120);
			board.PegLocationsStartA = new List<Vector3> { new Vector3(-1f, -2f, 0f), new Vector3(-1f, -1f, 0f) };
			board.PegLocationsStartB = new List<Vector3> { new Vector3(1f, -2f, 0f), new Vector3(1f, -1f, 0f) };
			board.PegRotationsStartA = Rotations(2);
			board.PegRotationsStartB = Rotations(2);
			board.PegLocationEndA = new Vector3(-0.5f, 121f * 0.1f, 0f);
			board.PegLocationEndB = new Vector3(0.5f, 121f * 0.1f, 0f);
			board.PegRotationEndA = Quaternion.identity;
			board.PegRotationEndB = Quaternion.identity;
			return go;
		}

		static GameObject Peg(string name)
		{
			GameObject go = Build.Obj(name, null);
			Build.Sprite("Art", go.transform, "Default");
			return go;
		}

		static List<Vector3> Holes(float x)
		{
			List<Vector3> holes = new List<Vector3>();
			for (int i = 1; i <= 120; i++)
			{
				holes.Add(new Vector3(x, i * 0.1f, 0f));
			}
			return holes;
		}

		static List<Quaternion> Rotations(int count)
		{
			List<Quaternion> list = new List<Quaternion>();
			for (int i = 0; i < count; i++)
			{
				list.Add(Quaternion.identity);
			}
			return list;
		}
	}
}
