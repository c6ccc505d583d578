/*
 * Compares the number of cards at a configured position with A. Pins 100 and 101 count the AI
 * fighter's own cards, pins 200 and 201 the opponent's; pins 100 and 200 test for at least A, the
 * others for more than A.
 */
using UnityEngine;
using BF;

[FlowNode.Pin(100, "myCardNum >= A", FlowNode.PinTypes.Input, 100)]
[FlowNode.Pin(101, "myCardNum > A", FlowNode.PinTypes.Input, 101)]
[FlowNode.Pin(200, "enemyCardNum >= A", FlowNode.PinTypes.Input, 200)]
[FlowNode.Pin(201, "enemyCardNum > A", FlowNode.PinTypes.Input, 201)]
[FlowNode.Pin(1, "Yes", FlowNode.PinTypes.Output, 1)]
[FlowNode.Pin(2, "No", FlowNode.PinTypes.Output, 2)]
[FlowNode.NodeType("FightAI/Check/PositionCard/Num", 0x7FE5)]
public class FlowNode_CheckPositionCardNum : FlowNode
{
	public Stage.Position position = Stage.Position.Center;
	public int A = 0;

	#region Editor

	public override string[] GetInfoLines()
	{
		return new string[2] {
			"Position:" + position,
			"A:" + A,
		};
	}

	#endregion

	#region MonoBehaviour

	protected override void Awake()
	{
		base.Awake();
	}

	public override void OnActivate(int pinID)
	{
		FlowNodePlayer player = GetPlayer();
		Fighter f = player.fighter;
		switch(pinID){
		case 100:
		case 101:
			break;
		// Every pin other than 100 and 101 switches to the opposing fighter.
		default:
			f = f.GetAnotherFighter();
			break;
		}

		int cardNum = f.GetCardList(position).Count;

		switch(pinID){
		case 100:
		case 200:
			ActivateOutputLinks(cardNum >= A ? 1 : 2);
			break;
		default:
			// Example: A = 2 with two cards gives Yes on 100 or 200 but No on 101 or 201.
			ActivateOutputLinks(cardNum > A ? 1 : 2);
			break;
		}
	}

	#endregion
}
