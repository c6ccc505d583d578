/*
 * After pin 1 enables it, waits until the particle system stops playing, then disables itself and
 * fires output 10.
 */
using UnityEngine;
using BF;

[FlowNode.NodeType("Wait/WaitForPtcl", 0x7FE5)] [FlowNode.Pin(1, "Input", FlowNode.PinTypes.Input, 1)] [FlowNode.Pin(10, "OnEnd", FlowNode.PinTypes.Output, 10)]
public class FlowNode_WaitForPtcl : FlowNode
{
	public ParticleSystem particle;

	[FlowNode.ShowInInfo]
	public string variableName;

	protected override void Awake()
	{
		base.Awake();
		if (string.IsNullOrEmpty(this.variableName))
		{
			Dbg.Error("FlowNode_WaitForPtcl no variable:" + base.gameObject.name);
		}
	}

	public override void OnActivate(int pinID)
	{
		if (pinID == 1)
		{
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
		// A particle system set in the inspector is used as is. Otherwise one is looked up in the
		// named variable's GameObject children and kept once found.
		if (this.particle == null && !string.IsNullOrEmpty(this.variableName))
		{
			FlowNodePlayer player = this.GetPlayer();
			FlowNodePlayer.Variable variable = player.Get(this.variableName);
			this.particle = variable.go.GetComponentInChildren<ParticleSystem>();
		}
		// With no particle system found, the node ends on the first frame.
		if (this.particle == null)
		{
			this.OnEnd();
		}
		else if (!this.particle.isPlaying)
		{
			this.OnEnd();
		}
	}
}
