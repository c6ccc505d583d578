using BF;

[FlowNode.NodeType("FightAI/Find/Battle/Defender", 0x7FE5)]
[FlowNode.Pin(100, "LackOffense <= A", FlowNode.PinTypes.Input, 100)]
[FlowNode.Pin(101, "LackDefense <= A", FlowNode.PinTypes.Input, 101)]
[FlowNode.Pin(1, "Found", FlowNode.PinTypes.Output, 1)]
[FlowNode.Pin(2, "NotFound", FlowNode.PinTypes.Output, 2)]
public class FlowNode_FindBattleDefender : FlowNode
{
    public int A;
    public string getCardVariableName;

    public override string[] GetInfoLines()
    {
        return new string[] { "A:" + this.A, "Dest:" + this.getCardVariableName };
    }

    protected override void Awake()
    {
        base.Awake();
        if (string.IsNullOrEmpty(this.getCardVariableName))
        {
            Dbg.Error("FlowNode_FindBattleDefender no getCardVariableName:" + base.gameObject.name);
        }
    }

    public override void OnActivate(int pinID)
    {
        FlowNodePlayer player = base.GetPlayer();
        // Only an active battle with both attacker and defender lists can produce a match.
        if ((player.engine.attackState == null) || ((player.engine.attackState.attackers == null) || (player.engine.attackState.defenders == null)))
        {
            base.ActivateOutputLinks(2);
        }
        else
        {
            if (player.engine.attackState.defenders.Count <= 0)
            {
                base.ActivateOutputLinks(2);
            }
            else
            {
                // The attackers' combined offense is compared against the defender's defense.
                int offense = player.engine.CalcOffense(player.engine.attackState.attackers);
                foreach (Card card in player.engine.attackState.defenders)
                {
                    int defense = player.engine.CalcDefense(card);
                    bool match = false;
                    switch (pinID)
                    {
                        case 100:
                            // Pin 100 matches when the attack falls short by at most A. Example:
                            // offense 5000, defense 6000, A 1000 is a match.
                            match = (offense < defense) && ((offense + this.A) >= defense);
                            break;

                        case 101:
                            // Pin 101 matches when the attack wins by less than A. Example:
                            // offense 6000, defense 5500, A 1000 is a match.
                            match = (offense >= defense) && (offense < (defense + this.A));
                            break;

                        default:
                            break;
                    }
                    if (match)
                    {
                        // The unique ID of the card that matched is stored under the destination
                        // name. The Found pin fires only once.
                        player.Set(this.getCardVariableName, card.uniqueID);
                        base.ActivateOutputLinks(1);
                        return;
                    }
                }
                base.ActivateOutputLinks(2);
            }
        }
    }
}
