using UnityEngine;
using System.Collections.Generic;
using BF;
using Effect = BF.Data.Effect;

/// <summary>
/// Computer opponent for one fighter. Every decision entry point runs the matching scripted flow
/// node when one is loaded and sets isBusy until OnFinishFlowNode clears it; otherwise it falls
/// back to the built-in rules below and reports the answer straight to the engine.
/// </summary>
public class AIManager : MonoBehaviour {
    Engine engine;
    Fighter me;
    public bool isBusy { get; private set; }

    /// <summary>
    /// Called by the flow player when a scripted decision finishes; the engine can poll isBusy to
    /// know the answer has been delivered.
    /// </summary>
    public void OnFinishFlowNode(FlowNodePlayer player) {
        isBusy = false;
    }

    public void Setup(Engine engine, Fighter fighter) {
        this.engine = engine;
        me = fighter;
    }

    private FlowNodePlayer player;
    private FlowNode_FightAI[] flowAIs;

    /// <summary>
    /// Loads the flow asset "AI/AI_&lt;dataName&gt;.prefab" and collects every FlowNode_FightAI
    /// under it, inactive ones included, so GetFlowNode can find nodes that start disabled.
    /// </summary>
    public void Load(Fight fight, string dataName, Fight.COMLevel level) {
        string fileName = "AI_" + dataName;

        this.player = FlowNodePlayer.CreateABAsset("AI/" + fileName + ".prefab",
                    fight, fight.gameObject, null, OnFinishFlowNode);
        if (this.player == null) {
            return;
        }
        this.player.fighter = this.me;
        this.player.comLevel = level;
        this.flowAIs = this.player.gameObject.GetComponentsInChildren<FlowNode_FightAI>(true);
    }

    /// <summary>
    /// Returns the first node of the given type, or null when no AI is loaded or none matches. A
    /// null result sends the caller to its built-in rule.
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
    /// Chooses the card to charge into the gauge before drawing, or null for no charge.
    /// </summary>
    public void ChargeAndDraw(BF.Log log) {
        FlowNode_FightAI flowAI = GetFlowNode(FlowNode_FightAI.Type.ChargeAndDraw);
        if (flowAI != null) {
            this.isBusy = true;
            this.player.ResetVariables();
            flowAI.StartPlay(log);
            return;
        }

        // A loaded AI without a node for this decision is logged as an error, but play goes on
        // with the built-in rule.
        if (this.flowAIs != null) {
            Dbg.Error("DefaultAI!");
        }

        List<Card> handCards = me.hand.cards;

        // With one card or none left in the deck, nothing is charged, which leaves the deck only
        // to the draw.
        if (me.deck.Count <= 1) {
            engine.ChargeAndDraw(null);
            return;
        }

        // Counts distinct dataIDs in hand. For example, hand IDs {5, 5, 7, 9} give num = 3.
        int num = 0;
        for (int i = 0; i < handCards.Count; i++) {
            bool point = true;
            int dataID = handCards[i].dataID;
            for (int j = 0; j < i; j++) {
                if (dataID == handCards[j].dataID) {
                    point = false;
                    break;
                }
            }
            if (point) {
                num++;
            }
        }
        bool flag = false;
        bool flag2 = false;
        // flag2 is set when any of my monster positions holds a card.
        foreach (Stage.Position pos in Stage.monsterPositions) {
            if (me.GetCardList(pos).Count > 0) {
                flag2 = true;
                break;
            }
        }
        // With an empty field, num3 keeps the first hand card that can be called so it is never
        // charged away. If none can be called, flag is set and the random skip below is not
        // allowed.
        int num3 = -1;
        if (!flag2) {
            foreach (Card card in handCards) {
                if (engine.CanCall(me, card, false, Stage.Position.Free, ExecType.MainPhaseAction, true) == null) {
                    num3 = card.uniqueID;
                    break;
                }
            }
            if (num3 < 0) {
                flag = true;
            }
        }
        if (!flag) {
            // When the hand has at least 3 distinct cards there is a small random chance of not
            // charging at all; the chance depends on engine.rnd.Exec's range.
            if (num >= 3 && engine.rnd.Exec(0, 10) <= 0) {
                engine.ChargeAndDraw(null);
                return;
            }
        }

        int[] array = new int[handCards.Count];
        int[] array2 = new int[handCards.Count];
        int maxValue = 0;
        int minValue = 0;

        for (int k = 0; k < handCards.Count; k++) {
            array[k] = this.CalcCardPoint(handCards[k].uniqueID);
            maxValue = k == 0 ? array[k] : Mathf.Max(array[k], maxValue);
            minValue = k == 0 ? array[k] : Mathf.Min(array[k], minValue);
            // The protected callable card gets weight 0 so RandomSelect can never pick it.
            array2[k] = ((handCards[k].uniqueID == num3) ? 0 : 1);
        }
        // reverse = true favours low-scoring cards, so the weakest cards are charged most often. A
        // result of -1, when every weight is 0, means no charge.
        int num2 = this.RandomSelect(array, maxValue, minValue, array2, true);
        engine.ChargeAndDraw(num2 < 0 ? null : handCards[num2]);
    }

