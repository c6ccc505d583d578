/*
 * Has the engine charge one card from the player's hand and draw, using either the first hand card
 * with a given card ID or simply the first hand card; success finishes the player, otherwise the
 * NG pin fires.
 */
using BF;

[FlowNode.NodeType("FightAI/Action/Try/ChargeAndDraw", 16728128)]
[FlowNode.Pin(FlowNode_TryChargeAndDraw.PIN_INPUT, "Input", FlowNode.PinTypes.Input, FlowNode_TryChargeAndDraw.PIN_INPUT)]
[FlowNode.Pin(FlowNode_TryChargeAndDraw.PIN_NG, "NG", FlowNode.PinTypes.Output, FlowNode_TryChargeAndDraw.PIN_NG)]
public class FlowNode_TryChargeAndDraw : FlowNode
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

	public override string[] GetInfoLines()
	{
		string[] info = null;

		switch( type )
		{
			case Type.CardID:
				info = new string[]
				{
					"CardID:" + cardID,
				};
			break;
			default:
				info = new string[]
				{
					"Any",
				};
			break;
		}

		return info;
	}

	protected override void Awake()
	{
		base.Awake();
	}

	public override void OnActivate( int pinID )
	{
		var player = GetPlayer();

		// The node refuses before touching the hand, so charging only happens with at least two
		// cards in the deck.
		if( player.fighter.deck.Count <= 1 )
		{
			ActivateOutputLinks( FlowNode_TryChargeAndDraw.PIN_NG );
			return;
		}

		bool doCharge = false;

		switch( type )
		{
			case Type.CardID:
				if( player.fighter.hand.Count > 0 )
				{
					// Only the first hand card whose data ID matches is charged; if none matches,
					// doCharge stays false and NG fires.
					foreach( var card in player.fighter.hand.cards )
					{
						if( card.GetData().id == cardID )
						{
							player.engine.ChargeAndDraw( card );
							player.Finish();
							doCharge = true;
							break;
						}
					}
				}
				break;

			case Type.Any:
				if( player.fighter.hand.Count > 0 )
				{
					player.engine.ChargeAndDraw( player.fighter.hand.cards[0] );
					player.Finish();
					doCharge = true;
				}
				break;
		}

		if( !doCharge )
		{
			ActivateOutputLinks( FlowNode_TryChargeAndDraw.PIN_NG );
		}
	}
}
