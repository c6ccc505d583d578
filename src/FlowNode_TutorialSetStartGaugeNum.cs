/*
 * Flow-graph node that, on any input pin, stores num as the chosen fighter's startChargeNum and
 * fires output 10. GetInfoLines shows the fighter and num.
 */
using BF;

[FlowNode.NodeType("Tutorial/SetStartGaugeNum", 0x7FE5)] [FlowNode.Pin(1, "Set", FlowNode.PinTypes.Input, 1)] [FlowNode.Pin(10, "Output", FlowNode.PinTypes.Output, 10)]
public class FlowNode_TutorialSetStartGaugeNum : FlowNode
{
	public Fighter.ID fighterID;

	public int num;

	public override string[] GetInfoLines()
	{
		return new string[]
		{
			"Fighter:" + this.fighterID,
			"num:" + this.num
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
		fighter.startChargeNum = this.num;
		base.ActivateOutputLinks(10);
	}
}
