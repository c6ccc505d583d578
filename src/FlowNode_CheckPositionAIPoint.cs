/*
 * Looks up an AI point value for a stage position. It scans the cards at that position on the AI
 * fighter or, when isMe is false, on the opposing fighter, reading each card's AIpoints strings of
 * the form key:value. The first entry whose key is all or names the position stores its value in a
 * player variable and fires Success; otherwise NoCard fires.
 */
using UnityEngine;
using System.Collections.Generic;
using BF;

[FlowNode.Pin(100, "Input", FlowNode.PinTypes.Input, 100)]
[FlowNode.Pin(1, "Success", FlowNode.PinTypes.Output, 1)]
[FlowNode.Pin(2, "NoCard", FlowNode.PinTypes.Output, 2)]
[FlowNode.NodeType("FightAI/Check/PositionAIPoint", 0x7FE5)]
public class FlowNode_CheckPositionAIPoint : FlowNode
{
	public bool isMe;
	public Stage.Position position = Stage.Position.Center;
	public string getVariableName;

	#region Editor

	public override string[] GetInfoLines()
	{
		return new string[3] {
			"isMe:" + isMe,
			"Position:" + position,
			"Dest:@" + getVariableName,
		};
	}

	#endregion

	#region MonoBehaviour

	protected override void Awake()
	{
		base.Awake();
	}

	public override void OnActivate(int pinID)
	{
		FlowNodePlayer player = GetPlayer();
		Fighter fighter = player.fighter;
		if(!isMe)fighter = fighter.GetAnotherFighter();

		switch(pinID){
		case 100:
			{
				List<Card> cards = fighter.GetCardList(position).cards;
				// The variable is reset to 0 first, so NoCard leaves 0 rather than an earlier
				// value.
				player.Set(getVariableName, 0);
				foreach(Card card in cards){
					string[] aiPoints = card.GetData().AIpoints;
					if(aiPoints == null)continue;
					foreach(string aiPoint in aiPoints){
						string[] sp = aiPoint.Split(':');
						if(sp.Length < 2)continue;
						int p = 0;
						if(!int.TryParse(sp[1], out p))continue;
						// Example: with position Center, center:30 or all:30 stores 30, while
						// left:30 is skipped; an entry without a colon or whose value isn't an
						// integer is skipped before this test.
						bool matched =
							sp[0].Equals("all") ||
							(position == Stage.Position.Left && sp[0].Equals("left")) ||
							(position == Stage.Position.Right && sp[0].Equals("right")) ||
							(position == Stage.Position.Center && sp[0].Equals("center")) ||
							(position == Stage.Position.Item && sp[0].Equals("item")) ||
							(position == Stage.Position.Magic && sp[0].Equals("magic"));
						if(!matched)continue;
						player.Set(getVariableName, p);
						ActivateOutputLinks(1);
						return;
					}
				}
				ActivateOutputLinks(2);
			}
			break;
		}
	}

	#endregion
}
