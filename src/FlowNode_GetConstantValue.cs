/*
 * Writes a fixed value as an int into the dest variable and fires Output. The value is either the
 * player's own fighter ID, read at run time, or the fighterID or position set on the node. Values
 * that other nodes write as ints, such as a card's owner or position, can then be compared with
 * these.
 */
using BF;
using UnityEngine;
using UnityEngine.Serialization;

[FlowNode.NodeType("FightAI/Get/ConstantValue", 0x007FE5)]
[FlowNode.Pin(1, "Output", FlowNode.PinTypes.Output, 1)]
[FlowNode.Pin(10, "GetMyFighterID", FlowNode.PinTypes.Input, 10)]
[FlowNode.Pin(20, "GetFighterID", FlowNode.PinTypes.Input, 20)]
[FlowNode.Pin(21, "GetPosition", FlowNode.PinTypes.Input, 21)]
public class FlowNode_GetConstantValue : FlowNode
{
	public override string[] GetInfoLines()
	{
		return new string[]
		{
			"FighterID:" + this.fighterID,
			"Pos:" + this.position,
			"Dest:@" + this.getVariableName
		};
	}

	protected override void Awake()
	{
		base.Awake();
		if (string.IsNullOrEmpty(this.getVariableName))
		{
			Dbg.Error("FlowNode_GetConstanceValue no dest:" + base.gameObject.name);
		}
	}

	public override void OnActivate(int pinID)
	{
		FlowNodePlayer player = base.GetPlayer();
		switch (pinID)
		{
		case 10:
			// This is the fighter the player controls, whereas pin 20 returns the configured
			// constant.
			player.Set(this.getVariableName, (int)player.fighter.fighterID);
			break;
		case 20:
			player.Set(this.getVariableName, (int)this.fighterID);
			break;
		case 21:
			player.Set(this.getVariableName, (int)this.position);
			break;
		}
		// Output fires for any pin, even one that wrote nothing.
		base.ActivateOutputLinks(1);
	}

	public BF.Fighter.ID fighterID;

	public BF.Stage.Position position;

	public string getVariableName;
}
