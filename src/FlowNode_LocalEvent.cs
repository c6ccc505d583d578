/*
 * A named entry point in a flow. Activation on any pin fires Triggered, and within this class
 * eventName is only checked in Awake and logged.
 */
using UnityEngine;

/// <summary>
/// ローカルイベント
/// </summary>
[AddComponentMenu("")]
[FlowNode.NodeType("Event/LocalEvent", 0xe57f)]
[FlowNode.Pin(1, "Triggered", FlowNode.PinTypes.Output, 0)]
public class FlowNode_LocalEvent : FlowNode {
	[ShowInInfo]
	public string eventName;

	protected override void Awake()
	{
		base.Awake();
		// An empty name is only logged; the node still fires when activated.
		if (string.IsNullOrEmpty(eventName)) {
			Dbg.Error("FlowNode_LocalEvent no event:" + gameObject.name);
		}
	}

	public override void OnActivate(int pinID)
	{
		FlowNodePlayer.Log("LocalEvent:" + eventName);
		ActivateOutputLinks(1);
	}

}
