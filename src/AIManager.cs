/*
 * Makes the decisions for a computer-controlled fighter during a fight. Each public entry point
 * first looks for a FlowNode_FightAI of the matching type among the nodes that Load found in an AI
 * prefab. If one exists, the entry point sets isBusy, resets the player, hands it the context and
 * starts the node; OnFinishFlowNode clears isBusy when it ends. Otherwise built-in default logic
 * picks a move and reports it back to the Engine. Defaults score hand cards with CalcCardPoint and
 * pick through the weighted RandomSelect, and engine-built effect works get their targets filled
 * by SetupEffectWork before being passed to Cast, Launch or Call.
 */
using UnityEngine;
using System.Collections.Generic;
using BF;
using Effect = BF.Data.Effect;

public class AIManager : MonoBehaviour {
    /// <summary>
    /// Both are assigned by Setup, and every default branch reads them. Setup must run before Load,
    /// because Load copies me into the flow player.
    /// </summary>
    Engine engine;
    Fighter me;
    /// <summary>
    /// Set to true just before a flow node starts. Only OnFinishFlowNode sets it back to false, so
    /// it stays true for the whole time a node is playing.
    /// </summary>
    public bool isBusy { get; private set; }

    /// <summary>
    /// Registered as the finish callback in Load. It ignores which player finished and clears the
    /// busy flag.
    /// </summary>
    public void OnFinishFlowNode(FlowNodePlayer player) {
        isBusy = false;
    }

    public void Setup(Engine engine, Fighter fighter) {
        this.engine = engine;
        me = fighter;
    }

    /// <summary>
    /// Both stay null until Load succeeds. With flowAIs null, GetFlowNode returns null and every
    /// entry point runs its default logic without logging the "DefaultAI!" error.
    /// </summary>
    private FlowNodePlayer player;
    private FlowNode_FightAI[] flowAIs;

    /// <summary>
    /// Builds the asset path from dataName. For example, dataName "X" becomes "AI/AI_X.prefab". The
    /// fight object is the player's parent and OnFinishFlowNode is its finish callback.
    /// </summary>
    public void Load(Fight fight, string dataName, Fight.COMLevel level) {
        string fileName = "AI_" + dataName;

        this.player = FlowNodePlayer.CreateABAsset("AI/" + fileName + ".prefab",
                    fight, fight.gameObject, null, OnFinishFlowNode);
        // If the asset can't be created, the method returns with flowAIs unchanged. After a first
        // failed load, that leaves every decision to the default logic.
        if (this.player == null) {
            return;
        }
        this.player.fighter = this.me;
        this.player.comLevel = level;
        // Passing true also collects nodes on inactive child objects, so a node is usable even
        // when its object is switched off.
        this.flowAIs = this.player.gameObject.GetComponentsInChildren<FlowNode_FightAI>(true);
    }

    /// <summary>
    /// Linear search that returns the first node whose type matches. Any later node of the same
    /// type is never reached.
    /// </summary>
    private FlowNode_FightAI GetFlowNode(FlowNode_FightAI.Type type) {
        if (this.flowAIs == null) {
            return null;
        }
        foreach (FlowNode_FightAI ai in this.flowAIs) {
            if (ai.type == type) {
                return ai;
            }
        }
        return null;
    }

    /// <summary>
    /// Chooses which hand card to charge before drawing, or passes null to charge nothing. A
    /// matching flow node takes over when present.
    /// </summary>
    public void ChargeAndDraw(BF.Log log) {
        FlowNode_FightAI flowAI = GetFlowNode(FlowNode_FightAI.Type.ChargeAndDraw);
        if (flowAI != null) {
            this.isBusy = true;
            this.player.ResetVariables();
            flowAI.StartPlay(log);
            return;
        }

        // A non-null flowAIs means a prefab loaded but has no node of this type. The error is
        // logged and the default logic runs anyway.
        if (this.flowAIs != null) {
            Dbg.Error("DefaultAI!");
        }

        List<Card> handCards = me.hand.cards;

        // With one card or none left in the deck, no card is charged.
        if (me.deck.Count <= 1) {
            engine.ChargeAndDraw(null);
            return;
        }

        // Counts distinct dataIDs in hand. For example, hand IDs {5, 5, 7, 9} give distinctIDs = 3.
        int distinctIDs = 0;
        for (int i = 0; i < handCards.Count; i++) {
            bool firstOfID = true;
            int dataID = handCards[i].dataID;
            for (int j = 0; j < i; j++) {
                if (dataID == handCards[j].dataID) {
                    firstOfID = false;
                    break;
                }
            }
            if (firstOfID) {
                distinctIDs++;
            }
        }
        bool noCallableCard = false;
        bool hasFieldMonster = false;
        // hasFieldMonster is set when any of my monster positions holds a card.
        foreach (Stage.Position pos in Stage.monsterPositions) {
            if (me.GetCardList(pos).Count > 0) {
                hasFieldMonster = true;
                break;
            }
        }
        // With an empty field, firstCallableID keeps the first hand card that can be called so it
        // is never charged away. If none can be called, noCallableCard is set and the random skip
        // below is not allowed.
        int firstCallableID = -1;
        if (!hasFieldMonster) {
            foreach (Card card in handCards) {
                // A null result from CanCall means nothing prevents the call, so this card counts
                // as callable.
                if (engine.CanCall(me, card, false, Stage.Position.Free, ExecType.MainPhaseAction, true) == null) {
                    firstCallableID = card.uniqueID;
                    break;
                }
            }
            if (firstCallableID < 0) {
                noCallableCard = true;
            }
        }
        if (!noCallableCard) {
            // Skips charging when the hand holds at least three distinct IDs and
            // engine.rnd.Exec(0, 10) returns 0 or less. This random skip only applies when a
            // monster is on the field or some hand card is callable.
            if (distinctIDs >= 3 && engine.rnd.Exec(0, 10) <= 0) {
                engine.ChargeAndDraw(null);
                return;
            }
        }

        // points holds each hand card's score. weights is 0 for the protected callable card and 1
        // for all others, so the protected card can never be drawn.
        int[] points = new int[handCards.Count];
        int[] weights = new int[handCards.Count];
        int maxValue = 0;
        int minValue = 0;

        for (int k = 0; k < handCards.Count; k++) {
            points[k] = this.CalcCardPoint(handCards[k].uniqueID);
            // The first card seeds both the maximum and the minimum. This keeps the range correct
            // even when every point is negative.
            maxValue = k == 0 ? points[k] : Mathf.Max(points[k], maxValue);
            minValue = k == 0 ? points[k] : Mathf.Min(points[k], minValue);
            weights[k] = ((handCards[k].uniqueID == firstCallableID) ? 0 : 1);
        }
        // reverse=true makes low-scoring cards likelier to be charged. For example, points {100,
        // 400, 700} give weights 701, 401 and 101. If the only card is the protected one, every
        // weight is 0, -1 comes back, and null is charged.
        int chargeIndex = this.RandomSelect(points, maxValue, minValue, weights, true);
        engine.ChargeAndDraw(chargeIndex < 0 ? null : handCards[chargeIndex]);
    }

