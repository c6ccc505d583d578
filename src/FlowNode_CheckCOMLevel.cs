/*
 * Routes a Check activation by the AI player's computer difficulty: easy goes to output 10, hard
 * to 12, and every other level to 11.
 */
using UnityEngine;
using BF;

[FlowNode.Pin(1, "Check", FlowNode.PinTypes.Input, 1)]
[FlowNode.Pin(10, "Easy", FlowNode.PinTypes.Output, 10)]
[FlowNode.Pin(11, "Normal", FlowNode.PinTypes.Output, 11)]
[FlowNode.Pin(12, "Hard", FlowNode.PinTypes.Output, 12)]
[FlowNode.NodeType("FightAI/Check/COMLevel", 0x7FE5)]
public class FlowNode_CheckCOMLevel : FlowNode
{
	#region MonoBehaviour

	public override void OnActivate(int pinID)
	{
		FlowNodePlayer player = GetPlayer();

		switch(pinID){
		case 1:
			switch(player.comLevel){
			case Fight.COMLevel.EASY:
				ActivateOutputLinks(10);
				break;
			case Fight.COMLevel.HARD:
				ActivateOutputLinks(12);
				break;
			// Any level other than EASY or HARD, not just a normal one, takes the Normal output.
			default:
				ActivateOutputLinks(11);
				break;
			}
			break;
		}
	}

	#endregion
}
