/*
 * Tries to equip an item card from the player's hand, either the card with a given ID or the first
 * item card that passes. TryEquip checks the card's AI point limits and the occupied item slot,
 * probes CanEquip to decide the equipGritFree flag, then builds the cost and equip works and calls
 * Equip, finishing the player. Any refusal returns false, and OnActivate then fires NG.
 */
using BF;
using Engine = BF.Engine;
using CancelType = BF.Engine.CancelType;

[FlowNode.NodeType("FightAI/Action/Try/Equip", 16728128)]
[FlowNode.Pin(FlowNode_TryEquip.PIN_INPUT, "Input", FlowNode.PinTypes.Input, FlowNode_TryEquip.PIN_INPUT)]
[FlowNode.Pin(FlowNode_TryEquip.PIN_NG, "NG", FlowNode.PinTypes.Output, FlowNode_TryEquip.PIN_NG)]
public class FlowNode_TryEquip : FlowNode
{
	public const int PIN_INPUT = 1;
	public const int PIN_NG = 11;

	public enum Type
	{
		CardID,
		Any,
	}

	public int cardID;
	public Type type = Type.Any;

	public enum Overwrite
	{
		None,
		Offense,
	}
	/// <summary>
	/// None never replaces an equipped item; Offense replaces it only with a card of strictly
	/// higher offense.
	/// </summary>
	public Overwrite overwrite;

	public override string[] GetInfoLines()
	{
		string[] info = new string[2];
		switch( type )
		{
			case Type.CardID:
				info[0] = "CardID:" + cardID;
				break;
			default:
				info[0] = "AnyCard";
				break;
		}
		info[1] = "Overwrite:" + overwrite;

		return info;
	}

	protected override void Awake()
	{
		base.Awake();
	}

	public override void OnActivate( int pinID )
	{
		var player = GetPlayer();

		bool doEquip = false;

		switch( type )
		{
			case Type.CardID:
				// Only the first hand card with the ID is tried, whatever its result, and its card
				// type is not checked here.
				foreach( var card in player.fighter.hand.cards )
				{
					if( card.GetData().id == cardID )
					{
						doEquip = TryEquip( player, card );
						break;
					}
				}
				break;

			case Type.Any:
				foreach( var card in player.fighter.hand.cards )
				{
					if( card.type != BF.Data.Card.Type.Item )
					{
						continue;
					}

					doEquip = TryEquip( player, card );

					if( doEquip )
					{
						break;
					}
				}
				break;
		}

		if( !doEquip )
		{
			ActivateOutputLinks( FlowNode_TryEquip.PIN_NG );
		}
	}

	bool TryEquip( FlowNodePlayer player, Card card )
	{
		//	discardとかで弾く
		var aiPoints = card.GetAIPoints();
		if( aiPoints != null )
		{
			foreach( var p in aiPoints )
			{
				if( p.name.Equals("disableEquipIfDeckIsUnder") )
				{
					if( player.fighter.deck.Count <= p.intParam )
					{
						return false;
					}
				}
				else if( p.name.Equals("disableEquipIfLifeIsUnder") )
				{
					if( player.fighter.life <= p.intParam )
					{
						return false;
					}
				}
			}
		}

		//	より高性能な武器に置き換え
		if( player.fighter.item.cards.Count > 0 )
		{
			// Example with Offense: equipped offense 3 against a new card with offense 3 refuses;
			// a new offense of 4 proceeds.
			var item = player.fighter.item.cards[0];
			switch( overwrite )
			{
				case Overwrite.Offense:
					if( card.param.offense <= item.param.offense )
					{
						return false;
					}
					break;
				default:
					return false;
			}
		}

		//	装備できるか判定
		//	Execを使って判定を行う
		var execType = player.engine.GetCurrentExecType();
		// The first probe passes true for the flag; a missing or non-fatal result keeps
		// equipGritFree true. Otherwise it probes again with false, and only a fatal result then
		// refuses, leaving equipGritFree false for Equip.
		var ng = player.engine.CanEquip( player.fighter, card, true, execType, null );
		bool equipGritFree = ng==null || !ng.IsFatal();
		if( !equipGritFree )
		{	//	気あわせが無視できない場合は、あきらめる
			ng = player.engine.CanEquip( player.fighter, card, equipGritFree, execType, null );
			if( ng != null && ng.IsFatal() )
			{
				return false;
			}
		}

		//	コストを作成
		CancelType cancelType = CancelType.NOP;
		
		// The cost and equip works must both build with a NOP cancel and set up their targets
		// before Equip receives them.
		Engine.EffectWork costEffect = player.engine.CreatePayCostWork( player.fighter, card, BF.Data.Card.Cost.Type.Equip, out cancelType );
		if( cancelType != CancelType.NOP )
		{//	支払えないので無理
			return false;
		}
		if( !FlowNode_FightAI.SetupEffectWork( player, costEffect,
			FlowNode_FightAI.EffectTargetType.Any, Stage.Position.Center, null, null, 0, false, false ) )
		{	//	仕様でコストが存在しないならダメ
			return false;
		}

		//	装備効果を作成
		Engine.EffectWork equipEffect = player.engine.CreateEquipWork( player.fighter, card, out cancelType );
		if( cancelType != CancelType.NOP )
		{	//	負担で発動しないので無理
			return false;
		}
		if( !FlowNode_FightAI.SetupEffectWork( player, equipEffect,
			FlowNode_FightAI.EffectTargetType.Any, Stage.Position.Center, null, null, 0, false, false ) )
		{	//	装備できない（気合があわなければ）
			return false;
		}
		
		//	装備
		player.engine.Equip( player.fighter, card, equipGritFree, costEffect, equipEffect );

		player.Finish();
		return true;
	}
}
