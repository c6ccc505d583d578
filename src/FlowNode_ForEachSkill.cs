/*
 * Walks player.skills and, for each skill, writes the skill's index into the skill variable and
 * its owner card's unique ID into the owner variable. It then fires Each for that skill. Completed
 * fires at the end unless isFinish stops the walk early.
 */
using BF;
using UnityEngine;
using UnityEngine.Serialization;

[FlowNode.NodeType("FightAI/ForEach/Skill", 0x00FFFF)]
[FlowNode.Pin(1, "Input", FlowNode.PinTypes.Input, 1)]
[FlowNode.Pin(100, "Each", FlowNode.PinTypes.Output, 100)]
[FlowNode.Pin(101, "Completed", FlowNode.PinTypes.Output, 101)]
public class FlowNode_ForEachSkill : FlowNode
{
	public override string[] GetInfoLines()
	{
		return new string[]
		{
			"LoopSkill:@" + this.skillVariableName,
			"OwnerCard:@" + this.ownerCardVariableName
		};
	}

	protected override void Awake()
	{
		base.Awake();
		if (string.IsNullOrEmpty(this.skillVariableName))
		{
			Dbg.Error("FlowNode_ForEachSkill no skill:" + base.gameObject.name);
		}
		if (string.IsNullOrEmpty(this.ownerCardVariableName))
		{
			Dbg.Error("FlowNode_ForEachSkill no owner:" + base.gameObject.name);
		}
	}

	public override void OnActivate(int pinID)
	{
		if (pinID != 1)
		{
			return;
		}
		FlowNodePlayer player = base.GetPlayer();
		// An empty skill list fires Completed at once; the count is read again on every pass.
		for (int i = 0; i < player.skills.Count; i++)
		{
			player.Set(this.skillVariableName, i);
			player.Set(this.ownerCardVariableName, player.skills[i].owner.uniqueID);
			base.ActivateOutputLinks(100);
			// A branch that finishes the player also suppresses Completed.
			if (player.isFinish)
			{
				return;
			}
		}
		base.ActivateOutputLinks(101);
	}

	public string skillVariableName;

	public string ownerCardVariableName;
}
