using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The game keeps its managers in static singletons, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>Each test starts from an empty scene and sees a script's exception as a failure.</summary>
	public abstract class GameTest : IDisposable
	{
		/// <summary>The save's folder, new for each test.</summary>
		protected readonly string dataDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

		protected GameTest()
		{
			Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataDir);
			FrameLoop.Reset();
			FrameLoop.throwExceptions = true;
		}

		public void Dispose()
		{
			FrameLoop.throwExceptions = false;
			FrameLoop.Reset();
		}

		/// <summary>Starts the game as the host does.</summary>
		protected static MenuTop StartGame()
		{
			var top = new GameObject("MenuTop").AddComponent<MenuTop>();
			FrameLoop.RunFrames(3);
			return top;
		}

		protected static T Open<T>(UIRoot.Layer layer = UIRoot.Layer.Normal) where T : Component
		{
			return UIRoot.Instance.GetLayerRoot(layer).GetComponentInChildren<T>();
		}

		/// <summary>The open window of that type on any layer.</summary>
		protected static T Find<T>() where T : Component
		{
			return UIRoot.Instance.GetComponentInChildren<T>();
		}

		/// <summary>The name of the battle's current step.</summary>
		protected static string Step(Fight fight)
		{
			object state = typeof(Fight).GetField("currentState", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(fight);
			return state == null ? "" : state.GetType().Name;
		}

		/// <summary>A flow node on that graph object, set up by set.</summary>
		protected static T Node<T>(GameObject graph, Action<T> set = null) where T : FlowNode
		{
			var node = graph.AddComponent<T>();
			set?.Invoke(node);
			return node;
		}

		protected static void Link(FlowNode from, int outPin, FlowNode to, int inPin = 1)
		{
			from.links.Add(new FlowNode.Link { outPin = outPin, target = to, inPin = inPin });
		}

		/// <summary>The skill's resolution first picks up to one card of the hand, so it asks for a selection.</summary>
		protected static void PickAHandCardFirst(BF.Data.Skill skill)
		{
			var pick = new BF.Data.Effect { type = BF.Data.Effect.Type.SelectCardLessEqualN, targetID = 1, intParam = 1, refines = new[] { new BF.Data.CardRefineContainer { data = new BF.Data.CardRefine { position = BF.Data.CardRefine.Position.Hand } } } };
			skill.resolveEffects = skill.resolveEffects.Prepend(pick).ToArray();
		}

		/// <summary>Presses the open card window's button of that kind.</summary>
		protected static bool Press(ConfirmCardsButton.ButtonInfo.Type type)
		{
			var field = typeof(ConfirmCardsButton).GetField("info", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			var button = UIRoot.Instance.GetComponentsInChildren<ConfirmCardsButton>().FirstOrDefault(b => ((ConfirmCardsButton.ButtonInfo)field.GetValue(b)).type == type);
			button?.OnClick();
			return button != null;
		}

		/// <summary>What the game writes to the console while act runs.</summary>
		protected static string ConsoleOutput(Action act)
		{
			var log = new System.IO.StringWriter();
			var console = Console.Out;
			Console.SetOut(log);
			try { act(); } finally { Console.SetOut(console); }
			return log.ToString();
		}

		/// <summary>Runs frames until the screens settle.</summary>
		protected static void Run(int frames = 15)
		{
			FrameLoop.RunFrames(frames);
		}
	}
}
