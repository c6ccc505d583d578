/*
 * Counts the fighter's field cards whose data lists at least one of attrIDs, writes the count to
 * the dest variable and fires Output.
 */
using System;
using BF;
using UnityEngine;
using UnityEngine.Serialization;

[FlowNode.NodeType("FightAI/Get/CardNum", 0x007FE5)]
[FlowNode.Pin(1, "Output", FlowNode.PinTypes.Output, 1)]
[FlowNode.Pin(10, "myFieldAttr", FlowNode.PinTypes.Input, 10)]
public class FlowNode_GetCardNum : FlowNode
{
	public override string[] GetInfoLines()
	{
		return new string[]
		{
			"Dest:@" + this.getVariableName
		};
	}

	protected override void Awake()
	{
		base.Awake();
		if (string.IsNullOrEmpty(this.getVariableName))
		{
			Dbg.Error("FlowNode_GetCardNum no dest:" + base.gameObject.name);
		}
	}

	public override void OnActivate(int pinID)
	{
		FlowNodePlayer player = base.GetPlayer();
		if (pinID == 10)
		{
			BF.Fighter fighter = player.fighter;
			int count = 0;
			// A null attrIDs gives 0, and so do an empty array and cards whose attribute list is
			// null.
			if (this.attrIDs != null)
			{
				foreach (BF.Card card in fighter.GetFieldCards())
				{
					int[] attributeIDs = card.GetData().attributeIDs;
					if (attributeIDs != null)
					{
						bool hasAttr = false;
						// The break makes each card count at most once. For example, with attrIDs
						// {3,5} a card with attributes {5,3} adds 1, not 2.
						foreach (int attrID in this.attrIDs)
						{
							if (Extensions.Contains(attributeIDs, attrID))
							{
								hasAttr = true;
								break;
							}
						}
						if (hasAttr)
						{
							count++;
						}
					}
				}
			}
			player.Set(this.getVariableName, count);
		}
		// Output fires for every pin; on any pin but 10 the variable is left untouched.
		base.ActivateOutputLinks(1);
	}

	public string getVariableName;

	public int[] attrIDs;
}
