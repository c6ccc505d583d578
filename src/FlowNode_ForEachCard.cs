using System.Collections.Generic;
using BF;

[FlowNode.Pin(4, "attackers", FlowNode.PinTypes.Input, 4), FlowNode.Pin(40, "allCards", FlowNode.PinTypes.Input, 40), FlowNode.Pin(6, "soulGuardSouls", FlowNode.PinTypes.Input, 6), FlowNode.Pin(5, "movableMonsters", FlowNode.PinTypes.Input, 5), FlowNode.NodeType("FightAI/ForEach/Card", 65535), FlowNode.Pin(3, "enemyFieldMonsters", FlowNode.PinTypes.Input, 3), FlowNode.Pin(1, "myHands", FlowNode.PinTypes.Input, 1), FlowNode.Pin(2, "myFieldMonsters", FlowNode.PinTypes.Input, 2), FlowNode.Pin(100, "Each", FlowNode.PinTypes.Output, 100), FlowNode.Pin(101, "Completed", FlowNode.PinTypes.Output, 101)]
public class FlowNode_ForEachCard : FlowNode
{
    public string cardVariableName;

    public override string[] GetInfoLines()
    {
        return new string[] { "LoopCard:@" + this.cardVariableName };
    }

    protected override void Awake()
    {
        base.Awake();
        if (string.IsNullOrEmpty(this.cardVariableName))
        {
            Dbg.Error("FlowNode_ForEachCard no card:" + base.gameObject.name);
        }
    }

    /// <summary>
    /// A null list goes straight to Completed. The loop stops quietly with no Completed if the
    /// player finishes during an Each call.
    /// </summary>
    private void Loop(FlowNodePlayer player, List<Card> list)
    {
        if (list != null)
        {
            foreach (Card card in list)
            {
                player.Set(this.cardVariableName, card.uniqueID);
                base.ActivateOutputLinks(100);
                if (player.isFinish)
                {
                    return;
                }
            }
        }
        base.ActivateOutputLinks(101);
    }

    public override void OnActivate(int pinID)
    {
        switch (pinID)
        {
            case 1:
            {
                FlowNodePlayer player = base.GetPlayer();
                this.Loop(player, player.fighter.GetCardList(BF.Stage.Position.Hand).cards);
                break;
            }
            case 2:
            {
                FlowNodePlayer player = base.GetPlayer();
                // Field monsters are walked position by position in the order of the monster
                // position list, not as one flat list.
                foreach (BF.Stage.Position position in BF.Stage.monsterPositions)
                {
                    List<Card> cards = player.fighter.GetCardList(position).cards;
                    foreach (Card card in cards)
                    {
                        player.Set(this.cardVariableName, card.uniqueID);
                        base.ActivateOutputLinks(100);
                        if (player.isFinish)
                        {
                            return;
                        }
                    }
                }
                base.ActivateOutputLinks(101);
                break;
            }
            case 3:
            {
                FlowNodePlayer player = base.GetPlayer();
                Fighter fighter = player.fighter.GetAnotherFighter();
                foreach (BF.Stage.Position position in BF.Stage.monsterPositions)
                {
                    List<Card> cards = fighter.GetCardList(position).cards;
                    foreach (Card card in cards)
                    {
                        player.Set(this.cardVariableName, card.uniqueID);
                        base.ActivateOutputLinks(100);
                        if (player.isFinish)
                        {
                            return;
                        }
                    }
                }
                base.ActivateOutputLinks(101);
                break;
            }
            case 4:
            {
                FlowNodePlayer player = base.GetPlayer();
                this.Loop(player, player.attackers);
                break;
            }
            case 5:
            {
                FlowNodePlayer player = base.GetPlayer();
                this.Loop(player, player.movableMonsters);
                break;
            }
            case 6:
            {
                FlowNodePlayer player = base.GetPlayer();
                this.Loop(player, player.souls);
                break;
            }
            case 40:
            {
                FlowNodePlayer player = base.GetPlayer();
                this.Loop(player, player.engine.GetAllCards());
                break;
            }
        }
    }
}
