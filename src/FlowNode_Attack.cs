/*
 * Final attack action for the fight AI: depending on the configured type it either attacks the
 * card whose unique id is in the named variable, using the attackers gathered by
 * FlowNode_Attacker, or ends the attack step. In both cases it finishes the player.
 */
using UnityEngine;
using BF;

/// <summary>
/// 攻撃実行 終了or対象指定
/// </summary>
[FlowNode.NodeType("FightAI/Action/Attack", 0xff4040)]
[FlowNode.Pin(1, "Input", FlowNode.PinTypes.Input, 1)]
public class FlowNode_Attack : FlowNode {
	public enum Type {
		End,
		Attack,
	}
	public Type type;
	public string defenderCardVariableName;	//	防御カード変数

	public override string[] GetInfoLines() {
		string[] ret = null;
		switch (type) {
			case Type.End: {
				ret = new string[1];
				ret[0] = "Type:" + type.ToString();
				break;
			}
			case Type.Attack: {
				ret = new string[2];
				ret[0] = "Type:" + type.ToString();
				ret[1] = "Defender:@" + defenderCardVariableName;
				break;
			}
		}
		return ret;
	}

	protected override void Awake()
	{
		base.Awake();
		// Only the Attack type needs a defender variable; a missing name is logged but the node
		// still runs.
		if (type == Type.Attack && string.IsNullOrEmpty(defenderCardVariableName)) {
			Dbg.Error("FlowNode_Attack no defender:" + gameObject.name);
		}
	}

	public override void OnActivate(int pinID)
	{
		var player = GetPlayer();
		switch (type) {
			case Type.Attack: {
				// An unset variable reads as id 0, because Get creates empty slots.
				var id = player.Get(defenderCardVariableName).intValue;
				var card = player.engine.GetCard(id);
				// player.attackers is the list built by FlowNode_Attacker's AddCard pin.
				player.engine.Attack(player.attackers, card);
				// Finish clears the variables and sets attackers to null, so the next turn starts
				// with an empty set.
				player.Finish();
				break;
			}
			case Type.End: {
				player.engine.EndAttack();
				player.Finish();
				break;
			}
		}
	}
}
