/*
 * Pin 1 opens or updates a tutorial message at a position, and pin 2 closes the message there. The
 * top flag picks the top or the normal tutorial instance, and Output fires for any pin.
 */
using UnityEngine;

[FlowNode.NodeType("Tutorial/Message", 32741)]
[FlowNode.Pin(1, "Open/Set", FlowNode.PinTypes.Input, 1)]
[FlowNode.Pin(2, "Close", FlowNode.PinTypes.Input, 2)]
[FlowNode.Pin(10, "Output", FlowNode.PinTypes.Output, 10)]
public class FlowNode_TutorialMessage : FlowNode {

	public TutorialMessage.Position position;
	public string msg;
	public bool top;

	public override string[] GetInfoLines() {
		string[] info;
		info = new string[3];
		info[0] = "Pos:" + position.ToString();
		info[1] = "Msg:" + msg;
		info[2] = "Top:" + top;
		return info;
	}

	#region abstract method override
	
	protected override void Awake()
	{
		base.Awake();
	}
	
	public override void OnActivate(int pinID)
	{
		var tutorial = top? Tutorial.Instance2: Tutorial.Instance;

		switch(pinID)
		{
		case 1:
			// msg is passed as a key to MessageManager, and the text it returns is shown.
			TutorialMessage.Create( tutorial, position, MessageManager.Instance.GetMessage(msg), null );
			break;
		case 2:
			TutorialMessage.Close(tutorial, position);
			break;
		}
		ActivateOutputLinks(10);
	}
	
	#endregion	// abstract method override
}
