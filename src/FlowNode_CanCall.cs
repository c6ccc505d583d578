/*
 * Checks whether the card named by a variable can be called. Pin 2 checks it as a buddy call, and
 * the result is routed to OK (100) or NG (101).
 */
using UnityEngine;
using BF;

/// <summary>
/// コール可能かどうかチェック
/// </summary>
[FlowNode.NodeType("FightAI/CheckAction/CanCall", 0x7fe5)]
[FlowNode.Pin(1, "Call", FlowNode.PinTypes.Input, 1)]
[FlowNode.Pin(2, "BuddyCall", FlowNode.PinTypes.Input, 2)]
[FlowNode.Pin(100, "OK", FlowNode.PinTypes.Output, 100)]
[FlowNode.Pin(101, "NG", FlowNode.PinTypes.Output, 101)]
public class FlowNode_CanCall : FlowNode {
	public string cardVariableName;
	/// <summary>
	/// Passed to the engine as the situation the call is checked for; MainPhaseAction unless set in
	/// the inspector.
	/// </summary>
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
			Dbg.Error("FlowNode_CanCall no card:" + gameObject.name);
		}
	}

	public override void OnActivate(int pinID)
	{
		switch (pinID) {
			case 1:
			case 2: {
				var player = GetPlayer();
				var id = player.Get(cardVariableName).intValue;
				// The stage-side card supplies the card's current position, while the rule check
				// uses the engine's card with the same unique id.
				var stageCard = player.stage.cards[id];
				var card = player.engine.GetCard(id);
				// Passes pinID == 2 as the buddy flag, so a single node serves both input pins.
				var ng = player.engine.CanCall(player.fighter, card, pinID == 2, stageCard.work.position, type, true);
				// A null or non-fatal reason means the call is allowed; only a fatal one routes to
				// NG.
				ActivateOutputLinks(ng != null && ng.IsFatal() ? 101 : 100);
				break;
			}
		}
	}
}