    /// <summary>
    /// Weighted random pick over indices. Each weight is (points - pointMin + 1), or (pointMax -
    /// (points - pointMin) + 1) when reversed, times selectables[i] when that array is given. For
    /// example, points {10, 30}, min 10, max 30, not reversed, gives weights {1, 21}; reversed
    /// gives {31, 11}. Returns -1 when the total weight is 0 or below.
    /// </summary>
    private int RandomSelect(int[] points, int pointMax, int pointMin, int[] selectables, bool reverse) {
        int num = 0;
        for (int i = 0; i < points.Length; i++) {
            int num2 = 0;
            if (reverse) {
                // Points outside [pointMin, pointMax] can give weights of 0 or below. Callers
                // therefore pass the real min and max of the scored entries.
                num2 = pointMax - (points[i] - pointMin) + 1;
            }
            else {
                num2 = points[i] - pointMin + 1;
            }
            if (selectables != null) {
                num2 *= selectables[i];
            }
            num += num2;
        }
        if (num <= 0) {
            return -1;
        }
        // Draws a value used as a cumulative offset below. This assumes engine.rnd.Exec returns a
        // value below the total; otherwise the walk runs off the end and returns -1.
        int num3 = this.engine.rnd.Exec(0, num);
        for (int j = 0; j < points.Length; j++) {
            int num4 = 0;
            if (reverse) {
                num4 = pointMax - (points[j] - pointMin) + 1;
            }
            else {
                num4 = points[j] - pointMin + 1;
            }
            if (selectables != null) {
                num4 *= selectables[j];
            }
            if (num3 < num4) {
                return j;
            }
            num3 -= num4;
        }
        return -1;
    }

    /// <summary>
    /// Penalty of 500 for each unit a cost requirement falls short: missing gauge, life, or deck
    /// cards. For example, paying 3 gauge with 1 in the gauge gives -1000. A card with no cost data
    /// scores 0.
    /// </summary>
    private int CheckCost(Card card, BF.Data.Card.Cost.Type type) {
        int num = 0;
        BF.Data.Card.Cost cost = card.GetCost(type);
        if (cost == null || cost.data == null || cost.data.effects == null) {
            return num;
        }

        foreach (Effect effect in cost.data.effects) {
            switch (effect.type) {
            case Effect.Type.SelectPayGaugesN: {
                    int num2 = effect.intParam - this.me.gauge.Count;
                    if (num2 > 0) {
                        num -= num2 * 500;
                    }
                    break;
                }
            case Effect.Type.FighterLifeGreaterEqualN: {
                    int num3 = effect.intParam - this.me.life;
                    if (num3 > 0) {
                        num -= num3 * 500;
                    }
                    break;
                }
            case Effect.Type.SoulInFromDeckN: {
                    int num4 = effect.intParam - this.me.deck.Count;
                    if (num4 > 0) {
                        num -= num4 * 500;
                    }
                    break;
                }
            default:
                break;
            }
        }
        return num;
    }

