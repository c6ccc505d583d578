/*
 * Routes by why the AI player is dropping a card: an enemy effect goes to 1, being attacked to 2,
 * and any other reason to output 99.
 */
using UnityEngine;
using BF;

[FlowNode.Pin(100, "Check", FlowNode.PinTypes.Input, 100)]
[FlowNode.Pin(1, "EnemyEffect", FlowNode.PinTypes.Output, 1)]
[FlowNode.Pin(2, "Attacked", FlowNode.PinTypes.Output, 2)]
[FlowNode.Pin(99, "Others", FlowNode.PinTypes.Output, 99)]
[FlowNode.NodeType("FightAI/Check/DropReason", 0x7FE5)]
public class FlowNode_CheckDropReason : FlowNode
{
	#region MonoBehaviour

	public override void OnActivate(int pinID)
	{
		FlowNodePlayer player = GetPlayer();

		switch(pinID){
		case 100:
			switch(player.dropReason){
			case BF.DropReason.EnemyEffect:
				ActivateOutputLinks(1);
				break;
			case BF.DropReason.Attacked:
				ActivateOutputLinks(2);
				break;
			// Output 99 catches every DropReason beyond the two named ones.
			default:
				ActivateOutputLinks(99);
				break;
			}
			break;
		}
	}

	#endregion
}
