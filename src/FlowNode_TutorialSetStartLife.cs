/*
 * Flow-graph node that, on any input pin, sets the chosen fighter's life directly to the life
 * field and fires output 10. GetInfoLines shows both values.
 */
using BF;

[FlowNode.NodeType("Tutorial/SetStartLife", 0x7FE5)] [FlowNode.Pin(1, "Set", FlowNode.PinTypes.Input, 1)] [FlowNode.Pin(10, "Output", FlowNode.PinTypes.Output, 10)]
public class FlowNode_TutorialSetStartLife : FlowNode
{
	public Fighter.ID fighterID;

	public int life;

	public override string[] GetInfoLines()
	{
		return new string[]
		{
			"Fighter:" + this.fighterID,
			"Life:" + this.life
		};
	}

	protected override void Awake()
	{
		base.Awake();
	}

	public override void OnActivate(int pinID)
	{
		FlowNodePlayer player = this.GetPlayer();
		Fighter fighter = player.engine.GetFighter(this.fighterID);
		fighter.life = this.life;
		base.ActivateOutputLinks(10);
	}
}
