/*
 * Builds an engine effect work for one of the fighter's evoked skills, stores it on the player and
 * runs the EachSelectTargetAction branch once for each of its select-target actions. The skill is
 * picked by the index held in the evoked-skill variable, counting into
 * player.fighter.evokedSkills. Launch and CastDeclare both build a skill work into player.work.
 * CastCost builds a Cast-type cost work for the skill's card into player.cost. A non-NOP cancel
 * fires CanNotSelect instead of the loop; otherwise Completed follows the loop unless isFinish
 * stops it early.
 */
using System;
using BF;
using UnityEngine;
using UnityEngine.Serialization;

[FlowNode.NodeType("FightAI/ForEach/SelectTargetActionForEvokedSkill", 0xFFA0A0)]
[FlowNode.Pin(1, "Launch", FlowNode.PinTypes.Input, 1)]
[FlowNode.Pin(6, "CastCost", FlowNode.PinTypes.Input, 6)]
[FlowNode.Pin(7, "CastDeclare", FlowNode.PinTypes.Input, 7)]
[FlowNode.Pin(100, "EachSelectTargetAction", FlowNode.PinTypes.Output, 100)]
[FlowNode.Pin(200, "Completed", FlowNode.PinTypes.Output, 200)]
[FlowNode.Pin(999, "CanNotSelect", FlowNode.PinTypes.Output, 999)]
public class FlowNode_ForEachSelectTargetActionForEvokedSkill : FlowNode
{
	public override string[] GetInfoLines()
	{
		return new string[]
		{
			"EvokedSkill:@" + this.evokedSkillVariableName,
			"LoopSelectTargetAction:@" + this.selectTargetActionVariableName,
			"LoopSelectTargetActionSelectNum:@" + this.selectTargetActionSelectNumVariableName
		};
	}

	protected override void Awake()
	{
		base.Awake();
		if (string.IsNullOrEmpty(this.evokedSkillVariableName))
		{
			Dbg.Error("FlowNode_ForEachSelectTargetActionForEvokedSkill no evokedSkill:" + base.gameObject.name);
		}
		if (string.IsNullOrEmpty(this.selectTargetActionVariableName))
		{
			Dbg.Error("FlowNode_ForEachSelectTargetActionForEvokedSkill no action:" + base.gameObject.name);
		}
		if (string.IsNullOrEmpty(this.selectTargetActionSelectNumVariableName))
		{
			Dbg.Error("FlowNode_ForEachSelectTargetActionForEvokedSkill no selectNum:" + base.gameObject.name);
		}
	}

	/// <summary>
	/// For each action this writes the action's index and its num into the player variables, then
	/// fires pin 100. A null work or a null action list goes straight to Completed.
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
				// A branch that finishes the player ends the loop here and skips Completed.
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
		BF.Engine.CancelType cancelType = BF.Engine.CancelType.NOP;
		if (pinID == 1)
		{
			int index = player.Get(this.evokedSkillVariableName).intValue;
			// The variable holds a list index, not a unique ID, and the resolved skill is cached
			// in the field and overwritten on every activation.
			this.evokedSkill = player.fighter.evokedSkills[index];
			player.work = player.engine.CreateSkillWork(player.fighter, this.evokedSkill, out cancelType);
			FlowNodePlayer.Log("CreateEvokedSkillWork:" + (player.work != null) + " cancel:" + cancelType);
			if (cancelType != BF.Engine.CancelType.NOP)
			{
				base.ActivateOutputLinks(999);
				return;
			}
			this.CallEach(player, player.work);
			return;
		}
		else if (pinID == 6)
		{
			int index = player.Get(this.evokedSkillVariableName).intValue;
			this.evokedSkill = player.fighter.evokedSkills[index];
			// The cost is taken from the card behind the evoked skill, using the Cast cost type.
			player.cost = player.engine.CreatePayCostWork(player.fighter, this.evokedSkill.card, BF.Data.Card.Cost.Type.Cast, out cancelType);
			FlowNodePlayer.Log("CreateCastCostWork:" + (player.cost != null) + " cancel:" + cancelType);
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
			// Pins other than 1, 6 and 7 are ignored without firing any output.
			if (pinID != 7)
			{
				return;
			}
			int index = player.Get(this.evokedSkillVariableName).intValue;
			this.evokedSkill = player.fighter.evokedSkills[index];
			player.work = player.engine.CreateSkillWork(player.fighter, this.evokedSkill, out cancelType);
			FlowNodePlayer.Log("CreateCastDeclareWork:" + (player.work != null) + " cancel:" + cancelType);
			if (cancelType != BF.Engine.CancelType.NOP)
			{
				base.ActivateOutputLinks(999);
				return;
			}
			this.CallEach(player, player.work);
			return;
		}
	}

	public string evokedSkillVariableName;

	/// <summary>
	/// Holds the skill most recently resolved by OnActivate; it is written and read within the same
	/// call.
	/// </summary>
	private BF.Fighter.EvokedSkill evokedSkill;

	public string selectTargetActionVariableName;

	public string selectTargetActionSelectNumVariableName;
}