    /// <summary>
    /// Heuristic value of a hand card. Monsters weigh offense 4x while my center is occupied and
    /// defense 4x while it is empty. Strike counts 1000 per point if the opponent's center is
    /// empty, otherwise 500. Each size point costs 500. Cost shortfalls are then subtracted. Card
    /// types other than Monster and Special score 0.
    /// </summary>
    private int CalcCardPoint(int uniqueID) {
        bool flag = this.me.center.Count <= 0;
        bool flag2 = this.engine.GetFighter(this.me.anotherFighterID).center.Count <= 0;
        int num = 0;
        Card card = this.engine.GetCard(uniqueID);
        switch (card.type) {
        case BF.Data.Card.Type.Monster: {
                if (!flag) {
                    num += card.param.offense * 4;
                }
                else {
                    num += card.param.offense;
                }
                if (flag) {
                    num += card.param.defense * 4;
                }
                else {
                    num += card.param.defense;
                }
                if (flag2) {
                    num += card.param.strike * 1000;
                }
                else {
                    num += card.param.strike * 500;
                }
                int size = card.param.size;
                num -= size * 500;
                num += this.CheckCost(card, BF.Data.Card.Cost.Type.Call);
                break;
            }
        case BF.Data.Card.Type.Special:
            num += card.param.offense;
            num += card.param.strike * 500;
            num += this.CheckCost(card, BF.Data.Card.Cost.Type.Cast);
            break;

        default:
            break;
        }
        return num;
    }

    /// <summary>
    /// Picks cards to pay a gauge-style cost. The opponent's cards are taken first and my own only
    /// after them, in list order, until cost is used up. When there are too few candidates, the
    /// result holds fewer than cost entries. It returns null when cost is 0 or less.
    /// </summary>
    private List<Engine.SelectTargetAction.Selected> SelectGaugeCosts(List<Card> selectables, int cost) {
        if (cost <= 0 || selectables == null) {
            return null;
        }
        List<Engine.SelectTargetAction.Selected> list = new List<Engine.SelectTargetAction.Selected>();
        List<Card> list2 = selectables.FindAll((Card c) => c.fighter != me);
        while (cost > 0) {
            if (list2 == null || list2.Count <= 0) {
                break;
            }
            Card card = list2[0];
            list2.RemoveAt(0);
            if (card == null) {
                break;
            }

            Engine.SelectTargetAction.Selected selected = new Engine.SelectTargetAction.Selected();
            selected.card = card;
            list.Add(selected);
            cost--;
        }
        List<Card> list3 = selectables.FindAll((Card c) => c.fighter == this.me);
        while (cost > 0) {
            if (list3 == null || list3.Count <= 0) {
                break;
            }
            Card card2 = list3[0];
            list3.RemoveAt(0);
            if (card2 == null) {
                break;
            }
            Engine.SelectTargetAction.Selected selected2 = new Engine.SelectTargetAction.Selected();
            selected2.card = card2;
            list.Add(selected2);
            cost--;
        }
        return list;
    }

