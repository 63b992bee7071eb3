using System;
using System.IO;
using Renratix.Util.DesignConsole;
using UnityEngine;
using Xunit;

namespace Cribbage.Tests
{
	// The design console, the GUI dialogs and the cheat prompt, driven as the start does: the GUI stand-in
	// presses labels and types text, and the frame loop draws the console.
	[Collection("Engine")]
	public class ConsoleTests
	{
		static string NewData()
		{
			string data = Path.Combine(Path.GetTempPath(), "console-tests-" + Guid.NewGuid().ToString("N"));
			Host.Reset(data);
			return data;
		}

		static void Frame()
		{
			Host.Step(1f / 30f);
		}

		static void Press(string label)
		{
			Host.PressGuiButton(label);
			Frame();
		}

		// Opens the console on a root screen of the given type, as CribbageInit and TapEnable do.
		static void Open<T>() where T : DesignConsoleScreen, new()
		{
			DesignConsoleToggler.Initialize();
			DesignConsoleDisplayer.SetMainScreenType<T>();
			DesignConsoleToggler.DesignConsoleEnabled = true;
			Frame();
		}

		public class EnumGridScreen : DesignConsoleScreen
		{
			public static BlendWeights Chosen;

			public EnumGridScreen() : base("Blend")
			{
				AddEnumSelectionGrid<BlendWeights>("Blend Weights", BlendWeights.TwoBones, delegate(BlendWeights value) { Chosen = value; });
			}
		}

		[Theory]
		[InlineData("FourBones", BlendWeights.FourBones)]
		[InlineData("OneBone", BlendWeights.OneBone)]
		public void EnumGridWritesTheValueOfThePressedName(string name, BlendWeights expected)
		{
			NewData();
			Open<EnumGridScreen>();
			Press(name);
			Assert.Equal(expected, EnumGridScreen.Chosen);
		}
	}
}
