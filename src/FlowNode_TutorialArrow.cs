/*
 * Controls tutorial arrows. Pin 1 creates an arrow aimed at a named UI or 3D target and keeps it.
 * Pin 2 destroys that kept arrow, pin 3 destroys every arrow under the tutorial instance, and pins
 * 4 and 5 switch arrow rendering off or on for all arrows. Each input fires its own output, 10 to
 * 14 in the same order.
 */
using UnityEngine;

[FlowNode.NodeType("Tutorial/Arrow", 32741)]
[FlowNode.Pin(1, "Create", FlowNode.PinTypes.Input, 1)]
[FlowNode.Pin(2, "Destroy", FlowNode.PinTypes.Input, 2)]
[FlowNode.Pin(3, "DestroyAll", FlowNode.PinTypes.Input, 3)]
[FlowNode.Pin(4, "EnableAll", FlowNode.PinTypes.Input, 4)]
[FlowNode.Pin(5, "DisableAll", FlowNode.PinTypes.Input, 5)]
[FlowNode.Pin(10, "Created", FlowNode.PinTypes.Output, 10)]
[FlowNode.Pin(11, "Destroyed", FlowNode.PinTypes.Output, 11)]
[FlowNode.Pin(12, "DestroyedAll", FlowNode.PinTypes.Output, 12)]
[FlowNode.Pin(13, "EnabledAll", FlowNode.PinTypes.Output, 13)]
[FlowNode.Pin(14, "DisabledAll", FlowNode.PinTypes.Output, 14)]
public class FlowNode_TutorialArrow : FlowNode {

	public string targetGameObjectName;
	public TutorialArrow.Type arrowType;
	public Vector3 arrowOffset;
	public float displayWaitSec;
	public bool targetIsUI = true;
	/// <summary>
	/// Holds only the most recently created arrow; a second Create replaces the reference, so pin 2
	/// removes just the latest arrow.
	/// </summary>
	GameObject go;

	public override string[] GetInfoLines()
	{
		string[] info = new string[1];
		if( targetIsUI ){
			info[0] = arrowType.ToString () + " to UI:" + targetGameObjectName;
		}else{
			info[0] = arrowType.ToString () + " to 3D:" + targetGameObjectName;
		}
		return info;
	}

	#region abstract method override
	
	protected override void Awake()
	{
		base.Awake();
	}
	
	public override void OnActivate(int pinID)
	{
		switch(pinID)
		{
		case 1:
			go = TutorialArrow.Create( arrowType, targetGameObjectName, targetIsUI, arrowOffset, displayWaitSec).gameObject;
			ActivateOutputLinks(10);
			break;

		case 2:
			// If no arrow is held, Destroyed still fires.
			if(go != null)
			{
				GameObject.Destroy(go);
				go = null;
			}
			ActivateOutputLinks(11);
			break;

		case 3:
			{
				TutorialArrow[] arrows = Tutorial.Instance.GetComponentsInChildren<TutorialArrow>();
				foreach( TutorialArrow arrow in arrows ){
					GameObject.Destroy(arrow.gameObject);
				}
				ActivateOutputLinks(12);
			}
			break;

		case 4:
			// Only flips a flag on the tutorial instance; existing arrows stay alive.
			Tutorial.Instance.disableRenderArrows = false;
			ActivateOutputLinks(13);
			break;
		case 5:
			Tutorial.Instance.disableRenderArrows = true;
			ActivateOutputLinks(14);
			break;
		}
	}
	
	#endregion	// abstract method override
}
