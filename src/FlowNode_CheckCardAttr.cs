/*
 * Tests whether a card, found by the ID stored in a named player variable, carries a given
 * attribute ID, and fires Yes or No.
 */
using UnityEngine;
using BF;

[FlowNode.Pin(10, "Check", FlowNode.PinTypes.Input, 10)]
[FlowNode.Pin(1, "Yes", FlowNode.PinTypes.Output, 1)]
[FlowNode.Pin(2, "No", FlowNode.PinTypes.Output, 2)]
[FlowNode.NodeType("FightAI/Check/Card/Attr", 0x7FE5)]
public class FlowNode_CheckCardAttr : FlowNode
{
	public string cardVariableName;
	public int attrID = 0;

	#region Editor

	public override string[] GetInfoLines()
	{
		return new string[2] {
			"Card:@" + cardVariableName,
			"Attr:" + attrID,
		};
	}

	#endregion

	#region MonoBehaviour

	protected override void Awake()
	{
		base.Awake();
		if(string.IsNullOrEmpty(cardVariableName)){
			Dbg.Error("FlowNode_CheckCardAttr no card:" + gameObject.name);
		}
	}

	public override void OnActivate(int pinID)
	{
		FlowNodePlayer player = GetPlayer();
		// The card is looked up before the pin is checked, so this lookup runs on every
		// activation.
		int cardID = player.Get(cardVariableName).intValue;
		BF.Card card = player.engine.GetCard(cardID);

		switch(pinID){
		case 10:
			{
				int[] attributeIDs = card.GetData().attributeIDs;
				bool match = false;
				// A card with no attribute list counts as having no match and goes to No;
				// otherwise the first equal ID stops the scan.
				if(attributeIDs != null){
					foreach(int id in attributeIDs){
						if(id == attrID){
							match = true;
							break;
						}
					}
				}
				ActivateOutputLinks(match ? 1 : 2);
			}
			break;
		}
	}

	#endregion
}
