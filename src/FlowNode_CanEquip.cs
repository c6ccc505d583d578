/*
 * Checks whether the card named by a variable can be equipped. Pin 2 checks it as a buddy equip,
 * and the result is routed to OK (100) or NG (101).
 */
using UnityEngine;
using BF;

/// <summary>
/// 装備可能かどうかチェック
/// </summary>
[FlowNode.NodeType("FightAI/CheckAction/CanEquip", 0x7fe5)]
[FlowNode.Pin(1, "Equip", FlowNode.PinTypes.Input, 1)]
[FlowNode.Pin(2, "BuddyEquip", FlowNode.PinTypes.Input, 2)]
[FlowNode.Pin(100, "OK", FlowNode.PinTypes.Output, 100)]
[FlowNode.Pin(101, "NG", FlowNode.PinTypes.Output, 101)]
public class FlowNode_CanEquip : FlowNode {
	public string cardVariableName;
	public ExecType type = ExecType.MainPhaseAction;

	public override string[] GetInfoLines() {
		var ret = new string[2];
		ret[0] = "Card:@" + cardVariableName;
		ret[1] = "Type:" + type.ToString();
		return ret;
	}

	protected override void Awake()
	{
		base.Awake();
		if (string.IsNullOrEmpty(cardVariableName)) {
			Dbg.Error("FlowNode_CanEquip no card:" + gameObject.name);
		}
	}

	public override void OnActivate(int pinID)
	{
		switch (pinID) {
			case 1:
			case 2: {
				var player = GetPlayer();
				var id = player.Get(cardVariableName).intValue;
				var card = player.engine.GetCard(id);
				// Unlike CanCall, no stage position is passed: only the fighter, the card, the
				// buddy flag taken from the pin, and the exec type.
				var ng = player.engine.CanEquip(player.fighter, card, pinID == 2, type);
				// Only a fatal reason routes to NG; a null or non-fatal one routes to OK.
				ActivateOutputLinks(ng != null && ng.IsFatal() ? 101 : 100);
				break;
			}
		}
	}
}
