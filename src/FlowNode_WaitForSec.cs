/*
 * Pin 1 resets the timer and enables the component. Update adds scaled Time.deltaTime and ends
 * once the total exceeds sec, so a timeScale of zero holds the wait.
 */
using UnityEngine;
using BF;

[FlowNode.NodeType("Wait/WaitForSec", 0x7FE5)] [FlowNode.Pin(1, "Input", FlowNode.PinTypes.Input, 1)] [FlowNode.Pin(10, "OnEnd", FlowNode.PinTypes.Output, 10)]
public class FlowNode_WaitForSec : FlowNode
{
	[FlowNode.ShowInInfo]
	public float sec;

	private float currentSec;

	public override void OnActivate(int pinID)
	{
		if (pinID == 1)
		{
			this.currentSec = 0f;
			base.enabled = true;
		}
	}

	private void OnEnd()
	{
		base.enabled = false;
		base.ActivateOutputLinks(10);
	}

	private void Update()
	{
		this.currentSec += Time.deltaTime;
		if (this.currentSec > this.sec)
		{
			this.OnEnd();
		}
	}
}
