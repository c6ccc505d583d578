/*
 * Answers two questions about the fight state. Pin 1 asks whether the engine reports no
 * attack-failure reason. Pin 2 asks whether the current attackers' offense reaches the first
 * defender's defense.
 */
using UnityEngine;

/// <summary>
/// チャージ可能時の戦況チェック
/// </summary>
[FlowNode.NodeType("FightAI/Check/BattleState", 0x7fe5)]
[FlowNode.Pin(1, "isValid", FlowNode.PinTypes.Input, 1)]
[FlowNode.Pin(2, "Offense>=Defense", FlowNode.PinTypes.Input, 2)]
[FlowNode.Pin(10, "OK", FlowNode.PinTypes.Output, 10)]
[FlowNode.Pin(11, "NG", FlowNode.PinTypes.Output, 11)]
public class FlowNode_CheckBattleState : FlowNode {
	public override void OnActivate(int pinID)
	{
		var player = GetPlayer();
		switch (pinID) {
			case 1: {
				// OK only when the engine's failure reason is exactly NOP.
				var ok = player.engine.GetAttackFailedReason() == BF.Log.AttackFailedReason.NOP;
				ActivateOutputLinks(ok ? 10 : 11);
				break;
			}
			case 2: {
				var attackState = player.engine.attackState;
				if (attackState == null || attackState.attackers == null || attackState.defenders == null ||
					attackState.attackers.Count <= 0 || attackState.defenders.Count <= 0) {
					ActivateOutputLinks(11);
				} else {
					var offense = player.engine.CalcOffense(attackState.attackers);
					// Only the first defender counts. Offense 5 against defense 5 passes, because
					// the comparison below uses >=.
					var defense = player.engine.CalcDefense(attackState.defenders[0]);
					ActivateOutputLinks(offense >= defense ? 10 : 11);
				}
				break;
			}
		}
	}
}
