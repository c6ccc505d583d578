/*
 * Builds an engine effect work for a card, either the cost payment or the declaration for a call
 * or an equip, and stores it on the player. It then runs the EachSelectTargetAction branch once
 * for each select-target action in that work. The card is found by the unique ID held in the card
 * variable. The two cost pins store their work in player.cost and the two declare pins store
 * theirs in player.work, so later nodes must read from the one the chosen pin filled. A cancel
 * result other than NOP fires CanNotSelect instead of the loop. After the loop, Completed fires
 * unless a branch has set isFinish.
 */
using System;
using BF;
using UnityEngine;
using UnityEngine.Serialization;

[FlowNode.NodeType("FightAI/ForEach/SelectTargetActionForCard", 0xFFA0A0)]
[FlowNode.Pin(2, "CallCost", FlowNode.PinTypes.Input, 2)]
[FlowNode.Pin(3, "CallDeclare", FlowNode.PinTypes.Input, 3)]
[FlowNode.Pin(4, "EquipCost", FlowNode.PinTypes.Input, 4)]
[FlowNode.Pin(5, "EquipDeclare", FlowNode.PinTypes.Input, 5)]
[FlowNode.Pin(100, "EachSelectTargetAction", FlowNode.PinTypes.Output, 100)]
[FlowNode.Pin(200, "Completed", FlowNode.PinTypes.Output, 200)]
[FlowNode.Pin(999, "CanNotSelect", FlowNode.PinTypes.Output, 999)]
public class FlowNode_ForEachSelectTargetActionForCard : FlowNode
{
	/// <summary>
	/// Each entry names a player variable, and the @ prefix marks it as a variable name rather than
	/// a literal value.
	/// </summary>
	public override string[] GetInfoLines()
	{
		return new string[]
		{
			"Card:@" + this.cardVariableName,
			"LoopSelectTargetAction:@" + this.selectTargetActionVariableName,
			"LoopSelectTargetActionSelectNum:@" + this.selectTargetActionSelectNumVariableName
		};
	}

	/// <summary>
	/// Awake only logs each unset variable name and does not throw, so a misconfigured node still
	/// loads and fails only when it is activated.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		if (string.IsNullOrEmpty(this.cardVariableName))
		{
			Dbg.Error("FlowNode_ForEachSelectTargetActionForCard no evokedSkill:" + base.gameObject.name);
		}
		if (string.IsNullOrEmpty(this.selectTargetActionVariableName))
		{
			Dbg.Error("FlowNode_ForEachSelectTargetActionForCard no action:" + base.gameObject.name);
		}
		if (string.IsNullOrEmpty(this.selectTargetActionSelectNumVariableName))
		{
			Dbg.Error("FlowNode_ForEachSelectTargetActionForCard no selectNum:" + base.gameObject.name);
		}
	}

	/// <summary>
	/// For each action this writes the action's index (not the action itself) and its num into the
	/// two player variables, then fires pin 100 synchronously. For example, a work with 3 actions
	/// runs the branch with indices 0, 1 and 2, then fires pin 200. A null work or a null action
	/// list fires Completed straight away.
	/// </summary>
	private void CallEach(FlowNodePlayer player, BF.Engine.EffectWork work)
	{
		if (work != null && work.selectTargetActions != null)
		{
			for (int i = 0; i < work.selectTargetActions.Count; i++)
			{
				BF.Engine.SelectTargetAction selectTargetAction = work.selectTargetActions[i];
				player.Set(this.selectTargetActionVariableName, i);
				player.Set(this.selectTargetActionSelectNumVariableName, selectTargetAction.num);
				base.ActivateOutputLinks(100);
				// The check runs after every branch, so a branch that finishes the player stops
				// the loop and also suppresses Completed.
				if (player.isFinish)
				{
					return;
				}
			}
		}
		base.ActivateOutputLinks(200);
	}

	public override void OnActivate(int pinID)
	{
		FlowNodePlayer player = base.GetPlayer();
		// The engine call sets cancelType through its out parameter, and NOP is the only value
		// that lets the loop run.
		BF.Engine.CancelType cancelType = BF.Engine.CancelType.NOP;
		if (pinID == 2)
		{
			// The variable holds a unique ID that is used as the key into stage.cards.
			int uniqueID = player.Get(this.cardVariableName).intValue;
			Stage.Card stageCard = player.stage.cards[uniqueID];
			// The call-cost work goes into player.cost and leaves player.work as it was.
			player.cost = player.engine.CreatePayCostWork(player.fighter, stageCard.card, BF.Data.Card.Cost.Type.Call, out cancelType);
			FlowNodePlayer.Log("CreateCallCostWork:" + (player.cost != null) + " cancel:" + cancelType);
			// On cancel only pin 999 fires, with neither the loop nor Completed.
			if (cancelType != BF.Engine.CancelType.NOP)
			{
				base.ActivateOutputLinks(999);
				return;
			}
			this.CallEach(player, player.cost);
			return;
		}
		else if (pinID == 3)
		{
			int uniqueID = player.Get(this.cardVariableName).intValue;
			Stage.Card stageCard = player.stage.cards[uniqueID];
			// The declaration work replaces player.work, which is where GetSelectTargetActionParam
			// reads its actions from.
			player.work = player.engine.CreateCallWork(player.fighter, stageCard.card, out cancelType);
			FlowNodePlayer.Log("CreateCallDeclareWork:" + (player.work != null) + " cancel:" + cancelType);
			if (cancelType != BF.Engine.CancelType.NOP)
			{
				base.ActivateOutputLinks(999);
				return;
			}
			this.CallEach(player, player.work);
			return;
		}
		else if (pinID == 4)
		{
			int uniqueID = player.Get(this.cardVariableName).intValue;
			Stage.Card stageCard = player.stage.cards[uniqueID];
			player.cost = player.engine.CreatePayCostWork(player.fighter, stageCard.card, BF.Data.Card.Cost.Type.Equip, out cancelType);
			FlowNodePlayer.Log("CreateEquipCostWork:" + (player.cost != null) + " cancel:" + cancelType);
			if (cancelType != BF.Engine.CancelType.NOP)
			{
				base.ActivateOutputLinks(999);
				return;
			}
			this.CallEach(player, player.cost);
			return;
		}
		else
		{
			// Pins other than 2 to 5 do nothing and fire no output.
			if (pinID != 5)
			{
				return;
			}
			int uniqueID = player.Get(this.cardVariableName).intValue;
			Stage.Card stageCard = player.stage.cards[uniqueID];
			player.work = player.engine.CreateEquipWork(player.fighter, stageCard.card, out cancelType);
			FlowNodePlayer.Log("CreateEquipDeclareWork:" + (player.work != null) + " cancel:" + cancelType);
			if (cancelType != BF.Engine.CancelType.NOP)
			{
				base.ActivateOutputLinks(999);
				return;
			}
			this.CallEach(player, player.work);
			return;
		}
	}

	public string cardVariableName;

	public string selectTargetActionVariableName;

	public string selectTargetActionSelectNumVariableName;
}
