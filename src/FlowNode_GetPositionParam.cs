/*
 * Answers position queries for the player's own fighter or for the other fighter. Pins 10 and 110
 * write how many cards are at a position. Pins 20 and 120 write the unique ID of the card at an
 * index there. Position and index come from player variables when their names are set and from the
 * inspector values otherwise. Pins 10 and 20 use the own fighter, while 110 and 120 use
 * GetAnotherFighter. Output fires on every activation.
 */
using System;
using System.Collections.Generic;
using BF;
using UnityEngine;
using UnityEngine.Serialization;

[FlowNode.NodeType("FightAI/Get/Position/Param", 0x007FE5)]
[FlowNode.Pin(1, "Output", FlowNode.PinTypes.Output, 1)]
[FlowNode.Pin(10, "myCardNum", FlowNode.PinTypes.Input, 10)]
[FlowNode.Pin(20, "myCard", FlowNode.PinTypes.Input, 20)]
[FlowNode.Pin(110, "enemyCardNum", FlowNode.PinTypes.Input, 110)]
[FlowNode.Pin(120, "enemyCard", FlowNode.PinTypes.Input, 120)]
public class FlowNode_GetPositionParam : FlowNode
{
	public override string[] GetInfoLines()
	{
		// A set variable name is shown with @; otherwise the constant value is shown.
		return new string[]
		{
			"Pos:" + ((!string.IsNullOrEmpty(this.positionVariableName)) ? ("@" + this.positionVariableName) : this.position.ToString()),
			"Index:" + ((!string.IsNullOrEmpty(this.indexVariableName)) ? ("@" + this.indexVariableName) : this.index.ToString()),
			"Dest:@" + this.getVariableName
		};
	}

	protected override void Awake()
	{
		base.Awake();
		if (string.IsNullOrEmpty(this.getVariableName))
		{
			Dbg.Error("FlowNode_GetCardParam no dest:" + base.gameObject.name);
		}
	}

	public override void OnActivate(int pinID)
	{
		FlowNodePlayer player = base.GetPlayer();
		// Card-lookup pins go down this branch, count pins go to the else branch, and any other
		// pin just fires Output.
		if (pinID != 10 && pinID != 110)
		{
			if (pinID != 20 && pinID != 120)
			{
				base.ActivateOutputLinks(1);
				return;
			}
			BF.Stage.Position position = this.position;
			int index = this.index;
			// A set variable overrides the constant, and its int value is cast to the Position
			// enum.
			if (!string.IsNullOrEmpty(this.positionVariableName))
			{
				position = (BF.Stage.Position)player.Get(this.positionVariableName).intValue;
			}
			if (!string.IsNullOrEmpty(this.indexVariableName))
			{
				index = player.Get(this.indexVariableName).intValue;
			}
			BF.Fighter fighter = (pinID == 20) ? player.fighter : player.fighter.GetAnotherFighter();
			List<BF.Card> cards = fighter.GetCardList(position).cards;
			// An out-of-range index is logged and writes nothing, but still fires Output.
			if (cards == null || cards.Count <= index)
			{
				// The log carries both the inspector values and the resolved ones, with -1 as the
				// count when the list is null.
				Dbg.Error(string.Concat(new object[]
				{
					"FlowNode_GetPositionParams index error Count:",
					(cards == null) ? -1 : cards.Count,
					" pinID:",
					pinID,
					" position:",
					this.position,
					" positionVariableName:",
					this.positionVariableName,
					" pos:",
					position,
					" index:",
					this.index,
					" indexVariableName:",
					this.indexVariableName,
					" id:",
					index,
					" dest:",
					this.getVariableName
				}));
			}
			else
			{
				BF.Card card = cards[index];
				// The unique ID written here is the form that card-reading nodes such as
				// GetCardParam take in their card variable.
				player.Set(this.getVariableName, card.uniqueID);
			}
		}
		else
		{
			BF.Stage.Position position = this.position;
			if (!string.IsNullOrEmpty(this.positionVariableName))
			{
				position = (BF.Stage.Position)player.Get(this.positionVariableName).intValue;
			}
			// Pin 10 counts the own fighter's cards and pin 110 the other fighter's.
			BF.Fighter fighter = (pinID == 10) ? player.fighter : player.fighter.GetAnotherFighter();
			int count = fighter.GetCardList(position).Count;
			player.Set(this.getVariableName, count);
		}
		base.ActivateOutputLinks(1);
	}

	public BF.Stage.Position position;

	public string positionVariableName;

	/// <summary>
	/// This is a zero-based position in the card list, used when indexVariableName is empty.
	/// </summary>
	public int index;

	public string indexVariableName;

	public string getVariableName;
}