    /// <summary>
    /// Weighted random pick over indices. The forward weight is points[i]-pointMin+1, so the lowest
    /// score still gets weight 1; the reverse weight is pointMax-(points[i]-pointMin)+1. Each
    /// weight is multiplied by selectables[i] when that array is given. Example, forward: points
    /// {2, 5} with min 2 give weights 1 and 4, total 5. An offset of 0 picks index 0, and an offset
    /// of 1 to 4 picks index 1.
    /// </summary>
    private int RandomSelect(int[] points, int pointMax, int pointMin, int[] selectables, bool reverse) {
        int total = 0;
        for (int i = 0; i < points.Length; i++) {
            int weight = 0;
            if (reverse) {
                weight = pointMax - (points[i] - pointMin) + 1;
            }
            else {
                weight = points[i] - pointMin + 1;
            }
            if (selectables != null) {
                weight *= selectables[i];
            }
            total += weight;
        }
        // When every weight is 0 (no selectable entry), nothing can be chosen and -1 signals that
        // to the caller.
        if (total <= 0) {
            return -1;
        }
        // The same weights are computed a second time below. The offset is reduced by each weight
        // until it falls inside one.
        int offset = this.engine.rnd.Exec(0, total);
        for (int j = 0; j < points.Length; j++) {
            int weight = 0;
            if (reverse) {
                weight = pointMax - (points[j] - pointMin) + 1;
            }
            else {
                weight = points[j] - pointMin + 1;
            }
            if (selectables != null) {
                weight *= selectables[j];
            }
            if (offset < weight) {
                return j;
            }
            offset -= weight;
        }
        // Reached only when the offset is not below total, so no index absorbed it.
        return -1;
    }

    /// <summary>
    /// Returns a penalty of 500 for each unit the fighter is short on three cost requirements:
    /// gauge count, life and deck count. Other effect types add nothing. For example, a cost that
    /// needs 3 gauges with 1 in the gauge gives -1000. A missing cost gives 0.
    /// </summary>
    private int CheckCost(Card card, BF.Data.Card.Cost.Type type) {
        int point = 0;
        BF.Data.Card.Cost cost = card.GetCost(type);
        if (cost == null || cost.data == null || cost.data.effects == null) {
            return point;
        }

        foreach (Effect effect in cost.data.effects) {
            switch (effect.type) {
            case Effect.Type.SelectPayGaugesN: {
                    int shortage = effect.intParam - this.me.gauge.Count;
                    if (shortage > 0) {
                        point -= shortage * 500;
                    }
                    break;
                }
            case Effect.Type.FighterLifeGreaterEqualN: {
                    int shortage = effect.intParam - this.me.life;
                    if (shortage > 0) {
                        point -= shortage * 500;
                    }
                    break;
                }
            case Effect.Type.SoulInFromDeckN: {
                    int shortage = effect.intParam - this.me.deck.Count;
                    if (shortage > 0) {
                        point -= shortage * 500;
                    }
                    break;
                }
            default:
                break;
            }
        }
        return point;
    }

    /// <summary>
    /// Scores a card for charging and calling. Monster example: offense 5000, defense 1000, strike
    /// 1, size 1, my center empty, enemy center occupied. That gives 5000 + 1000*4 + 1*500 - 1*500
    /// = 9000, plus the call-cost penalty. Spells of type Special use offense + strike*500 +
    /// cast-cost penalty. Every other card type scores 0.
    /// </summary>
    private int CalcCardPoint(int uniqueID) {
        bool myCenterEmpty = this.me.center.Count <= 0;
        bool enemyCenterEmpty = this.engine.GetFighter(this.me.anotherFighterID).center.Count <= 0;
        int point = 0;
        Card card = this.engine.GetCard(uniqueID);
        switch (card.type) {
        case BF.Data.Card.Type.Monster: {
                // Offense counts four times when my center is held and defense counts four times
                // when it is empty. Only one of the two stats is ever boosted.
                if (!myCenterEmpty) {
                    point += card.param.offense * 4;
                }
                else {
                    point += card.param.offense;
                }
                if (myCenterEmpty) {
                    point += card.param.defense * 4;
                }
                else {
                    point += card.param.defense;
                }
                // Strike is worth 1000 per point against an empty enemy center and 500 otherwise.
                if (enemyCenterEmpty) {
                    point += card.param.strike * 1000;
                }
                else {
                    point += card.param.strike * 500;
                }
                int size = card.param.size;
                // Each point of size costs 500, so larger monsters score lower.
                point -= size * 500;
                point += this.CheckCost(card, BF.Data.Card.Cost.Type.Call);
                break;
            }
        case BF.Data.Card.Type.Special:
            point += card.param.offense;
            point += card.param.strike * 500;
            point += this.CheckCost(card, BF.Data.Card.Cost.Type.Cast);
            break;

        default:
            break;
        }
        return point;
    }

    /// <summary>
    /// Fills a gauge payment. It takes cards owned by the other fighter first, in list order, then
    /// my own cards, until cost is covered. It returns null when cost is 0 or less or selectables
    /// is null. The list may hold fewer than cost entries when cards run out, and it also stops at
    /// the first null entry.
    /// </summary>
    private List<Engine.SelectTargetAction.Selected> SelectGaugeCosts(List<Card> selectables, int cost) {
        if (cost <= 0 || selectables == null) {
            return null;
        }
        List<Engine.SelectTargetAction.Selected> result = new List<Engine.SelectTargetAction.Selected>();
        List<Card> enemyCards = selectables.FindAll((Card c) => c.fighter != me);
        while (cost > 0) {
            if (enemyCards == null || enemyCards.Count <= 0) {
                break;
            }
            Card card = enemyCards[0];
            enemyCards.RemoveAt(0);
            if (card == null) {
                break;
            }

            Engine.SelectTargetAction.Selected selected = new Engine.SelectTargetAction.Selected();
            selected.card = card;
            result.Add(selected);
            cost--;
        }
        List<Card> myCards = selectables.FindAll((Card c) => c.fighter == this.me);
        while (cost > 0) {
            if (myCards == null || myCards.Count <= 0) {
                break;
            }
            Card card = myCards[0];
            myCards.RemoveAt(0);
            if (card == null) {
                break;
            }
            Engine.SelectTargetAction.Selected selected = new Engine.SelectTargetAction.Selected();
            selected.card = card;
            result.Add(selected);
            cost--;
        }
        return result;
    }

