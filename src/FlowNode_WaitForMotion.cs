/*
 * After pin 1 enables it, checks each frame whether the Animator state on layer stateIndex is
 * stateName with normalizedTime at least waitRate. It then disables itself and fires output 10.
 */
using UnityEngine;
using BF;

[FlowNode.NodeType("Wait/WaitForMotion", 0x7FE5)] [FlowNode.Pin(1, "Input", FlowNode.PinTypes.Input, 1)] [FlowNode.Pin(10, "OnEnd", FlowNode.PinTypes.Output, 10)]
public class FlowNode_WaitForMotion : FlowNode
{
	public Animator animator;

	[FlowNode.ShowInInfo]
	public string variableName;

	public string stateName;

	public int stateIndex;

	public float waitRate = 1f;

	protected override void Awake()
	{
		base.Awake();
		if (string.IsNullOrEmpty(this.variableName))
		{
			Dbg.Error("FlowNode_WaitForMotion no variable:" + base.gameObject.name);
		}
		if (string.IsNullOrEmpty(this.stateName))
		{
			Dbg.Error("FlowNode_WaitForMotion no state:" + base.gameObject.name);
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
		// An animator set in the inspector is used as is. Otherwise one is looked up in the named
		// variable's GameObject children and kept once found.
		if (this.animator == null && !string.IsNullOrEmpty(this.variableName))
		{
			FlowNodePlayer player = this.GetPlayer();
			FlowNodePlayer.Variable variable = player.Get(this.variableName);
			this.animator = variable.go.GetComponentInChildren<Animator>();
		}
		// With no animator, the node ends on the first frame. normalizedTime counts loops, so
		// waitRate 1 waits one full play and 2.5 waits two and a half.
		if (this.animator == null)
		{
			this.OnEnd();
		}
		else if (this.animator.GetCurrentAnimatorStateInfo(this.stateIndex).IsName(this.stateName) && this.animator.GetCurrentAnimatorStateInfo(this.stateIndex).normalizedTime >= this.waitRate)
		{
			this.OnEnd();
		}
	}
}
