/*
 * Starts a cut-in for the current card and fighter. Output (2) fires as soon as it is created, and
 * OnEnd (10) fires later when the cut-in calls back.
 */
using UnityEngine;
using BF;

/// <summary>
/// カットイン演出
/// </summary>
[FlowNode.NodeType("CutIn", 0x7fe5)]
[FlowNode.Pin(1, "Input", FlowNode.PinTypes.Input, 1)]
[FlowNode.Pin(2, "Output", FlowNode.PinTypes.Output, 2)]
[FlowNode.Pin(10, "OnEnd", FlowNode.PinTypes.Output, 10)]
public class FlowNode_CutIn : FlowNode {
	[ShowInInfo]
	public CutIn.CutInType type;

	public override void OnActivate(int pinID)
	{
		switch (pinID) {
			case 1:
				var player = GetPlayer();
				CutIn.Create(player.pos, player.cardUniqueID, player.fighter, type, OnEnd);
				ActivateOutputLinks(2);
				break;
		}
	}

	/// <summary>
	/// The destroy argument is ignored; the callback always fires pin 10.
	/// </summary>
	private void OnEnd(bool destroy) {
		ActivateOutputLinks(10);
	}
}