    /// <summary>
    /// By default, launches the first evoked skill whose usage is Auto. If none exists, the
    /// play-timing step is ended.
    /// </summary>
    public void SelectEvokedAutoSkill(BF.Log log, BF.Engine.PlayTiming.Type playTiming) {
        FlowNode_FightAI flowAI = GetFlowNode(FlowNode_FightAI.Type.SelectEvokedAutoSkill);
        if (flowAI != null) {
            this.isBusy = true;
            this.player.ResetVariables();
            // The flow node receives the current evoked-skill list to choose from.
            this.player.evokedSkills = me.evokedSkills;
            flowAI.StartPlay(log);
            return;
        }

        if (this.flowAIs != null) {
            Dbg.Error("DefaultAI!");
        }

        foreach (Fighter.EvokedSkill evokedSkill in this.me.evokedSkills) {
            if (evokedSkill.skill.data.usage == BF.Data.Skill.Usage.Auto) {
                BF.Engine.CancelType type;
                BF.Engine.EffectWork work = CreateSkillWork(evokedSkill, out type);
                this.engine.Launch(this.me, evokedSkill, work);
                return;
            }
        }
        this.engine.EndPlayTimingStep(this.me);
    }

    public void PlayTimingAction(BF.Log log, BF.Engine.PlayTiming.Type playTiming) {
        // On my own turn, the main and final phases go to MainPhaseAction and FinalPhaseAction,
        // which have their own flow node types. All other timings use the PlayTimingAction node or
        // the default skill use.
        if (playTiming == BF.Engine.PlayTiming.Type.MainPhase && this.engine.turnFighterID == this.me.fighterID) {
            this.MainPhaseAction(log);
            return;
        }
        if (playTiming == BF.Engine.PlayTiming.Type.FinalPhase && this.engine.turnFighterID == this.me.fighterID) {
            this.FinalPhaseAction(log);
            return;
        }

        FlowNode_FightAI flowAI = GetFlowNode(FlowNode_FightAI.Type.PlayTimingAction);
        if (flowAI != null) {
            this.isBusy = true;
            this.player.ResetVariables();
            this.player.evokedSkills = me.evokedSkills;
            flowAI.StartPlay(log);
            return;
        }

        if (this.flowAIs != null) {
            Dbg.Error("DefaultAI!");
        }

        if (this.UseSomeEvokedSkill(log, playTiming)) {
            return;
        }
        this.engine.EndPlayTimingStep(this.me);
    }

