/*
 * Flow-graph node that, on any input pin, passes cardIDs to the chosen fighter's deck through
 * SetCardOrder, then fires output 10. GetInfoLines shows the fighter and the ID list.
 */
using BF;

[FlowNode.NodeType("Tutorial/SetDrawCard", 0x7FE5)] [FlowNode.Pin(1, "Set", FlowNode.PinTypes.Input, 1)] [FlowNode.Pin(10, "Output", FlowNode.PinTypes.Output, 10)]
public class FlowNode_TutorialSetDrawCard : FlowNode
{
	public Fighter.ID fighterID;

	public int[] cardIDs;

	public override string[] GetInfoLines()
	{
		return new string[]
		{
			"Fighter:" + this.fighterID,
			"CardIDs:" + CreateInfoString(this.cardIDs)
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
		fighter.deck.SetCardOrder(this.cardIDs);
		base.ActivateOutputLinks(10);
	}
}
