/*
 * Calls one card from the acting fighter's hand onto position. The type setting picks and orders
 * the candidates. TryCall then checks AI points, slot capacity and size limit, CanCall, and the
 * cost and call effect works before running Engine.Call and Finish. The first success ends the
 * search; if none succeeds, output pin 11 fires.
 */
using UnityEngine;
using System.Collections.Generic;
using BF;

[FlowNode.NodeType("FightAI/Action/Try/Call", 0xFF4040)]
[FlowNode.Pin(1, "Input", FlowNode.PinTypes.Input, 1)]
[FlowNode.Pin(11, "NG", FlowNode.PinTypes.Output, 11)]
public class FlowNode_TryCall : FlowNode
{
	public enum Type
	{
		CardID,
		Any,
		Offense,
		Defense,
		Strike,
	}
	public Type				type	 = Type.Any;
	public int				cardID;
	public Stage.Position	position = Stage.Position.Center;
	public enum Overwrite
	{
		None,
		Offense,
		Defense,
		Strike,
		Force,
	}
	/// <summary>
	/// None refuses calls into a full slot, Offense/Defense/Strike replace only a weaker card, and
	/// Force skips the slot and size checks.
	/// </summary>
	public Overwrite		overwrite	 = Overwrite.None;
	/// <summary>
	/// Card IDs handed to SetupEffectWork for the call cost work.
	/// </summary>
	public int[]			costCardIDs;
	
	public override string[] GetInfoLines()
	{
		string	type_str;
		switch (type)
		{
		case Type.CardID:	type_str = "CardID:"+cardID;break;
		case Type.Offense:	type_str = "Offense";break;
		case Type.Defense:	type_str = "Defense";break;
		case Type.Strike:	type_str = "Strike";break;
		default:			type_str = "AnyCard";break;
		}
		return new string[]{ 
			type_str,
			"Position:"+position,
			"Overwrite:"+overwrite,
		};
	}
	protected override void Awake()
	{
		base.Awake();
	}

	public override void OnActivate(int pinID)
	{
		FlowNodePlayer	player = GetPlayer();
		bool			called = false;

		switch (type)
		{
		case Type.CardID:
		{
			// Only the first hand card with cardID is tried, even if that call fails.
			foreach (Card card in player.fighter.hand.cards)
			{
				if (card.GetData().id == cardID)
				{
					called = TryCall(player, card);
					break;
				}
			}
			break;
		}

		case Type.Any:
		{
			foreach (Card card in player.fighter.hand.cards)
			{
				// Any only considers hand cards whose type is Item.
				if (card.type != Data.Card.Type.Item)
				{
					continue;
				}
				called = TryCall(player, card);
				if (called)
				{
					break;
				}
			}
			break;
		}

		case Type.Offense:
		case Type.Defense:
		case Type.Strike:
		{
			ExecType	execType = player.engine.GetCurrentExecType();
			List<Card>	cards	 = new List<Card>();
			foreach (Card card in player.fighter.hand.cards)
			{
				// Cards with a fatal CanCall result are dropped; non-fatal results still let the
				// card be sorted and tried.
				CardSelectNG	call_ng = player.engine.CanCall(player.fighter, card, false, position, execType);
				if (call_ng != null && call_ng.IsFatal())
				{
					continue;
				}
				cards.Add(card);
			}
			switch (type)
			{
			case Type.Offense:
				// Descending, so the highest value is tried first.
				cards.Sort((a,b)=>{
					return b.param.offense - a.param.offense;
				});
				break;
			case Type.Defense:
				cards.Sort((a,b)=>{
					return b.param.defense - a.param.defense;
				});
				break;
			case Type.Strike:
				cards.Sort((a,b)=>{
					return b.param.strike - a.param.strike;
				});
				break;
			}
			foreach (Card card in cards)
			{
				called = TryCall(player, card);
				if (called)
				{
					break;
				}
			}
			break;
		}
		}

		if (called == false)
		{
			ActivateOutputLinks(11);
		}
	}

