/*
 * Writes the data ID of a skill into the dest variable and fires Output, acting only on pin 20.
 * With no evoked-skill variable name it uses the skill of player.work. Otherwise it uses the entry
 * of player.evokedSkills at the index held in the variable. Before that lookup it logs the index,
 * the list size and each entry's display name as warnings.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

[FlowNode.NodeType("FightAI/Get/EvokedSkill/Param", 0x007FE5)]
[FlowNode.Pin(1, "Output", FlowNode.PinTypes.Output, 1)]
[FlowNode.Pin(20, "GetEvokedSkillID", FlowNode.PinTypes.Input, 20)]
public class FlowNode_GetEvokedSkillParam : FlowNode
{
	public override string[] GetInfoLines()
	{
		return new string[]
		{
			"EvokedSkill:@" + this.evokedSkillVariableName,
			"Dest:@" + this.getVariableName
		};
	}

	protected override void Awake()
	{
		base.Awake();
		if (string.IsNullOrEmpty(this.evokedSkillVariableName))
		{
			Dbg.Error("FlowNode_GetCardParam no evokedSkill:" + base.gameObject.name);
		}
		if (string.IsNullOrEmpty(this.getVariableName))
		{
			Dbg.Error("FlowNode_GetCardParam no dest:" + base.gameObject.name);
		}
	}

	public override void OnActivate(int pinID)
	{
		if (pinID != 20)
		{
			return;
		}
		FlowNodePlayer player = base.GetPlayer();
		// Awake logs an error for an empty name, yet at run time that case is handled by reading
		// the skill of player.work.
		if (string.IsNullOrEmpty(this.evokedSkillVariableName))
		{
			player.Set(this.getVariableName, player.work.skill.data.id);
		}
		else
		{
			int index = player.Get(this.evokedSkillVariableName).intValue;
			Dbg.Warning("---------------------- CheckStart ----------------------");
			Dbg.Warning(string.Format("evokedSkillVariableName : {0}", this.evokedSkillVariableName));
			Dbg.Warning(string.Format("index : {0}", index));
			Dbg.Warning(string.Format("player.evokedSkills.Count : {0}", player.evokedSkills.Count));
			int i = 0;
			// The numbers logged here are the same zero-based positions that index uses at the
			// lookup below.
			foreach (BF.Fighter.EvokedSkill evokedSkill in player.evokedSkills)
			{
				Dbg.Warning(string.Format("index : {0}, skillName : {1}", i, evokedSkill.skill.data.displayName));
				i++;
			}
			Dbg.Warning("---------------------- CheckFinish ----------------------");
			BF.Fighter.EvokedSkill evokedSkill2 = player.evokedSkills[index];
			player.Set(this.getVariableName, evokedSkill2.skill.data.id);
		}
		// Only pin 20 gets here, because every other pin returned early.
		base.ActivateOutputLinks(1);
	}

	public string evokedSkillVariableName;

	public string getVariableName;
}
