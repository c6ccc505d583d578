/*
 * Drives a card-battle AI built from flow nodes, with the player variables set through
 * FlowNodePlayer.Set and read through Get as the shared state. The start node's StartPlay records
 * a snapshot of the board into named variables and then fires Start. Loop nodes walk card lists,
 * evoked skills, the select-target actions of player.work and their selectable cards. For each
 * element they write its uniqueID or index into a named variable and fire Each, then Completed.
 * Every loop returns at once, without Completed, when player.isFinish becomes true. Static helpers
 * on FlowNode_FightAI fill effect target selections and estimate how much strike an all-out attack
 * can deal after breaking the enemy center.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using BF;

/// <summary>
/// Searches the current battle's defenders for one whose defense sits within A of the attackers'
/// combined offense. Input 100 looks for a defender the attack falls short of by at most A. Input
/// 101 looks for one the attack reaches but exceeds by less than A.
/// </summary>
[FlowNode.NodeType("FightAI/Find/Battle/Defender", 0x7FE5)]
[FlowNode.Pin(100, "LackOffense <= A", FlowNode.PinTypes.Input, 100)]
[FlowNode.Pin(101, "LackDefense <= A", FlowNode.PinTypes.Input, 101)]
[FlowNode.Pin(1, "Found", FlowNode.PinTypes.Output, 1)]
[FlowNode.Pin(2, "NotFound", FlowNode.PinTypes.Output, 2)]
public class FlowNode_FindBattleDefender : FlowNode
{
    /// <summary>
    /// Margin compared against the offense and defense gap. With A at zero or below, neither input
    /// can ever match, because both tests then contradict themselves.
    /// </summary>
    public int A;
    /// <summary>
    /// Name of the player variable that receives the uniqueID of the defender found. It is not
    /// written when nothing is found.
    /// </summary>
    public string getCardVariableName;

    public override string[] GetInfoLines()
    {
        return new string[] { "A:" + this.A, "Dest:" + this.getCardVariableName };
    }

    protected override void Awake()
    {
        base.Awake();
        // A missing name is only logged; the node stays active.
        if (string.IsNullOrEmpty(this.getCardVariableName))
        {
            Dbg.Error("FlowNode_FindBattleDefender no getCardVariableName:" + base.gameObject.name);
        }
    }

    public override void OnActivate(int pinID)
    {
        FlowNodePlayer player = base.GetPlayer();
        // No attack in progress, or a missing side list, means there is nothing to test.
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
                // Offense is computed once for all attackers together and then compared against
                // each defender separately.
                int offense = player.engine.CalcOffense(player.engine.attackState.attackers);
                // Defenders are checked in list order and the first match wins. Example with A =
                // 2000 and offense 5000: a defender with defense 6000 matches on input 100 (5000 <
                // 6000 and 7000 >= 6000). With offense 7000 and defense 6000, input 101 matches
                // (7000 >= 6000 and 7000 < 8000).
                foreach (Card card in player.engine.attackState.defenders)
                {
                    int defense = player.engine.CalcDefense(card);
                    bool match = false;
                    switch (pinID)
                    {
                        case 100:
                            match = (offense < defense) && ((offense + this.A) >= defense);
                            break;

                        case 101:
                            match = (offense >= defense) && (offense < (defense + this.A));
                            break;

                        // Any other input leaves match false for every defender, so the node ends
                        // at NotFound.
                        default:
                            break;
                    }
                    if (match)
                    {
                        player.Set(this.getCardVariableName, card.uniqueID);
                        base.ActivateOutputLinks(1);
                        return;
                    }
                }
                // Reached only when no defender matched.
                base.ActivateOutputLinks(2);
            }
        }
    }
}

/// <summary>
/// Walks one card source chosen by the input pin, storing each card's uniqueID in cardVariableName
/// and firing Each, then Completed. Inputs 2 and 3 walk every monster position of the own or the
/// other fighter, in the order of BF.Stage.monsterPositions.
/// </summary>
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
    /// Shared loop for sources held as a single list. A null list goes straight to Completed. If
    /// the graph reached from Each sets player.isFinish, the loop returns at once and Completed is
    /// not fired.
    /// </summary>
    private void Loop(FlowNodePlayer player, List<Card> list)
    {
        if (list != null)
        {
            // Nodes reached from Each must not add to or remove from this list while it is
            // enumerated, since a List enumerator throws when its list changes.
            foreach (Card card in list)
            {
                // The variable is overwritten on every pass, so after the loop it holds the last
                // card visited.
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

    /// <summary>
    /// Unlisted pin IDs fire no output at all.
    /// </summary>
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
                // Cards are visited position by position. Completed fires once after all
                // positions, not once per position.
                foreach (BF.Stage.Position position in BF.Stage.monsterPositions)
                {
                    List<Card> cards = player.fighter.GetCardList(position).cards;
                    foreach (Card card in cards)
                    {
                        player.Set(this.cardVariableName, card.uniqueID);
                        base.ActivateOutputLinks(100);
                        // Same early exit as in Loop: a finished player ends the walk without
                        // Completed.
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
                // The other fighter, so this input walks the opponent's monsters.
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
                // Inputs 4, 5 and 6 loop over the lists held on the player, in whatever state they
                // are in when this node is activated.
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
                // Loops over whatever list engine.GetAllCards returns.
                this.Loop(player, player.engine.GetAllCards());
                break;
            }
        }
    }
}

/// <summary>
/// Loops over player.evokedSkills, storing the list index rather than a card ID in
/// evokedSkillVariableName on each pass.
/// </summary>
[FlowNode.Pin(100, "Each", FlowNode.PinTypes.Output, 100), FlowNode.NodeType("FightAI/ForEach/EvokedSkill", 65535), FlowNode.Pin(1, "Start", FlowNode.PinTypes.Input, 1), FlowNode.Pin(101, "Completed", FlowNode.PinTypes.Output, 101)]
public class FlowNode_ForEachEvokedSkill : FlowNode
{
    public string evokedSkillVariableName;

    public override string[] GetInfoLines()
    {
        return new string[] { "LoopEvokedSkill:@" + this.evokedSkillVariableName };
    }

    protected override void Awake()
    {
        base.Awake();
        if (string.IsNullOrEmpty(this.evokedSkillVariableName))
        {
            Dbg.Error("FlowNode_ForEachEvokedSkill no evokedSkill:" + base.gameObject.name);
        }
    }

    public override void OnActivate(int pinID)
    {
        // Only input 1 starts the loop; other pins do nothing.
        if (pinID == 1)
        {
            FlowNodePlayer player = base.GetPlayer();
            List<Fighter.EvokedSkill> evokedSkills = player.evokedSkills;
            // A null list goes straight to Completed.
            if (evokedSkills != null)
            {
                for (int i = 0; i < evokedSkills.Count; i++)
                {
                    // Index i only has meaning against this same player.evokedSkills list.
                    player.Set(this.evokedSkillVariableName, i);
                    base.ActivateOutputLinks(100);
                    // A finished player stops the loop without Completed.
                    if (player.isFinish)
                    {
                        return;
                    }
                }
            }
            base.ActivateOutputLinks(101);
        }
    }
}

/// <summary>
/// Loops over the selectable cards of one select-target action of player.work. The action is picked
/// by the index held in selectTargetActionVariableName, such as the index written by
/// FlowNode_ForEachSelectEffectTargets.
/// </summary>
[FlowNode.Pin(1, "Input", FlowNode.PinTypes.Input, 1), FlowNode.Pin(100, "Each", FlowNode.PinTypes.Output, 100), FlowNode.NodeType("FightAI/ForEach/SelectableCard", 65535), FlowNode.Pin(101, "Completed", FlowNode.PinTypes.Output, 101)]
public class FlowNode_ForEachSelectableCard : FlowNode
{
    public string selectTargetActionVariableName;
    public string cardVariableName;

    public override string[] GetInfoLines()
    {
        return new string[] { "SelectTargetAction:@" + this.selectTargetActionVariableName, "LoopCard:@" + this.cardVariableName };
    }

    protected override void Awake()
    {
        base.Awake();
        if (string.IsNullOrEmpty(this.cardVariableName))
        {
            Dbg.Error("FlowNode_ForEachSelectableCard no card:" + base.gameObject.name);
        }
    }

    public override void OnActivate(int pinID)
    {
        if (pinID == 1)
        {
            FlowNodePlayer player = base.GetPlayer();
            // Precondition: whenever the action list exists, the variable must hold a valid index
            // into it, because List indexing throws on an out-of-range value. Example: index 1
            // with a list of two actions reads the second action.
            int intValue = player.Get(this.selectTargetActionVariableName).intValue;
            // A missing work or action list leaves action null, and the node then fires only
            // Completed.
            Engine.SelectTargetAction action = ((player.work == null) || (player.work.selectTargetActions == null)) ? null : player.work.selectTargetActions[intValue];
            if (action != null)
            {
                foreach (Card card in action.selectableCards)
                {
                    // Each pass overwrites the card variable with the next selectable card's
                    // uniqueID.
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
    }
}

/// <summary>
/// On input 8, walks every select-target action of player.work. Each pass receives the action's
/// index and its required count num, and EachSelectTargetAction fires once per action, with
/// Completed at the end.
/// </summary>
[FlowNode.Pin(200, "Completed", FlowNode.PinTypes.Output, 200), FlowNode.Pin(100, "EachSelectTargetAction", FlowNode.PinTypes.Output, 100), FlowNode.Pin(999, "CanNotSelect", FlowNode.PinTypes.Output, 999), FlowNode.Pin(8, "SelectActionAndTargets", FlowNode.PinTypes.Input, 8), FlowNode.NodeType("FightAI/ForEach/SelectEffectTargets", 0xFFA0A0)]
public class FlowNode_ForEachSelectEffectTargets : FlowNode
{
    /// <summary>
    /// Receives the action index, which later nodes such as FlowNode_ForEachSelectableCard use to
    /// find the action again.
    /// </summary>
    public string selectTargetActionVariableName;
    /// <summary>
    /// Receives action.num, the number of targets the action asks for.
    /// </summary>
    public string selectTargetActionSelectNumVariableName;

    protected override void Awake()
    {
        base.Awake();
        if (string.IsNullOrEmpty(this.selectTargetActionVariableName))
        {
            Dbg.Error("FlowNode_ForEachSelectEffectTargets no action:" + base.gameObject.name);
        }
        if (string.IsNullOrEmpty(this.selectTargetActionSelectNumVariableName))
        {
            Dbg.Error("FlowNode_ForEachSelectEffectTargets no selectNum:" + base.gameObject.name);
        }
    }

    /// <summary>
    /// Null work or a null action list skips straight to Completed. Both variables are written
    /// before each Each, so downstream nodes always see a matching index and count. An isFinish
    /// stop returns without Completed.
    /// </summary>
    private void CallEach(FlowNodePlayer player, Engine.EffectWork work)
    {
        if ((work != null) && (work.selectTargetActions != null))
        {
            for (int i = 0; i < work.selectTargetActions.Count; i++)
            {
                Engine.SelectTargetAction action = work.selectTargetActions[i];
                player.Set(this.selectTargetActionVariableName, i);
                player.Set(this.selectTargetActionSelectNumVariableName, action.num);
                base.ActivateOutputLinks(100);
                if (player.isFinish)
                {
                    return;
                }
            }
        }
        base.ActivateOutputLinks(200);
    }

    public override string[] GetInfoLines()
    {
        return new string[] { "LoopSelectTargetAction:@" + this.selectTargetActionVariableName, "LoopSelectTargetActionSelectNum:@" + this.selectTargetActionSelectNumVariableName };
    }

    public override void OnActivate(int pinID)
    {
        FlowNodePlayer player = base.GetPlayer();
        if (pinID == 8)
        {
            this.CallEach(player, player.work);
        }
    }
}

/// <summary>
/// Start node of an AI graph. StartPlay records a snapshot of the board into player variables and
/// fires Start. Its static helpers fill effect targets and estimate an attack rush.
/// </summary>
[FlowNode.NodeType("FightAI/Start", 0xFF4040), FlowNode.Pin(1, "Start", FlowNode.PinTypes.Output, 1)]
public class FlowNode_FightAI : FlowNode
{
    [FlowNode.ShowInInfo]
    public Type type;

    /// <summary>
    /// Counts the attacks a card has left this turn. It starts at 1 if the card is standing. Each
    /// valid MultiAttack skill that has parameters adds its first parameter minus 1, less how often
    /// that skill was already used this turn. Example: a standing card with MultiAttack 3 used once
    /// has 1 + 2 - 1 = 2 left. A rested card without MultiAttack has 0.
    /// </summary>
    public static int GetRestAttackCount(Card card)
    {
        int count = card.state.isStand ? 1 : 0;
        foreach (Skill skill in card.skills)
        {
            // Skills with no data or an empty intParams array are skipped, so intParams[0] is only
            // read when it exists.
            if (skill.isValid && (((skill.data != null) && (skill.data.type == Data.Skill.Type.MultiAttack)) && ((skill.data.intParams != null) && (skill.data.intParams.Length > 0))))
            {
                count += skill.data.intParams[0] - 1;
                List<Fighter.TurnState.UsedSkill> usedSkills = card.fighter.turnState.usedSkills;
                if (usedSkills != null)
                {
                    // Used-skill entries are matched by the skill object itself, not by skill
                    // type.
                    Fighter.TurnState.UsedSkill usedSkill = usedSkills.Find(u => u.skill == skill);
                    if (usedSkill != null)
                    {
                        count -= usedSkill.count;
                    }
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Counts the soul cards in the owner's soul zone that are bound to this card, or returns 0
    /// when the card has no SoulGuard skill. Example: a SoulGuard card with two souls whose
    /// soulMasterUniqueID equals its uniqueID returns 2.
    /// </summary>
    public static int GetSoulGuardCount(Card card)
    {
        if (card.FindSkillOfType(Data.Skill.Type.SoulGuard, true) == null)
        {
            return 0;
        }
        int count = 0;
        foreach (Card soul in card.fighter.soul.cards)
        {
            if (soul.state.soulMasterUniqueID == card.uniqueID)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Prepares a run for one log entry. It stores the AI type and timing on the player, restarts
    /// it and resets each stage card's work. Then it writes the turn data and per-side counts into
    /// variables. The variables are written after Restart and the reset, and Start fires last, so
    /// the graph runs against this snapshot.
    /// </summary>
    public void StartPlay(Log log)
    {
        FlowNodePlayer player = base.GetPlayer();
        FlowNodePlayer.Log("StartPlay type:" + this.type + " logType:" + log.type + " fighterID:" + player.fighter.fighterID + " playTiming:" + log.playTimingType);
        player.currentAIType = this.type;
        player.playTiming = log.playTimingType;
        player.Restart();
        foreach (Stage.Card card in player.stage.cards)
        {
            card.work.Reset();
        }
        player.Set("turnID", player.engine.turnID);
        player.Set("isFirstTurn", player.engine.isFirstTurn ? 1 : 0);
        // Timing is stored as its integer enum value.
        player.Set("playTiming", ((int) log.playTimingType));
        // The player's own ID uses its own fighter with the prefix my. Any other ID uses the other
        // fighter with the prefix enemy.
        foreach (Fighter.ID tid in Fighter.IDs)
        {
            string positionPrefix;
            Fighter fighter = player.fighter;
            string prefix = "my";
            if (tid != player.fighter.fighterID)
            {
                fighter = fighter.GetAnotherFighter();
                prefix = "enemy";
            }
            player.Set(prefix + "Life", fighter.life);
            player.Set(prefix + "GaugeNum", fighter.gauge.Count);
            player.Set(prefix + "HandNum", fighter.hand.Count);
            player.Set(prefix + "ItemNum", fighter.item.Count);
            player.Set(prefix + "CenterNum", fighter.center.Count);
            player.Set(prefix + "LeftNum", fighter.left.Count);
            player.Set(prefix + "RightNum", fighter.right.Count);
            player.Set(prefix + "DeckNum", fighter.deck.Count);
            player.Set(prefix + "DropNum", fighter.drop.Count);
            int monsterNum = 0;
            int monsterSizeSum = 0;
            int monsterOffenseSum = 0;
            foreach (BF.Stage.Position position in BF.Stage.monsterPositions)
            {
                CardList list = fighter.GetCardList(position);
                monsterNum += list.Count;
                // Maxima start at 0, so an empty position reports 0 and no maximum below 0 is
                // stored.
                int offenseMax = 0;
                int defenseMax = 0;
                int strikeMax = 0;
                int sizeSum = 0;
                foreach (Card monster in list.cards)
                {
                    offenseMax = Mathf.Max(offenseMax, monster.param.offense);
                    defenseMax = Mathf.Max(defenseMax, monster.param.defense);
                    strikeMax = Mathf.Max(strikeMax, monster.param.strike);
                    sizeSum += monster.param.size;
                    // Size and offense are also summed across all positions, for the side-wide
                    // totals written after the loop.
                    monsterSizeSum += monster.param.size;
                    monsterOffenseSum += monster.param.offense;
                }
                // Each key is built from the prefix, Monster, the position's enum name and the
                // stat name, for example my + Monster + position + OffenseMax.
                positionPrefix = prefix + "Monster" + position;
                player.Set(positionPrefix + "OffenseMax", offenseMax);
                player.Set(positionPrefix + "DefenseMax", defenseMax);
                player.Set(positionPrefix + "StrikeMax", strikeMax);
                player.Set(positionPrefix + "SizeSum", sizeSum);
                player.Set(positionPrefix + "Num", list.Count);
            }
            player.Set(prefix + "MonsterNum", monsterNum);
            player.Set(prefix + "MonsterSizeSum", monsterSizeSum);
            // Room left under the side's monster size limit. Example: a limit of 3 with monsters
            // of size 1 and 1 gives 1. The value goes negative when the sum exceeds the limit.
            player.Set(prefix + "MonsterSizeMargin", fighter.monsterSizeLimit - monsterSizeSum);
            player.Set(prefix + "MonsterOffenseSum", monsterOffenseSum);
            // Defense of the first item card, or 0 when the side has no item.
            player.Set(prefix + "ItemDefense", (fighter.item.Count <= 0) ? 0 : fighter.item.cards[0].param.defense);
        }
        // When there is no last called monster, this method does not write this key.
        if (player.lastCalledMonster != null)
        {
            player.Set("myLastCalledMonster", player.lastCalledMonster.uniqueID);
        }
        base.ActivateOutputLinks(1);
    }

    /// <summary>
    /// Fills action.selected for each pay-gauge, target or call action of work, using SelectCards.
    /// It returns true without doing anything for null work or a null action list. It returns false
    /// if any action was cancelled, but keeps filling the remaining actions after a cancel. Other
    /// action types are left untouched.
    /// </summary>
    public static bool SetupEffectWork(FlowNodePlayer player, Engine.EffectWork work, EffectTargetType targetType, BF.Stage.Position callPosition, List<int> targetCardIDs, List<int> targetUniqueIDs, int targetCardMinAIPoint, bool targetOnlyBattle, bool limitedIDs)
    {
        bool success = true;
        if ((work == null) || (work.selectTargetActions == null))
        {
            return true;
        }
        foreach (Engine.SelectTargetAction action in work.selectTargetActions)
        {
            bool cancel = false;
            switch (action.type)
            {
                case Engine.SelectTargetAction.Type.PayGauges:
                    // Gauge payment looks at the player's own side, and it ignores the minimum AI
                    // point, the battle-only rule and the limited-IDs rule.
                    action.selected = SelectCards(player, action.selectableCards, action.numType, action.num, player.fighter, targetCardIDs, targetUniqueIDs, 0, false, false, out cancel);
                    break;

                case Engine.SelectTargetAction.Type.TargetCards:
                case Engine.SelectTargetAction.Type.CallCards:
                case Engine.SelectTargetAction.Type.CallCardsAndPositions:
                {
                    // fighter stays null for Any and for unlisted values, which tells SelectCards
                    // not to filter by side.
                    Fighter fighter = null;
                    bool selectNone = false;
                    switch (targetType)
                    {
                        case EffectTargetType.Me:
                            fighter = player.fighter;
                            break;

                        case EffectTargetType.Enemy:
                            fighter = player.fighter.GetAnotherFighter();
                            break;

                        case EffectTargetType.EnemyToDestroy:
                        {
                            fighter = player.fighter.GetAnotherFighter();
                            // Given IDs are used as they are. The ranking built below is stored
                            // into this parameter, so a later EnemyToDestroy action in the same
                            // work reuses the first ranking.
                            if (targetUniqueIDs != null)
                            {
                                break;
                            }
                            List<TargetCard> targets = new List<TargetCard>();
                            // Ranks the enemy's selectable cards that pass the minimum-point and
                            // battle filters by their position AI point.
                            foreach (Card card in action.selectableCards)
                            {
                                if (card.fighter.fighterID != fighter.fighterID)
                                {
                                    continue;
                                }
                                int positionAIPoint = card.GetPositionAIPoint();
                                if (positionAIPoint < targetCardMinAIPoint)
                                {
                                    continue;
                                }
                                if (targetOnlyBattle)
                                {
                                    if (player.engine.attackState == null)
                                    {
                                        continue;
                                    }
                                    bool isAttacker = (player.engine.attackState.attackers != null) && player.engine.attackState.attackers.Contains(card);
                                    bool isDefender = (player.engine.attackState.defenders != null) && player.engine.attackState.defenders.Contains(card);
                                    if (!isAttacker && !isDefender)
                                    {
                                        continue;
                                    }
                                }
                                TargetCard item = new TargetCard {
                                    card = card
                                };
                                targets.Add(item);
                                item.point = positionAIPoint;
                                // During battle timing on the player's own turn, a defender that
                                // lacks SoulGuard or has no soul bound to it gets point -1, which
                                // sorts it after cards with higher points.
                                if (((player.playTiming == Engine.PlayTiming.Type.Battle) && (player.engine.turnFighterID == player.fighter.fighterID)) && ((player.engine.attackState != null) && ((player.engine.attackState.defenders != null) && (player.engine.attackState.defenders.Find(c => c.uniqueID == card.uniqueID) != null))))
                                {
                                    if ((card.FindSkillOfType(Data.Skill.Type.SoulGuard, true) == null) || (fighter.soul.cards.Find(s => s.state.soulMasterUniqueID == card.uniqueID) == null))
                                    {
                                        item.point = -1;
                                    }
                                }
                            }
                            // Sorted by point, highest first. Example: points 5, 4 and -1 keep
                            // that order. List.Sort is not stable, so cards with equal points have
                            // no fixed order.
                            targets.Sort((a, b) => (b.point - a.point));
                            // Only the ordered uniqueIDs are passed on, and SelectCards takes them
                            // in this order.
                            targetUniqueIDs = new List<int>(targets.Count);
                            foreach (TargetCard target in targets)
                            {
                                targetUniqueIDs.Add(target.card.uniqueID);
                            }
                            break;
                        }
                        // None assigns an empty selection and skips SelectCards, so cancel stays
                        // false.
                        case EffectTargetType.None:
                            selectNone = true;
                            action.selected = new List<Engine.SelectTargetAction.Selected>();
                            break;

                        default:
                            break;
                    }
                    if (!selectNone)
                    {
                        action.selected = SelectCards(player, action.selectableCards, action.numType, action.num, fighter, targetCardIDs, targetUniqueIDs, targetCardMinAIPoint, targetOnlyBattle, limitedIDs, out cancel);
                    }
                    // A null selection, which SelectCards returns for null selectables or a num of
                    // 0 or below, is left as null.
                    if (action.selected != null)
                    {
                        foreach (Engine.SelectTargetAction.Selected selected in action.selected)
                        {
                            selected.position = callPosition;
                        }
                    }
                    if (cancel)
                    {
                        success = false;
                    }
                    break;
                }
                default:
                    break;
            }
        }
        return success;
    }

    /// <summary>
    /// Picks up to num cards from selectables in passes. Listed card data IDs come first, then
    /// listed uniqueIDs, then, unless limitedIDs is set, any selectable in list order. Each pass
    /// applies the minimum AI point and battle filters. Every pass except the uniqueID one skips
    /// cards not owned by fighter. Returns null for null selectables or a num of 0 or below.
    /// </summary>
    public static List<Engine.SelectTargetAction.Selected> SelectCards(FlowNodePlayer player, List<Card> selectables, Engine.SelectTargetAction.NumType numType, int num, Fighter fighter, List<int> targetCardIDs, List<int> targetUniqueIDs, int targetCardMinAIPoint, bool targetOnlyBattle, bool limitedIDs, out bool cancel)
    {
        cancel = false;
        if ((selectables == null) || (num <= 0))
        {
            return null;
        }
        List<Engine.SelectTargetAction.Selected> list = new List<Engine.SelectTargetAction.Selected>();
        if (targetCardIDs != null)
        {
            foreach (int cardID in targetCardIDs)
            {
                // num counts down the places still open and is shared by every pass that follows.
                if (num <= 0)
                {
                    break;
                }
                // Find returns the first selectable card with this data ID.
                Card card = selectables.Find(c => c.GetData().id == cardID);
                if (card == null)
                {
                    continue;
                }
                if ((fighter != null) && (card.fighter.fighterID != fighter.fighterID))
                {
                    continue;
                }
                if (card.GetPositionAIPoint() < targetCardMinAIPoint)
                {
                    continue;
                }
                if (targetOnlyBattle)
                {
                    if (player.engine.attackState == null)
                    {
                        continue;
                    }
                    bool isAttacker = (player.engine.attackState.attackers != null) && player.engine.attackState.attackers.Contains(card);
                    bool isDefender = (player.engine.attackState.defenders != null) && player.engine.attackState.defenders.Contains(card);
                    if (!isAttacker && !isDefender)
                    {
                        continue;
                    }
                }
                Engine.SelectTargetAction.Selected item = new Engine.SelectTargetAction.Selected {
                    card = card
                };
                list.Add(item);
                num--;
            }
        }
        if (targetUniqueIDs != null)
        {
            foreach (int uniqueID in targetUniqueIDs)
            {
                if (num <= 0)
                {
                    break;
                }
                // This pass has no side check; the listed uniqueIDs are taken as already chosen.
                Card card = selectables.Find(c => c.uniqueID == uniqueID);
                if (card == null)
                {
                    continue;
                }
                if (card.GetPositionAIPoint() < targetCardMinAIPoint)
                {
                    continue;
                }
                if (targetOnlyBattle)
                {
                    if (player.engine.attackState == null)
                    {
                        continue;
                    }
                    bool isAttacker = (player.engine.attackState.attackers != null) && player.engine.attackState.attackers.Contains(card);
                    bool isDefender = (player.engine.attackState.defenders != null) && player.engine.attackState.defenders.Contains(card);
                    if (!isAttacker && !isDefender)
                    {
                        continue;
                    }
                }
                Engine.SelectTargetAction.Selected item = new Engine.SelectTargetAction.Selected {
                    card = card
                };
                list.Add(item);
                num--;
            }
        }
        // With limitedIDs set, only listed IDs are chosen by the filtered passes. The fill below
        // can still add cards when the count type is not LessEqual.
        if (!limitedIDs)
        {
            foreach (Card card in selectables)
            {
                if (num <= 0)
                {
                    break;
                }
                if ((fighter != null) && (card.fighter.fighterID != fighter.fighterID))
                {
                    continue;
                }
                int positionAIPoint = card.GetPositionAIPoint();
                if (positionAIPoint < targetCardMinAIPoint)
                {
                    continue;
                }
                if (targetOnlyBattle)
                {
                    if (player.engine.attackState == null)
                    {
                        continue;
                    }
                    bool isAttacker = (player.engine.attackState.attackers != null) && player.engine.attackState.attackers.Contains(card);
                    bool isDefender = (player.engine.attackState.defenders != null) && player.engine.attackState.defenders.Contains(card);
                    if (!isAttacker && !isDefender)
                    {
                        continue;
                    }
                }
                Engine.SelectTargetAction.Selected item = new Engine.SelectTargetAction.Selected {
                    card = card
                };
                list.Add(item);
                num--;
            }
        }
        // For any count type other than LessEqual, the selection must be filled. If a side was
        // given and places are still open, cancel is set; then the filters are dropped and
        // fighter's cards are added first, then the rest. Example: num is 2 and only one enemy
        // card passed the filters, so cancel becomes true and the first enemy card in selectables
        // fills the last place. With no side given, a short count is filled without setting
        // cancel.
        if (numType != Engine.SelectTargetAction.NumType.LessEqual)
        {
            if ((fighter != null) && (num > 0))
            {
                cancel = true;
            }
            foreach (Card card in selectables)
            {
                if (num <= 0)
                {
                    break;
                }
                if ((fighter == null) || (card.fighter.fighterID == fighter.fighterID))
                {
                    Engine.SelectTargetAction.Selected item = new Engine.SelectTargetAction.Selected {
                        card = card
                    };
                    list.Add(item);
                    num--;
                }
            }
            foreach (Card card in selectables)
            {
                if (num <= 0)
                {
                    break;
                }
                if ((fighter == null) || (card.fighter.fighterID != fighter.fighterID))
                {
                    Engine.SelectTargetAction.Selected item = new Engine.SelectTargetAction.Selected {
                        card = card
                    };
                    list.Add(item);
                    num--;
                }
            }
        }
        // With LessEqual, the list may hold fewer than num cards, or none.
        return list;
    }

    /// <summary>
    /// Estimates an all-out attack by the turn fighter. Every field card is entered once per
    /// remaining attack. The opponent's center cards are broken first with the best-suited
    /// strikers, and the strike of whatever is left is summed for the flag. The method stops early
    /// with centerAlive set when a center card cannot be broken.
    /// </summary>
    public static FlowNode_FightAI.AttackRush CalcAttackRush(FlowNodePlayer player)
    {
        var context = new AttackRushContext {
            player = player
        };
        FlowNode_FightAI.AttackRush rush = new FlowNode_FightAI.AttackRush {
            centerBreakers = new List<Card>(),
            strikers = new List<Card>()
        };
        // final is shared with the comparers through the context and must be set before the first
        // sort.
        context.final = context.player.engine.phase == Engine.Phase.Final;
        Fighter turnFighter = context.player.engine.turnFighter;
        Fighter anotherFighter = turnFighter.GetAnotherFighter();
        foreach (Card fieldCard in turnFighter.GetFieldCards())
        {
            int restAttackCount = GetRestAttackCount(fieldCard);
            // A card with 0 or fewer remaining attacks adds no entry; a card with two adds two.
            for (int i = 0; i < restAttackCount; i++)
            {
                rush.strikers.Add(fieldCard);
            }
        }
        // With no strikers, the result has centerAlive false, strike 0 and empty lists.
        if (rush.strikers.Count <= 0)
        {
            return rush;
        }
        foreach (Card centerCard in anotherFighter.center.cards)
        {
            var centerContext = new AttackRushCenterContext {
                context = context,
                center = centerCard
            };
            // Sorts in place for this center so that strikers able to attack it come first, which
            // lets the loop below stop at the first one that cannot.
            rush.strikers.Sort(centerContext.CompareStrikerForCenter);
            // Each soul guard soul adds one hit the center needs. Example: a center with two souls
            // needs three strikers whose offense reaches its defense.
            int hitsNeeded = GetSoulGuardCount(centerContext.center) + 1;
            List<Card> breakers = new List<Card>();
            foreach (Card striker in rush.strikers)
            {
                if (hitsNeeded <= 0)
                {
                    break;
                }
                // A non-null result from CanAttack is treated as not allowed.
                if (context.player.engine.CanAttack(striker, centerContext.center, context.final, null) != null)
                {
                    break;
                }
                if (striker.param.offense < centerContext.center.param.defense)
                {
                    break;
                }
                breakers.Add(striker);
                rush.centerBreakers.Add(striker);
                hitsNeeded--;
                // Penetrate breakers count toward strike even though they are spent on the center.
                if (striker.FindSkillOfType(Data.Skill.Type.Penetrate, true) != null)
                {
                    rush.strike += striker.param.strike;
                }
            }
            // The strike returned here holds only the Penetrate amounts gathered so far, and
            // strikers still holds every entry.
            if (hitsNeeded > 0)
            {
                rush.centerAlive = true;
                return rush;
            }
            // List.Remove drops one entry per breaker, so a card entered twice keeps its other
            // attack.
            foreach (Card breaker in breakers)
            {
                rush.strikers.Remove(breaker);
            }
        }
        // Requires the opponent to have at least one flag card, since cards[0] throws on an empty
        // list.
        context.flag = anotherFighter.flag.cards[0];
        // Drops strikers that cannot attack at all.
        rush.strikers.RemoveAll(context.CheckStrikerUnavailable);
        rush.strikers.Sort(context.CompareStrikerForFlag);
        // Every remaining striker is summed. The flag sort only orders the list; it does not
        // exclude strikers that cannot reach the flag.
        foreach (Card c in rush.strikers)
        {
            rush.strike += c.param.strike;
        }
        return rush;
    }

    /// <summary>
    /// Result of CalcAttackRush. centerAlive marks that a center card could not be broken, and
    /// strike holds the summed strike. centerBreakers holds the strikers spent on center cards
    /// across all centers, and strikers holds those left for the flag.
    /// </summary>
    public struct AttackRush
    {
        public bool centerAlive;
        public int strike;
        public List<Card> centerBreakers;
        public List<Card> strikers;
    }

    /// <summary>
    /// Side filter for SetupEffectWork. Me and Enemy each pick a fighter, and EnemyToDestroy also
    /// ranks the enemy targets. None selects nothing, and Any passes no side.
    /// </summary>
    public enum EffectTargetType
    {
        Any,
        Me,
        Enemy,
        EnemyToDestroy,
        None
    }

    /// <summary>
    /// Kind of AI task, held by the start node and copied to the player in StartPlay.
    /// </summary>
    public enum Type
    {
        ChargeAndDraw,
        SelectEvokedAutoSkill,
        PlayTimingAction,
        SelectEffectActionAndTargets,
        MainPhaseAction,
        SelectDropsByMonsterSizeOver,
        PlayTimingCounter,
        AttackPhaseAttack,
        FinalPhaseAttack,
        ConfirmEndAttackPhase,
        ConfirmEndFinalPhase,
        SelectMonsterMove,
        SelectMultiAttack,
        SelectPenetrate,
        SelectCounterAttack,
        FinalPhaseAction,
        SelectSoulGuard
    }

    /// <summary>
    /// Pairs a candidate card with its ranking point while SetupEffectWork sorts targets.
    /// </summary>
    private class TargetCard
    {
        public Card card;
        public int point;
    }

    /// <summary>
    /// State shared by the CalcAttackRush comparers. flag is set only just before the flag sort, so
    /// CompareStrikerForFlag must not run earlier.
    /// </summary>
    private sealed class AttackRushContext
    {
        internal FlowNodePlayer player;
        internal bool final;
        internal Card flag;

        /// <summary>
        /// Used with RemoveAll: a non-null CanAttacker result marks the card as unavailable.
        /// </summary>
        internal bool CheckStrikerUnavailable(Card a)
        {
            return (this.player.engine.CanAttacker(a, this.final, null) != null);
        }

        /// <summary>
        /// Strikers able to attack the flag come first, then strike decides, lowest first. Example:
        /// able strikers with strike 2 and 1 are ordered 1, 2, followed by any that cannot attack.
        /// </summary>
        internal int CompareStrikerForFlag(Card a, Card b)
        {
            bool aCanAttack = this.player.engine.CanAttack(a, this.flag, this.final, null) == null;
            bool bCanAttack = this.player.engine.CanAttack(b, this.flag, this.final, null) == null;
            return ((aCanAttack == bCanAttack) ? (a.param.strike - b.param.strike) : (!aCanAttack ? 1 : -1));
        }
    }

    private sealed class AttackRushCenterContext
    {
        internal FlowNode_FightAI.AttackRushContext context;
        internal Card center;

        /// <summary>
        /// Strikers able to attack the center come first. Next, if a's offense does not reach the
        /// center's defense, or a's defense does not reach the center's offense, the order is by
        /// offense, highest first. Otherwise Penetrate strikers come first, then the order is by
        /// offense, lowest first. The branch is decided by a's stats alone.
        /// </summary>
        internal int CompareStrikerForCenter(Card a, Card b)
        {
            bool aCanAttack = this.context.player.engine.CanAttack(a, this.center, this.context.final, null) == null;
            bool bCanAttack = this.context.player.engine.CanAttack(b, this.center, this.context.final, null) == null;
            if (aCanAttack != bCanAttack)
            {
                return (!aCanAttack ? 1 : -1);
            }
            bool aOutHits = a.param.offense >= this.center.param.defense;
            bool aOutDefends = a.param.defense >= this.center.param.offense;
            if (!aOutHits || !aOutDefends)
            {
                return (b.param.offense - a.param.offense);
            }
            bool aPenetrate = a.FindSkillOfType(Data.Skill.Type.Penetrate, true) != null;
            bool bPenetrate = b.FindSkillOfType(Data.Skill.Type.Penetrate, true) != null;
            return ((aPenetrate == bPenetrate) ? (a.param.offense - b.param.offense) : (!aPenetrate ? 1 : -1));
        }
    }
}
