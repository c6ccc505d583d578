/*
 * Turns shuffle off on pin 1 and on for any other pin, for one fighter looked up by ID in the
 * player's engine, then fires Output.
 */
using UnityEngine;

[FlowNode.NodeType("Tutorial/DisableShuffle", 32741)]
[FlowNode.Pin(1, "Disable", FlowNode.PinTypes.Input, 1)]
[FlowNode.Pin(2, "Enable", FlowNode.PinTypes.Input, 2)]
[FlowNode.Pin(10, "Output", FlowNode.PinTypes.Output, 10)]
public class FlowNode_TutorialDisableShuffle : FlowNode
{
		public BF.Fighter.ID fighterID;
		
	public override string[] GetInfoLines() {
		string[] info;
		info = new string[1];
		info[0] = "Fighter:" + fighterID;
		return info;
	}
	
	#region abstract method override
	
	protected override void Awake()
	{
		base.Awake();
	}
	
	public override void OnActivate(int pinID)
	{
		FlowNodePlayer player = GetPlayer();
		BF.Fighter fighter = player.engine.GetFighter(fighterID);
		// Any pin other than 1, not just Enable, clears the flag.
		fighter.disableShuffle = (pinID == 1);
		ActivateOutputLinks(10);
	}
	
	#endregion	// abstract method override
}