	/// <summary>
	/// Example: total size 5, old card 2 and new card 3 give 6, so a limit of 5 refuses the
	/// replacement. The new card must strictly beat the old one on the chosen stat, and None falls
	/// to default, which refuses.
	/// </summary>
	bool CanOverwrite(FlowNodePlayer player, Card card, Card old)
	{
		int	size		 = player.engine.CalcMonsterSize(player.fighter, null, null, Stage.Position.Free);
		int	sizeLimit  = player.fighter.monsterSizeLimit;
		int next		 = size - old.param.size + card.param.size;
		if (next > sizeLimit)
		{
			return false;
		}
		switch (overwrite)
		{
		case Overwrite.Offense:	if (card.param.offense <= old.param.offense) return false;break;
		case Overwrite.Defense:	if (card.param.defense <= old.param.defense) return false;break;
		case Overwrite.Strike:	if (card.param.strike <= old.param.strike) return false;break;
		default:				return false;
		}
		return true;
	}

	bool TryCall(FlowNodePlayer player, Card card)
	{
		List<AIPoint>	ai_points = card.GetAIPoints();
		if (ai_points != null)
		{
			foreach (AIPoint i in ai_points)
			{
				if (i.name.Equals("disableCallIfDeckIsUnder"))
				{
					if (player.fighter.deck.Count <= i.intParam)
					{
						return false;
					}
				}
				else if (i.name.Equals("disableCallIfLifeIsUnder"))
				{
					if (player.fighter.life <= i.intParam)
					{
						return false;
					}
				}
			}
		}

		CardList		card_list = player.fighter.GetCardList(position);
		List<Card>		cards  = card_list.cards;
		if (overwrite != Overwrite.Force)
		{
			if (cards.Count >= card_list.capacity)
			{
				// Only the first card of a full slot is considered for replacement.
				if (CanOverwrite(player, card, cards[0]) == false)
				{
					return false;
				}
			}
			else
			{
				int	size  = player.engine.CalcMonsterSize(player.fighter, null, null, Stage.Position.Free);
				int	sizeLimit = player.fighter.monsterSizeLimit;
				if (size + card.param.size > sizeLimit)
				{
					return false;
				}
			}
		}
		ExecType		execType = player.engine.GetCurrentExecType();
		// CanCall is asked with true first; if that result is fatal it is asked again with false,
		// and the flag that passed is handed to Call.
		CardSelectNG	call_ng = player.engine.CanCall(player.fighter, card, true, position, execType);
		bool			able    = (call_ng == null || !call_ng.IsFatal());
		if (able == false)
		{
			call_ng = player.engine.CanCall(player.fighter, card, able, position, execType);
			if (call_ng != null && call_ng.IsFatal())
			{
				return false;
			}
		}
		Engine.CancelType	cancelType;
		Engine.EffectWork	ew_cost = player.engine.CreatePayCostWork(player.fighter, card, Data.Card.Cost.Type.Call, out cancelType);
		if (cancelType != Engine.CancelType.NOP)
		{
			return false;
		}
		List<int>			ids = null;
		if (costCardIDs != null)
		{
			ids = new List<int>();
			ids.AddRange(costCardIDs);
		}
		if (FlowNode_FightAI.SetupEffectWork(player, ew_cost, FlowNode_FightAI.EffectTargetType.Any, Stage.Position.Center, ids, null, 0, false, false) == false)
		{
			return false;
		}
		Engine.EffectWork	ew    = player.engine.CreateCallWork(player.fighter, card, out cancelType);
		if (cancelType != Engine.CancelType.NOP)
		{
			return false;
		}
		if (FlowNode_FightAI.SetupEffectWork(player, ew, FlowNode_FightAI.EffectTargetType.Any, Stage.Position.Center, null, null, 0, false, false) == false)
		{
			return false;
		}
		player.engine.Call(player.fighter, card, able, position, ew_cost, ew);
		player.Finish();
		return true;
	}
}
