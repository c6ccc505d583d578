/*
 * Checks whether an evoked skill can be cast and routes to OK (100) or NG (101).
 */
using UnityEngine;
using BF;

/// <summary>
/// キャスト可能かどうかチェック
/// </summary>
[FlowNode.NodeType("FightAI/CheckAction/CanCast", 0x7fe5)]
[FlowNode.Pin(1, "Cast", FlowNode.PinTypes.Input, 1)]
[FlowNode.Pin(100, "OK", FlowNode.PinTypes.Output, 100)]
[FlowNode.Pin(101, "NG", FlowNode.PinTypes.Output, 101)]
public class FlowNode_CanCast : FlowNode {
	public string evokedSkillVariableName;

	public override string[] GetInfoLines() {
		var ret = new string[1];
		ret[0] = "EvokedSkill:@" + evokedSkillVariableName; ;
		return ret;
	}

	protected override void Awake()
	{
		base.Awake();
		if (string.IsNullOrEmpty(evokedSkillVariableName)) {
			Dbg.Error("FlowNode_CanCast no evokedSkill:" + gameObject.name);
		}
	}

	public override void OnActivate(int pinID)
	{
		switch (pinID) {
			case 1: {
				var player = GetPlayer();
				var id = player.Get(evokedSkillVariableName).intValue;
				// The variable holds an index into player.evokedSkills, not a card id, so that
				// list must be filled before this node runs; ResetVariables sets it to null.
				var evokedSkill = player.evokedSkills[id];
				var ng = player.engine.CanCast(player.fighter, evokedSkill);
				// No reason, or a non-fatal one, counts as castable.
				ActivateOutputLinks(ng != null && ng.IsFatal() ? 101 : 100);
				break;
			}
		}
	}
}
