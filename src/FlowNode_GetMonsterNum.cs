/*
 * Counts the fighter's field cards that stand in a monster position and have size 1 or less,
 * writes the count and fires Output.
 */
using System;
using BF;
using UnityEngine;
using UnityEngine.Serialization;

[FlowNode.NodeType("FightAI/Get/MonsterNum", 0x007FE5)]
[FlowNode.Pin(1, "Output", FlowNode.PinTypes.Output, 1)]
[FlowNode.Pin(10, "mySizeUnder1", FlowNode.PinTypes.Input, 10)]
public class FlowNode_GetMonsterNum : FlowNode
{
	public override string[] GetInfoLines()
	{
		return new string[]
		{
			"Dest:@" + this.getVariableName
		};
	}

	protected override void Awake()
	{
		base.Awake();
		if (string.IsNullOrEmpty(this.getVariableName))
		{
			Dbg.Error("FlowNode_GetMonsterNum no dest:" + base.gameObject.name);
		}
	}

	public override void OnActivate(int pinID)
	{
		FlowNodePlayer player = base.GetPlayer();
		if (pinID == 10)
		{
			BF.Fighter fighter = player.fighter;
			int count = 0;
			foreach (BF.Card card in fighter.GetFieldCards())
			{
				// Both conditions must hold, and size 0 also passes. For example, monsters of
				// sizes 1, 2 and 0 give a count of 2.
				if (BF.Stage.monsterPositions.Contains(card.state.position) && card.param.size <= 1)
				{
					count++;
				}
			}
			player.Set(this.getVariableName, count);
		}
		// Output fires for any pin; only pin 10 writes a value.
		base.ActivateOutputLinks(1);
	}

	public string getVariableName;
}
