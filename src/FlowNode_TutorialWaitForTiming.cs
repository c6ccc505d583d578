/*
 * Registers DoAction with Tutorial.Instance for the chosen timing and clears isBusy. DoAction
 * registers itself again until its skipCount + 1st call, which sets isBusy and fires output 10.
 */
using BF;

[FlowNode.NodeType("Tutorial/WaitForTiming", 0xE57F)] [FlowNode.Pin(1, "Wait", FlowNode.PinTypes.Input, 1)] [FlowNode.Pin(10, "Output", FlowNode.PinTypes.Output, 10)]
public class FlowNode_TutorialWaitForTiming : FlowNode
{
	public Tutorial.Timing timing;

	public int skipCount;

	private int currentSkipCount;

	public override string[] GetInfoLines()
	{
		return new string[]
		{
			"Timing:" + this.timing,
			"Skip:" + this.skipCount
		};
	}

	protected override void Awake()
	{
		base.Awake();
	}

	public override void OnActivate(int pinID)
	{
		Tutorial.Instance.isBusy = false;
		// Reset here so that each new activation counts its skips from zero.
		this.currentSkipCount = 0;
		Tutorial.Instance.SetNextTiming(this.timing, new Tutorial.OnTiming(this.DoAction));
	}

	private bool DoAction()
	{
		this.currentSkipCount++;
		// With skipCount 2, calls 1 and 2 register again and return false, and call 3 returns
		// true.
		if (this.currentSkipCount <= this.skipCount)
		{
			Tutorial.Instance.SetNextTiming(this.timing, new Tutorial.OnTiming(this.DoAction));
			return false;
		}
		Tutorial.Instance.isBusy = true;
		base.ActivateOutputLinks(10);
		return true;
	}
}