    /// <summary>
    /// Built-in rule: launch the first evoked skill with Auto usage. The cancel type from building
    /// its work is not checked. If there is none, the play-timing step ends.
    /// </summary>
    public void SelectEvokedAutoSkill(BF.Log log, BF.Engine.PlayTiming.Type playTiming) {
        FlowNode_FightAI flowAI = GetFlowNode(FlowNode_FightAI.Type.SelectEvokedAutoSkill);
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
            if (evokedSkill.skill.data.usage == BF.Data.Skill.Usage.Auto) {
                BF.Engine.CancelType type;
                BF.Engine.EffectWork work = CreateSkillWork(evokedSkill, out type);
                this.engine.Launch(this.me, evokedSkill, work);
                return;
            }
        }
        this.engine.EndPlayTimingStep(this.me);
    }

    /// <summary>
    /// On my own turn, the main and final phases go to their own handlers before any
    /// PlayTimingAction node is looked up. Other timings use the scripted node or the generic skill
    /// rule.
    /// </summary>
    public void PlayTimingAction(BF.Log log, BF.Engine.PlayTiming.Type playTiming) {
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
    /// True when the skill's first targeting effect can reach one of the given cards. A skill with
    /// no targeting effect counts as able to reach them. Only the first matching effect is checked,
    /// and a null refine result is skipped.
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
    /// Decides whether one evoked skill is worth using now from its summed boosts. On the
    /// opponent's turn in battle, it is used if a defense boost turns a losing defender into a
    /// survivor, or if it can invalidate the attack. On my turn, it is used if an offense boost
    /// turns a failed attack into a hit, or if a strike boost helps an attack that already hits an
    /// Item or Flag. Outside battle, it is used for draw or charge effects, which depend on gauge
    /// and hand size.
    /// </summary>
    private bool UseSomeEvokedSkill(BF.Log log, BF.Engine.PlayTiming.Type playTiming, BF.Fighter.EvokedSkill evokedSkill) {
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
                                // The defender loses now (offense > defense) but would hold after
                                // the boost. For example, offense 5000, defense 4000, boost 2000:
                                // 5000 < 6000, so the skill is used.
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
                    int offense = engine.CalcOffense(attackState.attackers);
                    if (boostOffense > 0) {
                        foreach (Card card in attackState.defenders) {
                            int defense = engine.CalcDefense(card);
                            // Meeting defense is enough to hit, which is why >= is used here and <
                            // in the check above.
                            if (offense < defense && offense + boostOffense >= defense) {
                                return true;
                            }
                        }
                    }
                    if (boostStrike > 0) {
                        foreach (Card card in attackState.defenders) {
                            int defense = engine.CalcDefense(card);
                            if (offense >= defense && (card.state.position == Stage.Position.Item || card.state.position == Stage.Position.Flag)) {
                                return true;
                            }
                        }
                    }
                }
                break;
            }

        default:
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
    /// Uses the first evoked skill that passes the worth check and is legal. A Cast pays its card's
    /// cost work first. Any cancel while building either work skips to the next skill instead of
    /// using a partial action. Returns false when nothing was used.
    /// </summary>
    private bool UseSomeEvokedSkill(BF.Log log, BF.Engine.PlayTiming.Type playTiming) {
        foreach (Fighter.EvokedSkill evokedSkill in this.me.evokedSkills) {
            if (evokedSkill.skill == null || evokedSkill.skill.data == null) {
                continue;
            }

            if (!UseSomeEvokedSkill(log, playTiming, evokedSkill)) {
                continue;
            }

            switch (evokedSkill.skill.data.usage) {
            case BF.Data.Skill.Usage.Cast:
            case BF.Data.Skill.Usage.CounterCast:
                if (this.engine.CanCast(this.me, evokedSkill) == null) {
                    BF.Engine.CancelType type;
                    BF.Engine.EffectWork work2 = this.CreatePayCostsWork(evokedSkill.card, BF.Data.Card.Cost.Type.Cast, out type);
                    if (type != BF.Engine.CancelType.NOP) {
                        break;
                    }
                    BF.Engine.EffectWork work = CreateSkillWork(evokedSkill, out type);
                    if (type != BF.Engine.CancelType.NOP) {
                        break;
                    }
                    this.engine.Cast(this.me, evokedSkill, work2, work);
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
    /// Fills action.selected for targeting and call actions. The first effect that signals help
    /// (+1) or harm (-1) decides how to pick. When no effect does, it picks at random; otherwise
    /// cards are ranked by a score.
    /// </summary>
    private void SelectTargetCards(BF.Engine.SelectTargetAction action, BF.Engine.EffectWork work) {
        int num = action.num;
        // The number of picks never exceeds the number of selectable cards.
        num = Mathf.Min(num, action.selectableCards.Count);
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
                    // A boost with intParam of 0 or below counts as harmful.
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
                if (plus != 0) {
                    break;
                }
            }
        }

        action.selected = new List<Engine.SelectTargetAction.Selected>();

        if (plus == 0) {
            // 足し引き無し
            List<Card> list = new List<Card>();
            list.AddRange(action.selectableCards);
            for (int j = 0; j < num; j++) {
                if (list.Count <= 0) {
                    break;
                }
                Stage.Position position = Stage.Position.Free;
                bool flag = false;
                Engine.SelectTargetAction.Type type2 = action.type;
                // Call actions need an empty monster position of mine. Every pick in this loop
                // gets the same first empty position, since the field does not change until the
                // engine resolves. With no empty position, nothing more is selected.
                if (type2 == Engine.SelectTargetAction.Type.CallCardsAndPositions) {
                    foreach (Stage.Position position2 in Stage.monsterPositions) {
                        if (me.GetCardList(position2).Count <= 0) {
                            position = position2;
                            break;
                        }
                    }
                    if (position == Stage.Position.Free) {
                        flag = true;
                    }
                }
                if (flag) {
                    break;
                }
                Engine.SelectTargetAction.Selected item = new Engine.SelectTargetAction.Selected();
                // This uses UnityEngine.Random rather than engine.rnd, so this choice does not
                // come from the engine's random stream.
                int index = UnityEngine.Random.Range(0, list.Count);
                item.card = list[index];
                item.position = position;
                // The buddy flag is set only if no buddy call has been made yet and the card is my
                // own buddy monster.
                item.buddy = !this.me.buddyCallDone && item.card.fighter.fighterID == this.me.fighterID && item.card.isBuddyMonster;
                action.selected.Add(item);
                list.RemoveAt(index);
            }
        }
        else {
            // 足し引きある
            List<SelectableCard> list = new List<SelectableCard>(action.selectableCards.Count);

            for (int k = 0; k < action.selectableCards.Count; k++) {
                Card card = action.selectableCards[k];
                SelectableCard selectableCard = new SelectableCard();
                selectableCard.card = card;
                // Score = offense + defense + strike*1000, negated for the opponent's cards and
                // then multiplied by plus. For example, with a helpful effect (+1) my card
                // 3000/2000/1 scores 6000 and an enemy card with the same values scores -6000, so
                // my cards come first. With harm (-1) the order flips.
                selectableCard.point = card.param.offense + card.param.defense + card.param.strike * 1000;
                // 強化値がマイナスでも
                // 対象が自分なら足し算
                // 対象が相手なら引き算
                if (card.fighter.fighterID != me.fighterID) {
                    selectableCard.point *= -1;
                }
                selectableCard.point *= plus;
                list.Add(selectableCard);
            }

            // Sorts by descending score. The subtraction assumes scores stay far below the int
            // limits.
            list.Sort((SelectableCard a, SelectableCard b) => {
                return b.point - a.point;
            });
            for (int l = 0; l < num; l++) {
                if (l >= list.Count) {
                    break;
                }
                Stage.Position position3 = Stage.Position.Free;
                bool flag2 = false;
                Engine.SelectTargetAction.Type type3 = action.type;
                if (type3 == Engine.SelectTargetAction.Type.CallCardsAndPositions) {
                    foreach (Stage.Position position4 in Stage.monsterPositions) {
                        if (me.GetCardList(position4).Count <= 0) {
                            position3 = position4;
                            break;
                        }
                    }
                    if (position3 == Stage.Position.Free) {
                        flag2 = true;
                    }
                }
                if (flag2) {
                    break;
                }
                Engine.SelectTargetAction.Selected item2 = new Engine.SelectTargetAction.Selected();
                item2.card = list[l].card;
                item2.position = position3;
                item2.buddy = !this.me.buddyCallDone && item2.card.fighter.fighterID == this.me.fighterID && item2.card.isBuddyMonster;
                action.selected.Add(item2);
            }
        }
    }

    /// <summary>
    /// Pre-answers every selection in a freshly built work so that no user prompt is left open.
    /// Action types not handled here stay unselected.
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
    /// Returns null without asking the engine when the card has no cost effects for this type;
    /// cancel is then NOP. Otherwise the engine builds the pay-cost work and the AI fills in its
    /// selections.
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
    /// A null work is passed straight back to the engine. A scripted node receives the work and its
    /// skill id, which assumes work.skill and its data are set.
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
            this.player.Set("skillID", work.skill.data.id);
            flowAI.StartPlay(log);
            return;
        }

        if (this.flowAIs != null) {
            Dbg.Error("DefaultAI!");
        }

        // When there are options to choose from, they are marked as chosen without inspecting
        // which one.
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
    /// Built-in main phase. First, if my monsters are at the size limit and cannot beat the enemy
    /// center's defense, it tries to call a stronger or smaller monster over an occupied position.
    /// Next it calls a weighted random callable card into the first empty position. Finally it
    /// tries a skill, then ends the step.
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

        BF.Fighter fighter = this.engine.GetFighter(this.me.anotherFighterID);
        List<Card> handCards = this.me.hand.cards;
        int[] array = new int[handCards.Count];
        int num = 0;
        int num2 = 0;

        for (int i = 0; i < handCards.Count; i++) {
            array[i] = this.CalcCardPoint(handCards[i].uniqueID);
            num = (i == 0) ? array[i] : Mathf.Max(array[i], num);
            num2 = (i == 0) ? array[i] : Mathf.Min(array[i], num2);
        }
        int num3 = 0;
        List<Card> list2 = new List<Card>();

        foreach (Stage.Position card in Stage.monsterPositions) {
            foreach (Card card2 in this.me.GetCardList(card).cards) {
                list2.Add(card2);
                num3 += card2.param.size;
            }
        }
        int num4 = this.engine.CalcOffense(list2);
        Card card3 = (!(fighter.center.Count <= 0)) ? fighter.center.cards[0] : null;
        int num5 = (card3 == null) ? 0 : card3.param.defense;
        if (num3 >= me.monsterSizeLimit && card3 != null && num5 > num4) {
            foreach (Stage.Position current in Stage.monsterPositions) {
                if (this.me.GetCardList(current).Count <= 0) {
                    continue;
                }
                Card card4 = this.me.GetCardList(current).cards[0];
                foreach (Card card5 in handCards) {
                    // Only hand cards with more offense or less size than the current occupant are
                    // worth the swap.
                    if (card5.param.offense <= card4.param.offense && card5.param.size >= card4.param.size) {
                        continue;
                    }
                    BF.CardSelectNG cardSelectNG = this.engine.CanCall(this.me, card5, false, this.engine.GetCurrentExecType(), current, true);
                    // The one acceptable refusal is the single non-fatal reason
                    // AlreadyCalledToPosition, which means calling over the occupant is allowed.
                    // The cancel results of the cost and call work are not checked here.
                    if (cardSelectNG != null && !cardSelectNG.IsFatal() && cardSelectNG.results.Count == 1) {
                        if (cardSelectNG.results[0].result == BF.CardSelectNG.Result.AlreadyCalledToPosition) {
                            BF.Engine.CancelType type2;
                            BF.Engine.EffectWork work = this.CreatePayCostsWork(card5, BF.Data.Card.Cost.Type.Call, out type2);
                            BF.Engine.EffectWork work2 = this.CreateCallWork(card5, out type2);
                            this.engine.Call(this.me, card5, false, current, work, work2);
                            return;
                        }
                    }
                }
            }
        }
        // Only the first empty position is tried with a pick. If no hand card can be called there,
        // the next empty position is tried with a fresh mask.
        int[] array2 = new int[handCards.Count];
        foreach (Stage.Position pos in Stage.monsterPositions) {
            if (this.me.GetCardList(pos).Count <= 0) {
                for (int j = 0; j < handCards.Count; j++) {
                    array2[j] = ((this.engine.CanCall(this.me, handCards[j], false, this.engine.GetCurrentExecType(), pos, true) == null) ? 1 : 0);
                }
                int num6 = this.RandomSelect(array, num, num2, array2, false);
                if (num6 >= 0) {
                    Card card6 = handCards[num6];
                    BF.Engine.CancelType type;
                    BF.Engine.EffectWork work3 = this.CreatePayCostsWork(card6, BF.Data.Card.Cost.Type.Call, out type);
                    BF.Engine.EffectWork work4 = this.CreateCallWork(card6, out type);
                    this.engine.Call(this.me, handCards[num6], false, pos, work3, work4);
                    return;
                }
            }
        }
        if (this.UseSomeEvokedSkill(log, log.playTimingType)) {
            return;
        }
        this.engine.EndPlayTimingStep(this.me);
    }

    /// <summary>
    /// Drops every other monster on my field that has a size above 0, leaving the new call as the
    /// only sized monster. num and targetSize do not affect the choice.
    /// </summary>
    public void SelectDropsByMonsterSizeOver(BF.Log log, BF.Card callCard, Stage.Position callPosition, int targetSize) {
        FlowNode_FightAI flowAI = GetFlowNode(FlowNode_FightAI.Type.SelectDropsByMonsterSizeOver);
        if (flowAI != null) {
            this.isBusy = true;
            this.player.ResetVariables();
            this.player.lastCalledMonster = callCard;
            flowAI.StartPlay(log);
            return;
        }

        if (this.flowAIs != null) {
            Dbg.Error("DefaultAI!");
        }

        List<Card> list = new List<Card>();
        int num = this.engine.CalcMonsterSize(this.me, null, null, Stage.Position.Free);
        foreach (Stage.Position position in Stage.monsterPositions) {
            foreach (Card card in this.me.GetCardList(position).cards) {
                if (card == callCard) {
                    continue;
                }
                int size = card.param.size;
                if (size > 0) {
                    list.Add(card);
                    num -= size;
                }
            }
        }
        this.engine.SelectDropsByMonsterSizeOver(this.me, list);
        this.engine.EndSelectDropsByMonsterSizeOver();
    }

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
    /// Attack choice. First, the first attacker group that can legally hit the enemy flag attacks
    /// it. Monsters from each attacker position are added one at a time, so the smallest legal
    /// group is used. Otherwise, every subset of my monster positions is tried against each enemy
    /// monster in turn. The first enemy with some winning subset is attacked, with subsets picked
    /// at random by score. If no subset wins, the attack ends.
    /// </summary>
    private void SelectAttack(bool final) {
        BF.Fighter fighter = this.engine.GetFighter(this.me.anotherFighterID);
        List<Card> handCards = this.me.hand.cards;
        List<Card> list = new List<Card>();
        // This assumes the opponent's flag zone always holds a card.
        BF.Card card = fighter.flag.cards[0];

        foreach (Stage.Position current in Stage.attackerPositions) {
            list.Clear();
            foreach (Card card2 in this.me.GetCardList(current).cards) {
                list.Add(card2);
                if (this.engine.CanAttack(list, card, final) == null) {
                    this.engine.Attack(list, card);
                    return;
                }
            }
        }
        // num = 2^(number of monster positions): one bitmask for each subset. With 3 positions
        // there are 8 masks, 0 to 7.
        int num = 1;
        foreach (Stage.Position position in Stage.monsterPositions) {
            num *= 2;
        }
        int[] array = new int[num];
        int[] array2 = new int[num];

        foreach (Stage.Position pos in Stage.monsterPositions) {
            if (fighter.GetCardList(pos).Count <= 0) {
                continue;
            }
            Card card3 = fighter.GetCardList(pos).cards[0];
            for (int i = 0; i < num; i++) {
                array[i] = 0;
                array2[i] = 0;
            }

            int num2 = -1;
            int num3 = -1;
            bool flag = false;
            for (int j = 0; j < num; j++) {
                list.Clear();
                bool flag2 = false;
                for (int k = 0; k < Stage.monsterPositions.Count; k++) {
                    // Bit k of the mask selects monsterPositions[k]. Masks that include an empty
                    // position are dropped.
                    if ((j & 1 << k) == 0) {
                        continue;
                    }
                    Stage.Position pos2 = Stage.monsterPositions[k];
                    if (this.me.GetCardList(pos2).Count <= 0) {
                        flag2 = true;
                        break;
                    }
                    list.Add(this.me.GetCardList(pos2).cards[0]);
                }
                if (flag2 || this.engine.CanAttack(list, card3, final) != null) {
                    continue;
                }
                int num4 = this.engine.CalcOffense(list);
                int num5 = card3.param.defense;
                if (num4 < num5) {
                    continue;
                }
                int num6 = this.engine.CalcStrike(list);
                // Score = defense - offense - strike*1000, picked with higher scores weighted up.
                // This favours groups that barely exceed the defense and deal little strike, so no
                // more force than needed is spent. For example, defense 5000, offense 6000, strike
                // 1 gives -2000.
                array[j] = num5 - num4 - num6 * 1000;
                num2 = ((!flag) ? array[j] : Mathf.Max(num2, array[j]));
                num3 = ((!flag) ? array[j] : Mathf.Min(num3, array[j]));
                array2[j] = 1;
                flag = true;
            }
            // Masks that fail the checks keep weight 0 and are never picked. If no mask qualifies,
            // num2 and num3 stay -1, every weight is 0, and the result is -1.
            int num7 = this.RandomSelect(array, num2, num3, array2, false);
            if (num7 < 0) {
                continue;
            }
            list.Clear();
            for (int l = 0; l < Stage.monsterPositions.Count; l++) {
                if ((num7 & 1 << l) == 0) {
                    continue;
                }
                Stage.Position pos3 = Stage.monsterPositions[l];
                list.Add(this.me.GetCardList(pos3).cards[0]);
            }
            this.engine.Attack(list, card3);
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

        this.engine.EndSelectPenetrate(skills[0]);
    }

    /// <summary>
    /// Counterattacks with the first skill whose owner's offense can meet some target's defense.
    /// Among those targets it prefers the one with the highest offense + defense, skipping targets
    /// that card effects cannot destroy. If no target qualifies, it falls back to the first skill
    /// against the first target, which assumes both lists are non-empty.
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
            int num = 0;
            Card card = null;
            foreach (Card card2 in targets) {
                if (card2.param.disableDestroyByCardEffect) {
                    continue;
                }
                int defense = card2.param.defense;
                if (defense > offense) {
                    continue;
                }
                int num2 = card2.param.offense + defense;
                if (card == null || num2 > num) {
                    card = card2;
                    num = num2;
                }
            }
            if (card == null) {
                continue;
            }
            this.engine.EndSelectCounterAttack(skill, card);
            return;
        }
        this.engine.EndSelectCounterAttack(skills[0], targets[0]);
    }

    /// <summary>
    /// Casts the first legal evoked skill. Only the skill work's cancel type is checked, because
    /// the cost work's value is overwritten by the second call.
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
                BF.Engine.EffectWork work = this.CreatePayCostsWork(evokedSkill.card, BF.Data.Card.Cost.Type.Cast, out type);
                BF.Engine.EffectWork work2 = this.CreateSkillWork(evokedSkill, out type);
                if (type != BF.Engine.CancelType.NOP) {
                    continue;
                }
                this.engine.Cast(this.me, evokedSkill, work, work2);
                return;
            }
        }
        this.engine.EndPlayTimingStep(this.me);
    }

    /// <summary>
    /// Uses the first soul as a guard only when the drop comes from an attack or an enemy effect.
    /// Drops for any other reason are let through.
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

    class SelectableCard {
        public Card card;
        public int point;
    }
}
