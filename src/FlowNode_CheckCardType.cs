/*
 * Branches on the type of a card read from the engine by the ID in a named player variable, giving
 * each of six card types its own output from 1 to 6.
 */
using UnityEngine;
using BF;

[FlowNode.Pin(100, "Input", FlowNode.PinTypes.Input, 100)]
[FlowNode.Pin(1, "Flag", FlowNode.PinTypes.Output, 1)]
[FlowNode.Pin(2, "Monster", FlowNode.PinTypes.Output, 2)]
[FlowNode.Pin(3, "Item", FlowNode.PinTypes.Output, 3)]
[FlowNode.Pin(4, "Magic", FlowNode.PinTypes.Output, 4)]
[FlowNode.Pin(5, "Special", FlowNode.PinTypes.Output, 5)]
[FlowNode.Pin(6, "SpecialMonster", FlowNode.PinTypes.Output, 6)]
[FlowNode.NodeType("FightAI/Check/Card/Type", 0x7FE5)]
public class FlowNode_CheckCardType : FlowNode
{
	public string cardVariableName;

	#region Editor

	public override string[] GetInfoLines()
	{
		return new string[1] {
				"Card:@" + cardVariableName,
			};
	}

	#endregion

	#region MonoBehaviour

	protected override void Awake()
	{
		base.Awake();
		if(string.IsNullOrEmpty(cardVariableName)){
			Dbg.Error("FlowNode_CheckCardTypes no card:" + gameObject.name);
		}
	}

	public override void OnActivate(int pinID)
	{
		FlowNodePlayer player = GetPlayer();

		switch(pinID){
		case 100:
			{
				// The lookup happens only for input 100, so other pins touch neither the variable
				// nor the engine.
				int cardID = player.Get(cardVariableName).intValue;
				BF.Card card = player.engine.GetCard(cardID);
				// Outputs follow pin order: Flag 1, Monster 2, Item 3, Magic 4, Special 5,
				// SpecialMonster 6; a type outside these six fires no output, since there is no
				// default case.
				switch(card.type){
				case Data.Card.Type.Flag:
					ActivateOutputLinks(1);
					break;
				case Data.Card.Type.Monster:
					ActivateOutputLinks(2);
					break;
				case Data.Card.Type.Item:
					ActivateOutputLinks(3);
					break;
				case Data.Card.Type.Magic:
					ActivateOutputLinks(4);
					break;
				case Data.Card.Type.Special:
					ActivateOutputLinks(5);
					break;
				case Data.Card.Type.SpecialMonster:
					ActivateOutputLinks(6);
					break;
				}
			}
			break;
		}
	}

	#endregion
}