    /// <summary>
    /// The first resolve effect that selects or refines cards decides the answer. It returns true
    /// if any refine list, built with RefineCards from the skill owner's side, contains one of
    /// targets, and false otherwise. Null refine lists are skipped. A skill with no such effect
    /// returns true.
    /// </summary>
    private bool CanEffectTarget(BF.Fighter.EvokedSkill evokedSkill, List<Card> targets) {
        foreach (Effect effect in evokedSkill.skill.data.resolveEffects) {
            switch (effect.type) {
            case Effect.Type.SelectCardN:
            case Effect.Type.SelectCardGreaterEqualN:
            case Effect.Type.SelectCardLessEqualN:
            case Effect.Type.RefineCardsTarget:
                foreach (BF.Data.CardRefineContainer refine in effect.refines) {
                    List<Card> list = engine.RefineCards(evokedSkill.skill.owner, refine.data);
                    if (list == null) {
                        continue;
                    }
                    foreach (Card card in targets) {
                        if (list.Contains(card)) {
                            return true;
                        }
                    }
                }
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Decides whether a skill is worth using now. Boost values add up across effects, while DrawN
    /// and ChargeFromDeckN keep the last value seen. A skill with no resolve effects is never worth
    /// using.
    /// </summary>
    private bool IsWorthUsing(BF.Log log, BF.Engine.PlayTiming.Type playTiming, BF.Fighter.EvokedSkill evokedSkill) {
        int boostOffense = 0;
        int boostDefense = 0;
        int boostStrike = 0;
        bool invalidateAttack = false;
        int drawN = 0;
        int chargeN = 0;
        if (evokedSkill.skill.data.resolveEffects == null) {
            return false;
        }
        foreach (Effect effect in evokedSkill.skill.data.resolveEffects) {
            switch (effect.type) {
            case Effect.Type.BoostOffense: boostOffense += effect.intParam; break;
            case Effect.Type.BoostDefense: boostDefense += effect.intParam; break;
            case Effect.Type.BoostStrike: boostStrike += effect.intParam; break;
            case Effect.Type.InvalidateAttack: invalidateAttack = true; break;
            case Effect.Type.DrawN: drawN = effect.intParam; break;
            case Effect.Type.ChargeFromDeckN: chargeN = effect.intParam; break;
            default: break;
            }
        }
        switch (playTiming) {
        case BF.Engine.PlayTiming.Type.Battle: {
                Engine.AttackState attackState = engine.attackState;
                if (engine.turnFighterID != me.fighterID) {
                    if (CanEffectTarget(evokedSkill, attackState.defenders)) {
                        if (boostDefense > 0) {
                            int offense = engine.CalcOffense(attackState.attackers);
                            foreach (Card card in attackState.defenders) {
                                int defense = engine.CalcDefense(card);
                                if (offense > defense && offense < defense + boostDefense) {
                                    return true;
                                }
                            }
                        }
                        if (invalidateAttack) {
                            return true;
                        }
                    }
                } else if (this.CanEffectTarget(evokedSkill, attackState.attackers)) {
                    // Attacking case. Example: offense 3000 against defense 4000 with an offense
                    // boost of 1000 reaches 4000 >= 4000, so the boost is worth using.
                    int offense = engine.CalcOffense(attackState.attackers);
                    if (boostOffense > 0) {
                        foreach (Card card in attackState.defenders) {
                            int defense = engine.CalcDefense(card);
                            if (offense < defense && offense + boostOffense >= defense) {
                                return true;
                            }
                        }
                    }
                    if (boostStrike > 0) {
                        foreach (Card card in attackState.defenders) {
                            int defense = engine.CalcDefense(card);
                            // A strike boost is worth using only when the attack already beats the
                            // defender and the defender's card is at the Item or Flag position.
                            if (offense >= defense && (card.state.position == Stage.Position.Item || card.state.position == Stage.Position.Flag)) {
                                return true;
                            }
                        }
                    }
                }
                break;
            }

        default:
            // Outside battle, draw effects are wanted while the hand holds fewer than 3 cards, and
            // charge effects while the gauge holds fewer than 3.
            if (drawN > 0 && me.hand.Count < 3) {
                return true;
            }
            if (chargeN > 0 && me.gauge.Count < 3) {
                return true;
            }
            break;
        }
        return false;
    }

    /// <summary>
    /// Uses the first evoked skill that has data, passes IsWorthUsing, passes the engine's usage
    /// check, and whose works are built with a NOP cancel type. It returns true once the skill has
    /// been cast or launched.
    /// </summary>
    private bool UseSomeEvokedSkill(BF.Log log, BF.Engine.PlayTiming.Type playTiming) {
        foreach (Fighter.EvokedSkill evokedSkill in this.me.evokedSkills) {
            if (evokedSkill.skill == null || evokedSkill.skill.data == null) {
                continue;
            }

            if (!IsWorthUsing(log, playTiming, evokedSkill)) {
                continue;
            }

            switch (evokedSkill.skill.data.usage) {
            case BF.Data.Skill.Usage.Cast:
            case BF.Data.Skill.Usage.CounterCast:
                // A null result means the cast is allowed. The cost work is built first, and a
                // non-NOP cancel on either work skips this skill.
                if (this.engine.CanCast(this.me, evokedSkill) == null) {
                    BF.Engine.CancelType type;
                    BF.Engine.EffectWork costWork = this.CreatePayCostsWork(evokedSkill.card, BF.Data.Card.Cost.Type.Cast, out type);
                    if (type != BF.Engine.CancelType.NOP) {
                        // break leaves only the switch, so the loop goes on to the next evoked
                        // skill.
                        break;
                    }
                    BF.Engine.EffectWork skillWork = CreateSkillWork(evokedSkill, out type);
                    if (type != BF.Engine.CancelType.NOP) {
                        break;
                    }
                    this.engine.Cast(this.me, evokedSkill, costWork, skillWork);
                    return true;
                }
                break;

            case BF.Data.Skill.Usage.Launch:
            case BF.Data.Skill.Usage.CounterLaunch:
                if (this.engine.CanLaunch(this.me, evokedSkill) == null) {
                    BF.Engine.CancelType type;
                    BF.Engine.EffectWork work = CreateSkillWork(evokedSkill, out type);
                    if (type != BF.Engine.CancelType.NOP) {
                        break;
                    }
                    this.engine.Launch(this.me, evokedSkill, work);
                    return true;
                }
                break;
            }
        }
        return false;
    }

    /// <summary>
    /// Fills action.selected with up to min(num, selectable count) picks. plus comes from the first
    /// listed resolve effect. It is +1 for effects that help the target, -1 for effects that harm
    /// it, and the sign of intParam for boosts. With plus at 0 the picks are random; otherwise
    /// cards are ranked.
    /// </summary>
    private void SelectTargetCards(BF.Engine.SelectTargetAction action, BF.Engine.EffectWork work) {
        int selectNum = action.num;
        selectNum = Mathf.Min(selectNum, action.selectableCards.Count);
        int plus = 0;
        if (work.skill != null && work.skill.data != null) {
            foreach (Effect effect in work.skill.data.resolveEffects) {
                switch (effect.type) {
                case Effect.Type.DisableDestroyByCardEffect:
                case Effect.Type.AddSkill:
                case Effect.Type.CallOnMeWithNoCost:
                    plus = 1;
                    break;
                case Effect.Type.BoostOffense:
                case Effect.Type.BoostDefense:
                case Effect.Type.BoostStrike:
                    plus = effect.intParam > 0 ? 1 : -1;
                    break;
                case Effect.Type.Destroy:
                case Effect.Type.Drop:
                case Effect.Type.SoulIn:
                    plus = -1;
                    break;
                default:
                    break;
                }
                // Stops at the first effect that sets a direction, so later effects are ignored.
                if (plus != 0) {
                    break;
                }
            }
        }

        // Any earlier selection is replaced by a new list.
        action.selected = new List<Engine.SelectTargetAction.Selected>();

        if (plus == 0) {
            // 足し引き無し
            List<Card> candidates = new List<Card>();
            candidates.AddRange(action.selectableCards);
            for (int j = 0; j < selectNum; j++) {
                if (candidates.Count <= 0) {
                    break;
                }
                Stage.Position position = Stage.Position.Free;
                bool noPosition = false;
                // Call-with-position actions take the first empty monster position on my field.
                // When every position is filled, picking stops.
                if (action.type == Engine.SelectTargetAction.Type.CallCardsAndPositions) {
                    foreach (Stage.Position monsterPosition in Stage.monsterPositions) {
                        if (me.GetCardList(monsterPosition).Count <= 0) {
                            position = monsterPosition;
                            break;
                        }
                    }
                    if (position == Stage.Position.Free) {
                        noPosition = true;
                    }
                }
                if (noPosition) {
                    break;
                }
                Engine.SelectTargetAction.Selected selected = new Engine.SelectTargetAction.Selected();
                // This uses UnityEngine.Random, not engine.rnd. Removing the chosen card keeps it
                // from being picked twice.
                int index = UnityEngine.Random.Range(0, candidates.Count);
                selected.card = candidates[index];
                selected.position = position;
                // The buddy flag is set only for my own buddy monster while my buddy call has not
                // been done.
                selected.buddy = !this.me.buddyCallDone && selected.card.fighter.fighterID == this.me.fighterID && selected.card.isBuddyMonster;
                action.selected.Add(selected);
                candidates.RemoveAt(index);
            }
        }
        else {
            // 足し引きある
            List<SelectableCard> ranked = new List<SelectableCard>(action.selectableCards.Count);

            for (int k = 0; k < action.selectableCards.Count; k++) {
                Card card = action.selectableCards[k];
                SelectableCard selectableCard = new SelectableCard();
                selectableCard.card = card;
                // Example with plus -1 (Destroy): an opponent card with offense 3000, defense 2000
                // and strike 1 scores 6000, becomes -6000, then 6000. The same card of mine ends
                // at -6000, so the opponent's strongest cards rank first.
                selectableCard.point = card.param.offense + card.param.defense + card.param.strike * 1000;
                // 強化値がマイナスでも
                // 対象が自分なら足し算
                // 対象が相手なら引き算
                if (card.fighter.fighterID != me.fighterID) {
                    selectableCard.point *= -1;
                }
                selectableCard.point *= plus;
                ranked.Add(selectableCard);
            }

            // Sorts in descending order of point, so ranked[0] is the preferred target.
            ranked.Sort((SelectableCard a, SelectableCard b) => {
                return b.point - a.point;
            });
            for (int l = 0; l < selectNum; l++) {
                if (l >= ranked.Count) {
                    break;
                }
                Stage.Position position = Stage.Position.Free;
                bool noPosition = false;
                if (action.type == Engine.SelectTargetAction.Type.CallCardsAndPositions) {
                    foreach (Stage.Position monsterPosition in Stage.monsterPositions) {
                        if (me.GetCardList(monsterPosition).Count <= 0) {
                            position = monsterPosition;
                            break;
                        }
                    }
                    if (position == Stage.Position.Free) {
                        noPosition = true;
                    }
                }
                if (noPosition) {
                    break;
                }
                Engine.SelectTargetAction.Selected selected = new Engine.SelectTargetAction.Selected();
                selected.card = ranked[l].card;
                selected.position = position;
                selected.buddy = !this.me.buddyCallDone && selected.card.fighter.fighterID == this.me.fighterID && selected.card.isBuddyMonster;
                action.selected.Add(selected);
            }
        }
    }

    /// <summary>
    /// Fills every gauge-payment and card-target action of an engine-built work. Other action types
    /// keep their selection unset.
    /// </summary>
    private void SetupEffectWork(Engine.EffectWork work) {
        if (work == null || work.selectTargetActions == null) {
            return;
        }

        foreach (Engine.SelectTargetAction action in work.selectTargetActions) {
            switch (action.type) {
            case Engine.SelectTargetAction.Type.PayGauges:
                action.selected = this.SelectGaugeCosts(action.selectableCards, action.num);
                break;

            case Engine.SelectTargetAction.Type.TargetCards:
            case Engine.SelectTargetAction.Type.CallCards:
            case Engine.SelectTargetAction.Type.CallCardsAndPositions:
                this.SelectTargetCards(action, work);
                break;

            default:
                break;
            }
        }
    }

    /// <summary>
    /// Returns null with cancel set to NOP when the card has no cost effects. Callers then treat a
    /// card without a cost as payable and pass a null cost work.
    /// </summary>
    private Engine.EffectWork CreatePayCostsWork(Card card, BF.Data.Card.Cost.Type type, out Engine.CancelType cancel) {
        cancel = Engine.CancelType.NOP;
        BF.Data.Card.Cost cost = card.GetCost(type);
        if (cost == null || cost.data == null || cost.data.effects == null || cost.data.effects.Length <= 0) {
            return null;
        }

        BF.Engine.EffectWork work = engine.CreatePayCostWork(me, card, type, out cancel);
        SetupEffectWork(work);
        return work;
    }

    /// <summary>
    /// This and the two methods below use the same pattern: the engine builds the work, then
    /// SetupEffectWork chooses its targets before the work is returned.
    /// </summary>
    private Engine.EffectWork CreateEquipWork(Card card, out Engine.CancelType cancel) {
        Engine.EffectWork work = engine.CreateEquipWork(me, card, out cancel);
        SetupEffectWork(work);
        return work;
    }

    private Engine.EffectWork CreateCallWork(Card card, out Engine.CancelType cancel) {
        Engine.EffectWork work = engine.CreateCallWork(me, card, out cancel);
        SetupEffectWork(work);
        return work;
    }

    private Engine.EffectWork CreateSkillWork(Fighter.EvokedSkill evoked, out Engine.CancelType cancel) {
        Engine.EffectWork work = engine.CreateSkillWork(me, evoked, out cancel);
        SetupEffectWork(work);
        return work;
    }

    /// <summary>
    /// A null work is reported back as null at once. The flow node receives the work and its skill
    /// ID. The default logic marks the choice as made when selectableStr exists, then fills targets
    /// the same way SetupEffectWork does.
    /// </summary>
    public void SelectEffectActionAndTargets(BF.Log log, BF.Engine.EffectWork work) {
        if (work == null) {
            engine.EndSelectEffectActionAndTargets(null);
            return;
        }

        FlowNode_FightAI flowAI = GetFlowNode(FlowNode_FightAI.Type.SelectEffectActionAndTargets);
        if (flowAI != null) {
            this.isBusy = true;
            this.player.ResetVariables();
            this.player.work = work;
            // work.skill and its data must be present here, because the ID is read without a
            // check.
            this.player.Set("skillID", work.skill.data.id);
            flowAI.StartPlay(log);
            return;
        }

        if (this.flowAIs != null) {
            Dbg.Error("DefaultAI!");
        }

        if (work.selectableStr != null) {
            work.selected = true;
        }

        if (work.selectTargetActions != null) {
            foreach (Engine.SelectTargetAction action in work.selectTargetActions) {
                switch (action.type) {
                case Engine.SelectTargetAction.Type.PayGauges:
                    action.selected = this.SelectGaugeCosts(action.selectableCards, action.num);
                    break;
                case Engine.SelectTargetAction.Type.TargetCards:
                case Engine.SelectTargetAction.Type.CallCards:
                case Engine.SelectTargetAction.Type.CallCardsAndPositions:
                    this.SelectTargetCards(action, work);
                    break;
                default:
                    break;
                }
            }
        }

        engine.EndSelectEffectActionAndTargets(work);
    }

    /// <summary>
    /// Default main phase, in three steps. First, when my monsters have reached the size limit and
    /// the enemy center's defense exceeds my total offense, it tries to replace a monster with a
    /// hand card. Next, it fills the first empty position where some hand card is callable.
    /// Finally, it uses an evoked skill or ends the step.
    /// </summary>
    private void MainPhaseAction(BF.Log log) {
        FlowNode_FightAI flowAI = GetFlowNode(FlowNode_FightAI.Type.MainPhaseAction);
        if (flowAI != null) {
            this.isBusy = true;
            this.player.ResetVariables();
            this.player.evokedSkills = me.evokedSkills;
            flowAI.StartPlay(log);
            return;
        }

        if (this.flowAIs != null) {
            Dbg.Error("DefaultAI!");
        }

        BF.Fighter enemy = this.engine.GetFighter(this.me.anotherFighterID);
        List<Card> handCards = this.me.hand.cards;
        int[] points = new int[handCards.Count];
        int maxPoint = 0;
        int minPoint = 0;

        for (int i = 0; i < handCards.Count; i++) {
            points[i] = this.CalcCardPoint(handCards[i].uniqueID);
            maxPoint = (i == 0) ? points[i] : Mathf.Max(points[i], maxPoint);
            minPoint = (i == 0) ? points[i] : Mathf.Min(points[i], minPoint);
        }
        int sizeSum = 0;
        List<Card> myMonsters = new List<Card>();

        foreach (Stage.Position position in Stage.monsterPositions) {
            foreach (Card monster in this.me.GetCardList(position).cards) {
                myMonsters.Add(monster);
                sizeSum += monster.param.size;
            }
        }
        int offense = this.engine.CalcOffense(myMonsters);
        Card enemyCenter = (enemy.center.Count > 0) ? enemy.center.cards[0] : null;
        int centerDefense = (enemyCenter == null) ? 0 : enemyCenter.param.defense;
        // The replace path runs only when the size limit is reached, an enemy center exists, and
        // its defense is above my combined offense.
        if (sizeSum >= me.monsterSizeLimit && enemyCenter != null && centerDefense > offense) {
            foreach (Stage.Position current in Stage.monsterPositions) {
                if (this.me.GetCardList(current).Count <= 0) {
                    continue;
                }
                Card occupant = this.me.GetCardList(current).cards[0];
                foreach (Card handCard in handCards) {
                    // Hand cards that are no stronger and no smaller than the occupant are
                    // skipped. For example, against an occupant with offense 5000 and size 1, a
                    // card with offense 4000 and size 2 is skipped, while one with offense 4000
                    // and size 0 is tried.
                    if (handCard.param.offense <= occupant.param.offense && handCard.param.size >= occupant.param.size) {
                        continue;
                    }
                    BF.CardSelectNG cardSelectNG = this.engine.CanCall(this.me, handCard, false, this.engine.GetCurrentExecType(), current, true);
                    // The replacement call goes ahead only when CanCall reports exactly one
                    // non-fatal reason and that reason is AlreadyCalledToPosition.
                    if (cardSelectNG != null && !cardSelectNG.IsFatal() && cardSelectNG.results.Count == 1) {
                        if (cardSelectNG.results[0].result == BF.CardSelectNG.Result.AlreadyCalledToPosition) {
                            BF.Engine.CancelType type;
                            BF.Engine.EffectWork costWork = this.CreatePayCostsWork(handCard, BF.Data.Card.Cost.Type.Call, out type);
                            BF.Engine.EffectWork callWork = this.CreateCallWork(handCard, out type);
                            this.engine.Call(this.me, handCard, false, current, costWork, callWork);
                            return;
                        }
                    }
                }
            }
        }
        // One flag per hand card: 1 when it can be called to this position. The array is
        // overwritten for each empty position.
        int[] callables = new int[handCards.Count];
        foreach (Stage.Position pos in Stage.monsterPositions) {
            if (this.me.GetCardList(pos).Count <= 0) {
                for (int j = 0; j < handCards.Count; j++) {
                    callables[j] = ((this.engine.CanCall(this.me, handCards[j], false, this.engine.GetCurrentExecType(), pos, true) == null) ? 1 : 0);
                }
                // The forward weighting makes higher-scoring cards likelier to be called. When no
                // card is callable, -1 comes back and the next empty position is tried.
                int index = this.RandomSelect(points, maxPoint, minPoint, callables, false);
                if (index >= 0) {
                    Card callCard = handCards[index];
                    BF.Engine.CancelType type;
                    BF.Engine.EffectWork costWork = this.CreatePayCostsWork(callCard, BF.Data.Card.Cost.Type.Call, out type);
                    BF.Engine.EffectWork callWork = this.CreateCallWork(callCard, out type);
                    this.engine.Call(this.me, handCards[index], false, pos, costWork, callWork);
                    return;
                }
            }
        }
        // The log's own play timing is passed on, because this method has no timing parameter.
        if (this.UseSomeEvokedSkill(log, log.playTimingType)) {
            return;
        }
        this.engine.EndPlayTimingStep(this.me);
    }

    /// <summary>
    /// Drops every other monster on my field that has a size above 0, leaving the new call as the
    /// only sized monster. sizeLeft and targetSize do not affect the choice.
    /// </summary>
    public void SelectDropsByMonsterSizeOver(BF.Log log, BF.Card callCard, Stage.Position callPosition, int targetSize) {
        FlowNode_FightAI flowAI = GetFlowNode(FlowNode_FightAI.Type.SelectDropsByMonsterSizeOver);
        if (flowAI != null) {
            this.isBusy = true;
            this.player.ResetVariables();
            // The flow node receives the monster just called, so it can leave that monster in
            // place.
            this.player.lastCalledMonster = callCard;
            flowAI.StartPlay(log);
            return;
        }

        if (this.flowAIs != null) {
            Dbg.Error("DefaultAI!");
        }

        List<Card> drops = new List<Card>();
        int sizeLeft = this.engine.CalcMonsterSize(this.me, null, null, Stage.Position.Free);
        foreach (Stage.Position position in Stage.monsterPositions) {
            foreach (Card card in this.me.GetCardList(position).cards) {
                if (card == callCard) {
                    continue;
                }
                int size = card.param.size;
                if (size > 0) {
                    drops.Add(card);
                    sizeLeft -= size;
                }
            }
        }
        // The drop list must be handed over before the selection is ended.
        this.engine.SelectDropsByMonsterSizeOver(this.me, drops);
        this.engine.EndSelectDropsByMonsterSizeOver();
    }

    /// <summary>
    /// Answers a counter window with the same default as other timings: use a worthwhile evoked
    /// skill or end the step.
    /// </summary>
    public void PlayTimingCounter(BF.Log log, BF.Engine.PlayTiming.Type playTiming) {
        FlowNode_FightAI flowAI = GetFlowNode(FlowNode_FightAI.Type.PlayTimingCounter);
        if (flowAI != null) {
            this.isBusy = true;
            this.player.ResetVariables();
            this.player.evokedSkills = me.evokedSkills;
            flowAI.StartPlay(log);
            return;
        }

        if (this.flowAIs != null) {
            Dbg.Error("DefaultAI!");
        }

        if (this.UseSomeEvokedSkill(log, playTiming)) {
            return;
        }
        this.engine.EndPlayTimingStep(this.me);
    }

    public void AttackPhaseAttack(BF.Log log) {
        FlowNode_FightAI flowAI = GetFlowNode(FlowNode_FightAI.Type.AttackPhaseAttack);
        if (flowAI != null) {
            this.isBusy = true;
            this.player.ResetVariables();
            flowAI.StartPlay(log);
            return;
        }

        if (this.flowAIs != null) {
            Dbg.Error("DefaultAI!");
        }

        // false marks a normal attack-phase attack. FinalPhaseAttack passes true.
        this.SelectAttack(false);
    }

    public void FinalPhaseAttack(BF.Log log) {
        FlowNode_FightAI flowAI = GetFlowNode(FlowNode_FightAI.Type.FinalPhaseAttack);
        if (flowAI != null) {
            this.isBusy = true;
            this.player.ResetVariables();
            flowAI.StartPlay(log);
            return;
        }

        if (this.flowAIs != null) {
            Dbg.Error("DefaultAI!");
        }

        this.SelectAttack(true);
    }

    /// <summary>
    /// First tries the enemy flag. For each attacker position it adds that position's monsters one
    /// at a time and attacks as soon as CanAttack passes. Then, for each enemy monster position in
    /// order, it scores every subset of my positions against that position's first card. It attacks
    /// with a weighted random subset, or calls EndAttack when none qualifies.
    /// </summary>
    private void SelectAttack(bool final) {
        BF.Fighter enemy = this.engine.GetFighter(this.me.anotherFighterID);
        List<Card> handCards = this.me.hand.cards;
        List<Card> attackers = new List<Card>();
        // Assumes the enemy flag zone holds a card.
        BF.Card enemyFlag = enemy.flag.cards[0];

        foreach (Stage.Position current in Stage.attackerPositions) {
            attackers.Clear();
            foreach (Card monster in this.me.GetCardList(current).cards) {
                attackers.Add(monster);
                if (this.engine.CanAttack(attackers, enemyFlag, final) == null) {
                    this.engine.Attack(attackers, enemyFlag);
                    return;
                }
            }
        }
        // maskNum = 2^(number of monster positions): one bitmask for each subset. With 3 positions
        // there are 8 masks, 0 to 7.
        int maskNum = 1;
        foreach (Stage.Position position in Stage.monsterPositions) {
            maskNum *= 2;
        }
        int[] points = new int[maskNum];
        int[] selectables = new int[maskNum];

        foreach (Stage.Position pos in Stage.monsterPositions) {
            if (enemy.GetCardList(pos).Count <= 0) {
                continue;
            }
            // Points and flags are cleared for each defender, so scores from an earlier defender
            // never carry over.
            Card defender = enemy.GetCardList(pos).cards[0];
            for (int i = 0; i < maskNum; i++) {
                points[i] = 0;
                selectables[i] = 0;
            }

            int maxPoint = -1;
            int minPoint = -1;
            bool found = false;
            for (int j = 0; j < maskNum; j++) {
                attackers.Clear();
                bool hasEmpty = false;
                for (int k = 0; k < Stage.monsterPositions.Count; k++) {
                    // Bit k of mask j selects monsterPositions[k]. For example, mask 5 (binary
                    // 101) uses positions 0 and 2.
                    if ((j & 1 << k) == 0) {
                        continue;
                    }
                    Stage.Position position = Stage.monsterPositions[k];
                    if (this.me.GetCardList(position).Count <= 0) {
                        hasEmpty = true;
                        break;
                    }
                    attackers.Add(this.me.GetCardList(position).cards[0]);
                }
                // Subsets that include an empty position or that the engine rejects are skipped
                // and keep weight 0.
                if (hasEmpty || this.engine.CanAttack(attackers, defender, final) != null) {
                    continue;
                }
                int offense = this.engine.CalcOffense(attackers);
                int defense = defender.param.defense;
                // Only subsets whose combined offense at least matches the defender's defense are
                // kept.
                if (offense < defense) {
                    continue;
                }
                int strike = this.engine.CalcStrike(attackers);
                // Higher scores go to the smallest overkill and the least strike. Example against
                // defense 5000: offense 6000 with strike 1 scores -2000, and offense 10000 with
                // strike 2 scores -7000. The weights then come to 5001 and 1.
                points[j] = defense - offense - strike * 1000;
                maxPoint = ((!found) ? points[j] : Mathf.Max(maxPoint, points[j]));
                minPoint = ((!found) ? points[j] : Mathf.Min(minPoint, points[j]));
                selectables[j] = 1;
                found = true;
            }
            // Masks that fail the checks keep weight 0 and are never picked. If no mask qualifies,
            // maxPoint and minPoint stay -1, every weight is 0, and the result is -1.
            int mask = this.RandomSelect(points, maxPoint, minPoint, selectables, false);
            if (mask < 0) {
                continue;
            }
            attackers.Clear();
            // The attacker list is rebuilt from the chosen mask. Every position it names was
            // checked to be filled.
            for (int l = 0; l < Stage.monsterPositions.Count; l++) {
                if ((mask & 1 << l) == 0) {
                    continue;
                }
                Stage.Position position = Stage.monsterPositions[l];
                attackers.Add(this.me.GetCardList(position).cards[0]);
            }
            this.engine.Attack(attackers, defender);
            return;
        }
        this.engine.EndAttack();
    }

    public void ConfirmEndAttackPhase(BF.Log log) {
        FlowNode_FightAI flowAI = GetFlowNode(FlowNode_FightAI.Type.ConfirmEndAttackPhase);
        if (flowAI != null) {
            this.isBusy = true;
            this.player.ResetVariables();
            flowAI.StartPlay(log);
            return;
        }

        if (this.flowAIs != null) {
            Dbg.Error("DefaultAI!");
        }

        // By default the AI always agrees to end the attack phase.
        this.engine.EndAttackPhase(true);
    }

    public void ConfirmEndFinalPhase(BF.Log log) {
        FlowNode_FightAI flowAI = GetFlowNode(FlowNode_FightAI.Type.ConfirmEndFinalPhase);
        if (flowAI != null) {
            this.isBusy = true;
            this.player.ResetVariables();
            flowAI.StartPlay(log);
            return;
        }

        if (this.flowAIs != null) {
            Dbg.Error("DefaultAI!");
        }

        // By default the AI always agrees to end the final phase.
        this.engine.EndFinalPhase(true);
    }

    public void SelectMonsterMove(BF.Log log, List<Card> cards) {
        FlowNode_FightAI flowAI = GetFlowNode(FlowNode_FightAI.Type.SelectMonsterMove);
        if (flowAI != null) {
            this.isBusy = true;
            this.player.ResetVariables();
            this.player.movableMonsters = cards;
            flowAI.StartPlay(log);
            return;
        }

        if (this.flowAIs != null) {
            Dbg.Error("DefaultAI!");
        }

        // Passing null with Stage.Position.Free means no monster moves.
        this.engine.EndSelectMonsterMove(null, Stage.Position.Free);
    }

    public void SelectMultiAttack(BF.Log log, List<Skill> skills) {
        FlowNode_FightAI flowAI = GetFlowNode(FlowNode_FightAI.Type.SelectMultiAttack);
        if (flowAI != null) {
            this.isBusy = true;
            this.player.ResetVariables();
            this.player.skills = skills;
            flowAI.StartPlay(log);
            return;
        }

        if (this.flowAIs != null) {
            Dbg.Error("DefaultAI!");
        }

        // Without a flow node, the first offered skill is chosen, so skills must not be empty.
        this.engine.EndSelectMultiAttack(skills[0]);
    }

    public void SelectPenetrate(BF.Log log, List<Skill> skills) {
        FlowNode_FightAI flowAI = GetFlowNode(FlowNode_FightAI.Type.SelectPenetrate);
        if (flowAI != null) {
            this.isBusy = true;
            this.player.ResetVariables();
            this.player.skills = skills;
            flowAI.StartPlay(log);
            return;
        }

        if (this.flowAIs != null) {
            Dbg.Error("DefaultAI!");
        }

        // Like SelectMultiAttack, the default is the first offered skill.
        this.engine.EndSelectPenetrate(skills[0]);
    }

    /// <summary>
    /// For each skill in order, this looks for the best target: one not protected from destruction
    /// by card effects, whose defense does not exceed the skill owner's offense, with the highest
    /// offense+defense. The first skill that finds such a target is used.
    /// </summary>
    public void SelectCounterAttack(BF.Log log, List<Skill> skills, List<Card> targets) {
        FlowNode_FightAI flowAI = GetFlowNode(FlowNode_FightAI.Type.SelectCounterAttack);
        if (flowAI != null) {
            this.isBusy = true;
            this.player.ResetVariables();
            this.player.skills = skills;
            this.player.attackers = targets;
            flowAI.StartPlay(log);
            return;
        }

        if (this.flowAIs != null) {
            Dbg.Error("DefaultAI!");
        }

        foreach (Skill skill in skills) {
            int offense = skill.owner.param.offense;
            int bestPoint = 0;
            Card target = null;
            foreach (Card candidate in targets) {
                if (candidate.param.disableDestroyByCardEffect) {
                    continue;
                }
                int defense = candidate.param.defense;
                if (defense > offense) {
                    continue;
                }
                int point = candidate.param.offense + defense;
                // target == null accepts the first eligible card even if its point is 0 or less.
                // Ties keep the earlier card.
                if (target == null || point > bestPoint) {
                    target = candidate;
                    bestPoint = point;
                }
            }
            if (target == null) {
                continue;
            }
            this.engine.EndSelectCounterAttack(skill, target);
            return;
        }
        // With no eligible pair, the first skill and first target are sent, so both lists must
        // hold at least one entry.
        this.engine.EndSelectCounterAttack(skills[0], targets[0]);
    }

    /// <summary>
    /// Default final phase: casts the first evoked skill that CanCast allows and whose skill work
    /// is built with a NOP cancel. Unlike UseSomeEvokedSkill, no IsWorthUsing check or usage filter
    /// applies.
    /// </summary>
    private void FinalPhaseAction(BF.Log log) {
        FlowNode_FightAI flowAI = GetFlowNode(FlowNode_FightAI.Type.FinalPhaseAction);
        if (flowAI != null) {
            this.isBusy = true;
            this.player.ResetVariables();
            this.player.evokedSkills = me.evokedSkills;
            flowAI.StartPlay(log);
            return;
        }

        if (this.flowAIs != null) {
            Dbg.Error("DefaultAI!");
        }

        foreach (Fighter.EvokedSkill evokedSkill in this.me.evokedSkills) {
            if (this.engine.CanCast(this.me, evokedSkill) == null) {
                BF.Engine.CancelType type;
                BF.Engine.EffectWork costWork = this.CreatePayCostsWork(evokedSkill.card, BF.Data.Card.Cost.Type.Cast, out type);
                BF.Engine.EffectWork skillWork = this.CreateSkillWork(evokedSkill, out type);
                if (type != BF.Engine.CancelType.NOP) {
                    continue;
                }
                this.engine.Cast(this.me, evokedSkill, costWork, skillWork);
                return;
            }
        }
        this.engine.EndPlayTimingStep(this.me);
    }

    /// <summary>
    /// The flow node receives the guarded card's ID, the souls and the drop reason. By default the
    /// first soul guards only against drops caused by an enemy effect or an attack. Any other
    /// reason, or having no souls, sends null.
    /// </summary>
    public void SelectSoulGuard(BF.Log log, BF.Card card, List<BF.Card> souls) {
        FlowNode_FightAI flowAI = GetFlowNode(FlowNode_FightAI.Type.SelectSoulGuard);
        if (flowAI != null) {
            this.isBusy = true;
            this.player.ResetVariables();
            this.player.cardUniqueID = card.uniqueID;
            this.player.souls = souls;
            this.player.dropReason = log.dropReason;
            flowAI.StartPlay(log);
            return;
        }

        if (this.flowAIs != null) {
            Dbg.Error("DefaultAI!");
        }

        if (souls == null || souls.Count <= 0) {
            engine.SelectSoulGuard(null);
            return;
        }

        switch (log.dropReason) {
        case BF.DropReason.EnemyEffect:
        case BF.DropReason.Attacked:
            engine.SelectSoulGuard(souls[0]);
            break;
        default:
            engine.SelectSoulGuard(null);
            break;
        }
    }

    private void Start() {

    }

    void Update() {

    }

    /// <summary>
    /// Pairs a selectable card with its ranking score for the sorted pick in SelectTargetCards.
    /// </summary>
    class SelectableCard {
        public Card card;
        public int point;
    }
}
