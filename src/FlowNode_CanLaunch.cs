/*
 * Checks whether an evoked skill can be launched and routes to OK (100) or NG (101).
 */
using UnityEngine;
using BF;

/// <summary>
/// 発動可能かどうかチェック
/// </summary>
[FlowNode.NodeType("FightAI/CheckAction/CanLaunch", 0x7fe5)]
[FlowNode.Pin(1, "Launch", FlowNode.PinTypes.Input, 1)]
[FlowNode.Pin(100, "OK", FlowNode.PinTypes.Output, 100)]
[FlowNode.Pin(101, "NG", FlowNode.PinTypes.Output, 101)]
public class FlowNode_CanLaunch : FlowNode {
	public string evokedSkillVariableName;

	public override string[] GetInfoLines() {
		var ret = new string[1];
		ret[0] = "EvokedSkill:@" + evokedSkillVariableName;
		return ret;
	}

	protected override void Awake()
	{
		base.Awake();
		if (string.IsNullOrEmpty(evokedSkillVariableName)) {
			Dbg.Error("FlowNode_CanLaunch no evekedSkill:" + gameObject.name);
		}
	}

	public override void OnActivate(int pinID)
	{
		switch (pinID) {
			case 1: {
				var player = GetPlayer();
				var id = player.Get(evokedSkillVariableName).intValue;
				// The variable is an index into player.evokedSkills, so that list must be filled
				// before this node runs; ResetVariables sets it to null.
				var evokedSkill = player.evokedSkills[id];
				var ng = player.engine.CanLaunch(player.fighter, evokedSkill);
				// A null or non-fatal reason counts as launchable; only a fatal one goes to NG.
				ActivateOutputLinks(ng != null && ng.IsFatal() ? 101 : 100);
				break;
			}
		}
	}
}
