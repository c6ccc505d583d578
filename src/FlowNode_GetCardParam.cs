/*
 * Writes one value of the card named by the unique ID in the card variable into the dest variable,
 * with the value chosen by the pin. Pins 20 to 27 read values stored on the card or its stage
 * entry. Pins 100 to 102 have the engine compute offense, defense or strike, as the battle-param
 * node does for a real attack. Output fires after every activation.
 */
using System.Collections.Generic;
using BF;
using UnityEngine;
using UnityEngine.Serialization;

[FlowNode.NodeType("FightAI/Get/Card/Param", 0x007FE5)]
[FlowNode.Pin(1, "Output", FlowNode.PinTypes.Output, 1)]
[FlowNode.Pin(20, "GetPoint", FlowNode.PinTypes.Input, 20)]
[FlowNode.Pin(21, "GetCardDataID", FlowNode.PinTypes.Input, 21)]
[FlowNode.Pin(22, "GetOffense", FlowNode.PinTypes.Input, 22)]
[FlowNode.Pin(23, "GetDefense", FlowNode.PinTypes.Input, 23)]
[FlowNode.Pin(24, "GetStrike", FlowNode.PinTypes.Input, 24)]
[FlowNode.Pin(25, "GetSize", FlowNode.PinTypes.Input, 25)]
[FlowNode.Pin(26, "GetPosition", FlowNode.PinTypes.Input, 26)]
[FlowNode.Pin(27, "GetOwner", FlowNode.PinTypes.Input, 27)]
[FlowNode.Pin(100, "CalcOffense", FlowNode.PinTypes.Input, 100)]
[FlowNode.Pin(101, "CalcDefense", FlowNode.PinTypes.Input, 101)]
[FlowNode.Pin(102, "CalcStrike", FlowNode.PinTypes.Input, 102)]
public class FlowNode_GetCardParam : FlowNode
{
	public override string[] GetInfoLines()
	{
		return new string[]
		{
			"Card:@" + this.cardVariableName,
			"Dest:@" + this.getVariableName
		};
	}

	protected override void Awake()
	{
		base.Awake();
		if (string.IsNullOrEmpty(this.cardVariableName))
		{
			Dbg.Error("FlowNode_GetCardParam no card:" + base.gameObject.name);
		}
		if (string.IsNullOrEmpty(this.getVariableName))
		{
			Dbg.Error("FlowNode_GetCardParam no dest:" + base.gameObject.name);
		}
	}

	public override void OnActivate(int pinID)
	{
		FlowNodePlayer player = base.GetPlayer();
		// The card is resolved before the switch for every pin, so the card variable must hold a
		// valid ID whichever pin is used.
		int uniqueID = player.Get(this.cardVariableName).intValue;
		BF.Card card = player.engine.GetCard(uniqueID);
		switch (pinID)
		{
		case 20:
			// The point comes from the stage card's work and not from the BF.Card.
			player.Set(this.getVariableName, player.stage.cards[uniqueID].work.point);
			break;
		case 21:
			player.Set(this.getVariableName, card.GetData().id);
			break;
		case 22:
			player.Set(this.getVariableName, card.param.offense);
			break;
		case 23:
			player.Set(this.getVariableName, card.param.defense);
			break;
		case 24:
			player.Set(this.getVariableName, card.param.strike);
			break;
		case 25:
			player.Set(this.getVariableName, card.param.size);
			break;
		case 26:
			// Position and fighter ID are written as ints, so they can be compared with values
			// from the constant-value node.
			player.Set(this.getVariableName, (int)card.state.position);
			break;
		case 27:
			player.Set(this.getVariableName, (int)card.fighter.fighterID);
			break;
		case 100:
			// Wrapping the card in a one-element list computes offense as if that card attacked
			// alone.
			player.Set(this.getVariableName, player.engine.CalcOffense(new List<BF.Card>
			{
				card
			}));
			break;
		case 101:
			player.Set(this.getVariableName, player.engine.CalcDefense(card));
			break;
		case 102:
			player.Set(this.getVariableName, player.engine.CalcStrike(new List<BF.Card>
			{
				card
			}));
			break;
		}
		// Unknown pins still fire Output without writing anything.
		base.ActivateOutputLinks(1);
	}

	public string cardVariableName;

	public string getVariableName;
}
