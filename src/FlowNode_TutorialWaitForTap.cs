/*
 * Waits for a tap. Pin 1 enables the component and Update polls each frame; OnEnd plays a sound,
 * disables the component and fires output 10.
 */
using BF;

[FlowNode.NodeType("Tutorial/WaitForTap", 0x7FE5)] [FlowNode.Pin(1, "Input", FlowNode.PinTypes.Input, 1)] [FlowNode.Pin(10, "OnEnd", FlowNode.PinTypes.Output, 10)]
public class FlowNode_TutorialWaitForTap : FlowNode
{
	public override void OnActivate(int pinID)
	{
		if (pinID == 1)
		{
			base.enabled = true;
		}
	}

	private void OnEnd()
	{
		SEManager.Instance.Play("39_decide(S)", true, 0f);
		base.enabled = false;
		base.ActivateOutputLinks(10);
	}

	private void Update()
	{
		// Ignores input while the Important layer is interactive. A tutorial's tapped flag counts
		// only while its touch is off, with Instance2 checked first. A raw mouse release counts
		// only when both have touch on.
		if (UICanvasGroupStack.GetCurrentInteractiveLayer() == UIRoot.Layer.Important)
		{
			return;
		}
		if (!Tutorial.Instance2.touchEnabled)
		{
			if (Tutorial.Instance2.tapped)
			{
				this.OnEnd();
			}
		}
		else if (!Tutorial.Instance.touchEnabled)
		{
			if (Tutorial.Instance.tapped)
			{
				this.OnEnd();
			}
		}
		else if (UnityEngine.Input.GetMouseButtonUp(0))
		{
			this.OnEnd();
		}
	}
}
