        /*
         * Sets the tutorial's button limit type and registers a callback for clicks on disabled
         * buttons. The node fires Output at once and OnClicked on each such click.
         */
        using UnityEngine;

[FlowNode.NodeType("Tutorial/DisableButton", 58751)]
[FlowNode.Pin(1, "Input", FlowNode.PinTypes.Input, 1)]
[FlowNode.Pin(10, "Output", FlowNode.PinTypes.Output, 10)]
[FlowNode.Pin(11, "OnClicked", FlowNode.PinTypes.Output, 11)]
public class FlowNode_TutorialDisableButton : FlowNode {

	public Tutorial.ButtonLimitType limitType;

	public override string[] GetInfoLines()	
	{
		string[] info;
		info = new string[1];
		info[0] = "Type:" + limitType;
		return info;
	}

	#region abstract method override
	
	protected override void Awake()
	{
		base.Awake();
	}
	
	public override void OnActivate(int pinID)
	{
		// Every input pin is handled the same way.
		Tutorial.Instance.buttonLimitType = limitType;
		Tutorial.Instance.SetDisabledButtonCallback(OnButtonClick);
		ActivateOutputLinks(10);
	}
	
	/// <summary>
	/// The button argument is ignored, so every click fires OnClicked the same way, and the
	/// callback returns false.
	/// </summary>
	bool OnButtonClick( Tutorial.Button btn )
	{
		ActivateOutputLinks(11);
		return false;
	}
	
	#endregion	// abstract method override
}
