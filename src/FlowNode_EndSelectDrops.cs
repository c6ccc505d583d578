/*
 * Chooses a monster card to drop for the engine's monster-size-over drop selection. Select mode
 * drops the card whose ID a player variable holds. Auto mode takes the first monster, in
 * Stage.monsterPositions order, that is not the last one called and has a size above zero. Each
 * path that finds a card submits a one-card list, ends the selection, then finishes the player.
 */
using UnityEngine;
using System.Collections.Generic;
using BF;

[FlowNode.Pin(1, "forMonsterSizeOver", FlowNode.PinTypes.Input, 1)]
[FlowNode.NodeType("FightAI/Action/EndSelectDrops", 0xff0080)]
public class FlowNode_EndSelectDrops : FlowNode
{
	public enum Type
	{
		Select,
		Auto,
	}

	public Type type = Type.Auto;
	public string cardVariableName;

	#region Editor

	public override string[] GetInfoLines()
	{
		string[] result = null;

		switch(type){
		case Type.Select:
			result = new string[] {
				"DropCard:@" + cardVariableName,
			};
			break;
		default:
			result = new string[] {
				"Auto",
			};
			break;
		}

		return result;
	}

	#endregion

	#region MonoBehaviour

	protected override void Awake()
	{
		base.Awake();
		if(string.IsNullOrEmpty(cardVariableName)){
			Dbg.Error("FlowNode_EndSelectDrops no card:" + gameObject.name);
		}
	}

	public override void OnActivate(int pinID)
	{
		FlowNodePlayer player = GetPlayer();

		switch(pinID){
		case 1:
			{
				List<Card> cards = new List<Card>();
				switch(type){
				case Type.Select:
					{
						int cardID = player.Get(cardVariableName).intValue;
						cards.Add(player.engine.GetCard(cardID));
						// Submit, then end the selection, then Finish; Auto mode uses the same
						// order.
						player.engine.SelectDropsByMonsterSizeOver(player.fighter, cards);
						player.engine.EndSelectDropsByMonsterSizeOver();
						player.Finish();
					}
					break;
				case Type.Auto:
					foreach(var position in Stage.monsterPositions){
						var cardList = player.fighter.GetCardList(position);
						foreach(BF.Card card in cardList.cards){
							// Example: if the only size-2 monster is lastCalledMonster, it is
							// skipped and the scan moves on; a card with size 0 is skipped as
							// well.
							if(card == player.lastCalledMonster)continue;
							int size = card.param.size;
							if(size <= 0)continue;
							cards.Add(card);
							player.engine.SelectDropsByMonsterSizeOver(player.fighter, cards);
							player.engine.EndSelectDropsByMonsterSizeOver();
							player.Finish();
							return;
						}
					}
					break;
				}
			}
			break;
		}
	}

	#endregion
}
