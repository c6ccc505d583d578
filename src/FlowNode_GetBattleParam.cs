/*
 * Writes one figure of the current attack, read from engine.attackState, into the target variable
 * and then fires Output. Offense and strike are computed over the whole attacker list, defense
 * over the first defender only, and attacker count is the list size. Outside an attack the missing
 * state makes every figure 0.
 */
using BF;
using UnityEngine;
using UnityEngine.Serialization;

[FlowNode.NodeType("FightAI/Get/Battle/Param", 0x007FE5)]
[FlowNode.Pin(1, "Output", FlowNode.PinTypes.Output, 1)]
[FlowNode.Pin(10, "GetOffense", FlowNode.PinTypes.Input, 10)]
[FlowNode.Pin(11, "GetDefense", FlowNode.PinTypes.Input, 11)]
[FlowNode.Pin(12, "GetStrike", FlowNode.PinTypes.Input, 12)]
[FlowNode.Pin(13, "GetAttackerNum", FlowNode.PinTypes.Input, 13)]
public class FlowNode_GetBattleParam : FlowNode
{
	public override string[] GetInfoLines()
	{
		return new string[]
		{
			"Dest:" + this.targetVariableName
		};
	}

	protected override void Awake()
	{
		base.Awake();
		if (string.IsNullOrEmpty(this.targetVariableName))
		{
			Dbg.Error("FlowNode_GetBattleParam no dest:" + base.gameObject.name);
		}
	}

	public override void OnActivate(int pinID)
	{
		FlowNodePlayer player = base.GetPlayer();
		if (pinID == 10)
		{
			int offense = 0;
			// With no attack state or no attackers the value stays 0 instead of calling the
			// engine.
			if (player.engine.attackState != null && player.engine.attackState.attackers != null)
			{
				offense = player.engine.CalcOffense(player.engine.attackState.attackers);
			}
			player.Set(this.targetVariableName, offense);
			base.ActivateOutputLinks(1);
			return;
		}
		if (pinID == 11)
		{
			int defense = 0;
			// Only defenders[0] is used, and an empty defender list gives 0.
			if (player.engine.attackState != null && player.engine.attackState.defenders != null && player.engine.attackState.defenders.Count > 0)
			{
				defense = player.engine.CalcDefense(player.engine.attackState.defenders[0]);
			}
			player.Set(this.targetVariableName, defense);
			base.ActivateOutputLinks(1);
			return;
		}
		if (pinID == 12)
		{
			int strike = 0;
			if (player.engine.attackState != null && player.engine.attackState.attackers != null)
			{
				strike = player.engine.CalcStrike(player.engine.attackState.attackers);
			}
			player.Set(this.targetVariableName, strike);
			base.ActivateOutputLinks(1);
			return;
		}
		// Pins other than 10 to 13 fall through without writing anything or firing Output.
		if (pinID == 13)
		{
			int attackerNum = 0;
			if (player.engine.attackState != null && player.engine.attackState.attackers != null)
			{
				attackerNum = player.engine.attackState.attackers.Count;
			}
			player.Set(this.targetVariableName, attackerNum);
			base.ActivateOutputLinks(1);
			return;
		}
	}

	public string targetVariableName;
}
