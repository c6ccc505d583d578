/// <summary>
/// Keeps the stack of StageCard children on one field slot and passes card commands on to them. The
/// cards list holds uniqueIDs from bottom to top. Add, insert and remove calls edit that list,
/// create or destroy the matching children and raise updateReq, and Update then restacks every card
/// once. Most other methods search the children with GetComponentsInChildren on each call and
/// forward to those whose uniqueID matches. A move plays an out effect here, waits, plays an in
/// effect on the slot the card's state now names, and then removes the card from this slot.
/// </summary>
public class StageCardManager : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Supplies stage in Start and, during a move, the destination slot's manager.
    /// </summary>
    public StageFighterField field;

    private Stage stage;

    /// <summary>
    /// Holds at most one attack arrow; SelectAttackEffect does nothing while this is set.
    /// </summary>
    private AttackArrow effect;

    public BF.Stage.Position position;

    /// <summary>
    /// Raised by add, insert and remove; Update clears it and restacks, so several changes in one
    /// frame cost a single pass.
    /// </summary>
    private bool updateReq;

    public delegate void OnCallback();

    /// <summary>
    /// False while any child StageCard still reports an unfinished animation; a slot with no
    /// children counts as finished.
    /// </summary>
    public bool isAnimEnd
    {
        get
        {
            StageCard[] stageCards = gameObject.GetComponentsInChildren < StageCard > ();
            foreach (StageCard stageCard in stageCards)
            {
                if (!stageCard.isAnimEnd)
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// A second call before FinishSelectAttackEffect keeps the first arrow and its original
    /// targets.
    /// </summary>
    public void SelectAttackEffect(UnityEngine.Transform basePos, UnityEngine.Transform targetPos, bool isCollaborate, bool isEnemy)
    {
        if (effect == null)
        {
            effect = AttackArrow.Create(basePos, targetPos, transform, isCollaborate, isEnemy);
        }
    }

    /// <summary>
    /// Clearing the field lets the next SelectAttackEffect build a fresh arrow.
    /// </summary>
    public void FinishSelectAttackEffect()
    {
        if (effect != null)
        {
            effect.Delete();
            effect = null;
        }
    }

    public void StartFrontAnim(bool flag)
    {
        StageCard[] stageCards = gameObject.GetComponentsInChildren < StageCard > ();
        foreach (StageCard stageCard in stageCards)
        {
            stageCard.SetFront(flag);
        }
    }

    /// <summary>
    /// Only children whose uniqueID appears in uniqueIDs are flipped; the rest keep their current
    /// face.
    /// </summary>
    public void StartFrontAnim(bool flag, System.Collections.Generic.List < int > uniqueIDs)
    {
        StageCard[] stageCards = gameObject.GetComponentsInChildren < StageCard > ();
        foreach (StageCard stageCard in stageCards)
        {
            if (!uniqueIDs.Contains(stageCard.uniqueID))
            {
                continue;
            }
            stageCard.SetFront(flag);
        }
    }

    /// <summary>
    /// Every child with a matching uniqueID gets the same callback; with no match the callback
    /// never runs.
    /// </summary>
    public void PlayOneshotEffect(StageCard.OneshotEffect type, int uniqueID, OneshotPtcl.OnFinish callback = null)
    {
        StageCard[] stageCards = gameObject.GetComponentsInChildren < StageCard > ();
        foreach (StageCard stageCard in stageCards)
        {
            if (uniqueID != stageCard.uniqueID)
            {
                continue;
            }
            stageCard.PlayOneshotEffect(type, callback);
        }
    }

    /// <summary>
    /// カードが移動した時のエフェクト
    /// </summary>
    public void PlayMoveOut()
    {
        // The effect is parented to this slot at zero local offset, independent of any one card.
        UnityEngine.GameObject prefab = ResourceManager.Instance.LoadABAsset < UnityEngine.GameObject > ("Effect/Prefabs/Eff_card_move_out.prefab");
        prefab = UnityEngine.GameObject.Instantiate(prefab);
        prefab.transform.SetParent(transform, false);
    }

    /// <summary>
    /// The callback is handed to the effect's OneshotPtcl; WaitMoveEffect depends on it running to
    /// end its wait.
    /// </summary>
    public void PlayMoveIn(OneshotPtcl.OnFinish callback)
    {
        UnityEngine.GameObject prefab = ResourceManager.Instance.LoadABAsset < UnityEngine.GameObject > ("Effect/Prefabs/Eff_card_move_in.prefab");
        prefab = UnityEngine.GameObject.Instantiate(prefab);
        prefab.transform.SetParent(transform, false);
        prefab.GetComponent < OneshotPtcl > ().SetCallBack(callback);
    }

    /// <summary>
    /// For each id, the first child holding it plays the out effect, hides its monster and starts
    /// its own wait. Ids not on this slot are skipped, so the callback runs once per id found: with
    /// ids 3 and 7 and only 3 here, one wait starts and the callback fires once.
    /// </summary>
    public void PlayMoveEffect(System.Collections.Generic.List < int > uniqueIDs, OnCallback callback)
    {
        StageCard[] stageCards = gameObject.GetComponentsInChildren < StageCard > ();
        bool found = false;

        StageCard target = null;
        foreach (int id in uniqueIDs)
        {
            found = false;
            foreach (StageCard stageCard in stageCards)
            {
                if (id != stageCard.uniqueID)
                {
                    continue;
                }
                PlayMoveOut();
                target = stageCard;
                stageCard.SetMonsterVisible(false);
                stageCard.PlayMoveEffect();
                found = true;

                break;
            }

            // Only an id found on this slot starts a wait.
            if (stageCards == null || stageCards.Length <= 0 || !found)
            {
                continue;
            }

            // target is passed by value, so each wait keeps the card found in this iteration even
            // after target is reassigned for the next id.
            StartCoroutine(WaitMoveEffect(id, target, callback));
        }
    }

    private System.Collections.IEnumerator WaitMoveEffect(int uniqueID, StageCard target, OnCallback callback)
    {
        // The half-second delay lets the out effect play before the destination starts its in
        // effect.
        yield return new UnityEngine.WaitForSeconds(0.5f);

        bool isFinish = false;

        BF.Card card = stage.cards[uniqueID];
        // The destination is whichever slot the card's state names when the delay ends; if that is
        // still this slot, the in effect plays here.
        StageCardManager destination = field.GetStageCardManager(card.state.position);

        // Runs when the destination's effect finishes, but StartRemoveAnim is this slot's, so the
        // card leaves the source stack only after the in effect ends.
        destination.PlayMoveIn(() =>
        {
            if (target != null)
            {
                target.FinishMove();
            }

            StartRemoveAnim(uniqueID);

            if (callback != null)
            {
                callback();
            }

            isFinish = true;
            return;
        });

        // Yields once per frame until the in effect's callback sets isFinish; if it never calls
        // back, this coroutine never ends.
        while (true)
        {
            if (isFinish)
            {
                break;
            }

            yield return null;
        }

        yield break;
    }

    public void PlaySelectEffect()
    {
        UnityEngine.GameObject prefab = ResourceManager.Instance.LoadABAsset < UnityEngine.GameObject > ("Effect/Prefabs/Eff_glow_hex_red_1time.prefab");
        // Returns without an effect when the asset fails to load.
        if (prefab == null)
        {
            return;
        }
        prefab = UnityEngine.GameObject.Instantiate(prefab);
        prefab.transform.SetParent(transform, false);
    }

    /// <summary>
    /// Falls back to the slot's own transform when no child holds the id, so callers always get a
    /// transform to aim at.
    /// </summary>
    public UnityEngine.Transform GetMonsterTransform(int uniqueID)
    {
        StageCard[] stageCards = gameObject.GetComponentsInChildren < StageCard > ();
        foreach (StageCard stageCard in stageCards)
        {
            if (uniqueID != stageCard.uniqueID)
            {
                continue;
            }
            return stageCard.GetMonsterTransform();
        }
        return gameObject.transform;
    }

    /// <summary>
    /// Same fallback as GetMonsterTransform, but returns the card object's transform rather than
    /// its monster's.
    /// </summary>
    public UnityEngine.Transform GetCardTransform(int uniqueID)
    {
        StageCard[] stageCards = gameObject.GetComponentsInChildren < StageCard > ();
        foreach (StageCard stageCard in stageCards)
        {
            if (uniqueID != stageCard.uniqueID)
            {
                continue;
            }
            return stageCard.gameObject.transform;
        }
        return gameObject.transform;
    }

    public void CreateStayEffect(int uniqueID)
    {
        StageCard[] stageCards = gameObject.GetComponentsInChildren < StageCard > ();
        foreach (StageCard stageCard in stageCards)
        {
            if (uniqueID != stageCard.uniqueID)
            {
                continue;
            }
            stageCard.CreateStayEffect();
        }
    }

    public void CreateMonster(int uniqueID, bool is3D)
    {
        StageCard[] stageCards = gameObject.GetComponentsInChildren < StageCard > ();
        foreach (StageCard stageCard in stageCards)
        {
            if (uniqueID != stageCard.uniqueID)
            {
                continue;
            }
            stageCard.CreateMonster(uniqueID, is3D);
        }
    }

    public void StartSelectAnim(bool flag, int uniqueID)
    {
        StageCard[] stageCards = gameObject.GetComponentsInChildren < StageCard > ();
        foreach (StageCard stageCard in stageCards)
        {
            if (uniqueID != stageCard.uniqueID)
            {
                continue;
            }
            stageCard.StartSelectEffect(flag);
        }
    }

    /// <summary>
    /// Clears the selection effect on every child, whatever it was selected for.
    /// </summary>
    public void FinishSelectAnim()
    {
        StageCard[] stageCards = gameObject.GetComponentsInChildren < StageCard > ();
        foreach (StageCard stageCard in stageCards)
        {
            stageCard.StartSelectEffect(false);
        }
    }

    /// <summary>
    /// uniqueID -1, the default, applies the flag to every child; any other value touches only
    /// children with that id.
    /// </summary>
    public void SetPostEffect(bool flag, int uniqueID = -1)
    {
        StageCard[] stageCards = gameObject.GetComponentsInChildren < StageCard > ();
        foreach (StageCard stageCard in stageCards)
        {
            if (uniqueID != -1 && uniqueID != stageCard.uniqueID)
            {
                continue;
            }
            stageCard.SetPostEffect(flag);
        }
    }

    /// <summary>
    /// Same -1 rule as SetPostEffect.
    /// </summary>
    public void SetMonsterVisible(bool flag, int uniqueID = -1)
    {
        StageCard[] stageCards = gameObject.GetComponentsInChildren < StageCard > ();
        foreach (StageCard stageCard in stageCards)
        {
            if (uniqueID != -1 && uniqueID != stageCard.uniqueID)
            {
                continue;
            }
            stageCard.SetMonsterVisible(flag);
        }
    }

    public void StartStandAnim(bool flag, bool now)
    {
        StageCard[] stageCards = gameObject.GetComponentsInChildren < StageCard > ();
        foreach (StageCard stageCard in stageCards)
        {
            stageCard.SetStand(flag, now);
        }
    }

    /// <summary>
    /// now is passed through unchanged; this overload skips children whose uniqueID is not in
    /// uniqueIDs.
    /// </summary>
    public void StartStandAnim(bool flag, System.Collections.Generic.List < int > uniqueIDs, bool now)
    {
        StageCard[] stageCards = gameObject.GetComponentsInChildren < StageCard > ();
        foreach (StageCard stageCard in stageCards)
        {
            if (uniqueIDs.FindIndex(u => u == stageCard.uniqueID) < 0)
            {
                continue;
            }
            stageCard.SetStand(flag, now);
        }
    }

    public void AttachStand(System.Collections.Generic.List < int > uniqueIDs)
    {
        StageCard[] stageCards = gameObject.GetComponentsInChildren < StageCard > ();
        foreach (StageCard stageCard in stageCards)
        {
            if (uniqueIDs.FindIndex(u => u == stageCard.uniqueID) < 0)
            {
                continue;
            }
            stageCard.AttachStand();
        }
    }

    /// <summary>
    /// カードの状態が有効な場合はそのカードのエフェクト再生
    /// </summary>
    /// <param name="isMyTurn">Is my turn.</param>
    public void ChangeRenderStatus(bool isMyTurn)
    {
        StageCard[] stageCards = gameObject.GetComponentsInChildren < StageCard > ();
        foreach (StageCard stageCard in stageCards)
        {
            stageCard.ChangeRenderStatus(isMyTurn);
        }
    }

    /// <summary>
    /// カードのステータスを更新
    /// </summary>
    public void ChangeCardStatus(int uniqueID, BF.SBoostParam param, int soulNum, bool renderDshare)
    {
        // Every child with the id receives the same parameters.
        StageCard[] stageCards = gameObject.GetComponentsInChildren < StageCard > ();

        for (int i = 0; i < stageCards.Length; i++)
        {
            if (stageCards[i].uniqueID == uniqueID)
            {
                stageCards[i].ChangeStatus(param, soulNum, renderDshare);
            }
        }
    }

    /// <summary>
    /// Card uniqueIDs in stack order, index 0 at the bottom; UpdatePosition turns each index into a
    /// height and a render index.
    /// </summary>
    public System.Collections.Generic.List < int > cards
    {
        get;
        private set;
    }

    /// <summary>
    /// The new card goes on top; its position is applied at the next Update, not here.
    /// </summary>
    public void StartAddAnim(int uniqueID, StageCard.AppearType appearType = StageCard.AppearType.Normal, BF.Skill effect = null, bool renderAtk = true)
    {
        cards.Add(uniqueID);

        StageCard.Create(gameObject, stage, uniqueID, appearType, effect, renderAtk);

        updateReq = true;
    }

    public void StartInsertAnim(int index, int uniqueID)
    {
        // Inserting shifts later cards up one place; List.Insert throws
        // ArgumentOutOfRangeException for an index beyond Count.
        cards.Insert(index, uniqueID);

        StageCard.Create(gameObject, stage, uniqueID, StageCard.AppearType.Normal, null, true);

        updateReq = true;
    }

    /// <summary>
    /// 配置されているカードを削除する
    /// </summary>
    public void StartClearAnim()
    {
        // Remove always succeeds for cards[0] and deletes every copy of it, so the count drops
        // each pass and the loop ends.
        while (cards.Count > 0)
        {
            StartRemoveAnim(cards[0]);
        }
    }

    /// <summary>
    /// Removes every list entry equal to uniqueID and destroys every child holding it; if the id is
    /// not listed, children are left alone and false is returned.
    /// </summary>
    private bool Remove(int uniqueID)
    {
        if (cards.RemoveAll(c => c == uniqueID) <= 0)
        {
            return false;
        }
        
        StageCard[] stageCards = gameObject.GetComponentsInChildren < StageCard > ();
        for (int i = 0; i < stageCards.Length; i++)
        {
            if (stageCards[i].uniqueID == uniqueID)
            {
                // Unity defers Destroy to the end of the frame, but UpdatePosition walks cards
                // rather than children, so a card still pending destruction is not restacked.
                UnityEngine.GameObject.Destroy(stageCards[i].gameObject);
            }
        }
        
        return true;
    }

    public void StartRemoveAnim(int uniqueID)
    {
        // The result is ignored, so updateReq is raised even when the id was not on this slot.
        Remove(uniqueID);

        updateReq = true;
    }

    public void StartRemoveAnim(System.Collections.Generic.List < int > uniqueIDs)
    {
        foreach (int id in uniqueIDs)
        {
            StartRemoveAnim(id);
        }
    }

    /// <summary>
    /// Places each listed card at height index times Stage.CardDepth and gives it that index as
    /// render order, so three cards sit at 0, CardDepth and 2 × CardDepth. Each id in cards needs a
    /// StageCard child, which StartAddAnim and StartInsertAnim create alongside each entry.
    /// </summary>
    void UpdatePosition()
    {
        StageCard[] stageCards = gameObject.GetComponentsInChildren < StageCard > ();

        for (int i = 0; i < cards.Count; i++)
        {
            StageCard stageCard = null;
            foreach (StageCard c in stageCards)
            {
                if (c.uniqueID == cards[i])
                {
                    stageCard = c;
                    break;
                }
            }

            // Only y is rewritten; x and z keep whatever the card already had.
            UnityEngine.Vector3 pos = stageCard.gameObject.transform.localPosition;
            pos.y = i * Stage.CardDepth;

            stageCard.gameObject.transform.localPosition = pos;

            stageCard.SetRenderIndex(i);
        }
    }

    /// <summary>
    /// Must run before any add or insert, since cards is null until here; field must already be
    /// assigned to supply stage.
    /// </summary>
    void Start()
    {
        cards = new System.Collections.Generic.List < int > ();

        stage = field.stage;
    }

    void Update()
    {
        if (updateReq)
        {
            updateReq = false;
            UpdatePosition();
        }
    }
}
