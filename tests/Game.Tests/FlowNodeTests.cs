/*
 * Builds a flow graph on an inactive object, links startup, set, int check and finish nodes, then
 * checks that one frame after activation the variable was set, compared and the player finished.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class FlowNodeTests : GameTest
	{
		[Fact]
		public void AGraphRunsItsLinkedNodesFromStartupAndFinishesItsPlayer()
		{
			var graph = new GameObject("Graph");
			graph.SetActive(false);
			var player = graph.AddComponent<FlowNodePlayer>();
			var startup = Node<FlowNode_Startup>(graph);
			var set = Node<FlowNode_SetVariable>(graph);
			var check = Node<FlowNode_CheckIntVariable>(graph);
			var finish = Node<FlowNode_FinishPlayer>(graph);
			set.variableNameB = check.variableNameA = "n";
			set.valueA = check.valueB = 7;
			Link(startup, 1, set, 1);
			Link(set, 10, check, 1);
			// Pin 100 on the check node is the branch the assertion message calls the Yes link.
			Link(check, 100, finish, FlowNode_FinishPlayer.PIN_INPUT);
			graph.SetActive(true);
			Assert.False(set.enabled);
			Assert.False(player.isFinish);

			FrameLoop.RunFrame();
			Assert.True(player.isFinish, "n was set to 7 before it was compared, so the Yes link finished the player");
		}
	}
}
