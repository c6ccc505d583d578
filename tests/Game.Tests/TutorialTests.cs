using System;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The tutorial's hooks, set by its graph's nodes.</summary>
	public class TutorialTests : GameTest
	{
		static T Node<T>(GameObject graph, Action<T> set = null) where T : FlowNode
		{
			var node = graph.AddComponent<T>();
			set?.Invoke(node);
			return node;
		}

		static void Link(FlowNode from, int outPin, FlowNode to, int inPin = 1)
		{
			from.links.Add(new FlowNode.Link { outPin = outPin, target = to, inPin = inPin });
		}

		[Fact]
		public void UnderTheButtonLimitAClickNoHookTakesIsRefused()
		{
			StartGame();
			Tutorial.Open();
			var graph = new GameObject("Graph");
			graph.SetActive(false);
			var player = graph.AddComponent<FlowNodePlayer>();
			var limit = Node<FlowNode_TutorialDisableButton>(graph, n => n.limitType = Tutorial.ButtonLimitType.All);
			var hook = Node<FlowNode_TutorialOnButtonClick>(graph, n => { n.buttonType = Tutorial.Button.Type.SelectHand; n.cardID = 5; });
			var refused = Node<FlowNode_SetVariable>(graph, n => { n.variableNameB = "refused"; n.valueA = 1; });
			var clicked = Node<FlowNode_SetVariable>(graph, n => { n.variableNameB = "clicked"; n.valueA = 1; });
			Link(limit, 11, refused);
			Link(hook, 11, clicked);
			graph.SetActive(true);
			limit.OnActivate(1);
			hook.OnActivate(1);

			Assert.False(Tutorial.Instance.NoticeButtonClick(new Tutorial.Button { type = Tutorial.Button.Type.SelectHand, cardID = 7 }));
			Assert.Equal(1, player.Get("refused").intValue);
			Assert.True(Tutorial.Instance.NoticeButtonClick(new Tutorial.Button { type = Tutorial.Button.Type.SelectHand, cardID = 5 }));
			Assert.Equal(1, player.Get("clicked").intValue);
			// The hook is used up by its click: the next one is limited again.
			Assert.False(Tutorial.Instance.NoticeButtonClick(new Tutorial.Button { type = Tutorial.Button.Type.SelectHand, cardID = 5 }));
		}
	}
}
