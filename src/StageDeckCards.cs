/// <summary>
/// Shows a deck or drop-zone pile as a stack of DeckCardObject pieces whose total matches the
/// number of card ids held. Add and draw calls edit cards and raise updateReq, and Update then
/// rebuilds the model: it adds or removes single pieces and merges each run of five singles into
/// one block. On a deck, each draw plays a short slide of a temporary card, and draws that arrive
/// mid-animation are queued and started one per Update. A drop zone instead shows the top card's
/// face on a card model above the stack.
/// </summary>
public class StageDeckCards : UnityEngine.MonoBehaviour
{

	public StageFighterField field;

	public float drawAnimTime = 0.2f;

	private bool updateReq;
	
	private bool isDropZone;
	
	/// <summary>
	/// Drop zone only: face-up card model built in Start, shown above the stack with the top card's
	/// texture.
	/// </summary>
	private UnityEngine.GameObject cardModel;
	private UnityEngine.GameObject dropCardObj;

	/// <summary>
	/// Pieces in stack order, bottom first; CalcHeight sums their heights to place each one.
	/// </summary>
	private System.Collections.Generic.List < DeckCardObject > CardObjList;
	/// <summary>
	/// Draws waiting for the current animation; only their count matters, as DrawAnim takes no id.
	/// </summary>
	private System.Collections.Generic.List < int > drawQueue;

	private bool isDrawAnim;
	private UnityEngine.GameObject effect;

	private bool isEnemy;

	/// <summary>
	/// Start height of the draw animation, measured once at the first draw.
	/// </summary>
	private float defaultHeight;

    private UnityEngine.GameObject selectEffect;

    private bool alreadyCalc;

	public System.Collections.Generic.List < int > cards
	{
		get;
		private set;
	}

    /// <summary>
    /// Always reports finished, whether or not a draw animation is running.
    /// </summary>
    public bool isAnimEnd
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Fields are set right after loading, before Unity calls Start, so Start already sees
    /// isDropZone and isEnemy.
    /// </summary>
    public static StageDeckCards Create(UnityEngine.GameObject parent, StageFighterField field, bool isDropZone = false, bool isEnemy = false)
	{
		UnityEngine.GameObject prefab = StageRoot.Instance.Load(parent, "StageDeckCards");
		if (prefab == null)
		{
			return null;
		}
		StageDeckCards deckCards = prefab.GetComponent < StageDeckCards > ();
		deckCards.field = field;
		deckCards.isDropZone = isDropZone;
		deckCards.isEnemy = isEnemy;
		return deckCards;
	}

	void UpdateModel()
	{
		// Counts the cards the model shows, 1 per single and 5 per block, to compare with
		// cards.Count.
		int renderCardNum = GetRenderCardNum();

		// With 7 cards and a block plus one single shown (6), diff is 1 and one single is added;
		// OrderDeckModel then finds no run of five to merge.
		int diff = cards.Count - renderCardNum;

		if (diff > 0)
		{
			for (int i = 0; i < diff; i++)
			{
				CreateDeckModelOne();
			}
		}
		else
		if (diff < 0)
		{
			// Each removal takes one card off the top; removing a block adds four singles back, so
			// the net change is one.
			for (int i = 0; i < UnityEngine.Mathf.Abs(diff); i++)
			{
				DeleteDeckModel();
			}
		}

		OrderDeckModel();

		// ドロップゾーンの時はカードの見た目を適用する
		if (isDropZone)
		{
			UnityEngine.Renderer renderFront = cardModel.transform.Find("Front").GetComponent < UnityEngine.Renderer > ();
            
            if (renderFront != null && cards.Count > 0)
            {
				cardModel.SetActive(true);
				// The last id in cards is the top card, whose face is shown.
				BF.Data.Card cardData = field.stage.cards[cards[cards.Count - 1]].GetData();
				if(cardData != null && cardData.asset != null)
				{
					UnityEngine.Texture cardTex = ResourceManager.Instance.LoadABAsset < UnityEngine.Texture > (string.Format("{0}/card/{1}.png", cardData.asset.bundleName, cardData.asset.assetName));

                    renderFront.material.mainTexture = cardTex;
				}

				float height = CalcHeight(CardObjList.Count);

                // Sits 0.001 above the top piece so its face is not coplanar with the stack.
                cardModel.transform.localPosition = new UnityEngine.Vector3(0, height + 0.001f, 0);
            }
            else if (cards.Count <= 0)
            {
				cardModel.SetActive(false);
            }
		}
	}

	/// <summary>
	/// At most one glow exists; a repeated true keeps it, and false destroys it.
	/// </summary>
	public void StartSelectAnim(bool flag)
	{
        if (flag)
        {
            if (selectEffect != null)
            {
                return;
            }
            selectEffect = ResourceManager.Instance.LoadABAsset < UnityEngine.GameObject > ("Effect/Prefabs/Eff_card_glow_red.prefab");
            selectEffect = UnityEngine.GameObject.Instantiate(selectEffect);
            selectEffect.transform.SetParent(gameObject.transform, false);
        }
        else if (selectEffect != null)
        {
            UnityEngine.GameObject.Destroy(selectEffect);
            selectEffect = null;
        }
	}

	public void FinishSelectAnim()
	{
        if (selectEffect != null)
        {
            UnityEngine.GameObject.Destroy(selectEffect);
            selectEffect = null;
        }
	}

	public void StartAddAnim(int uniqueID)
	{
		// Only the list changes here; the pieces are rebuilt at the next Update.
		cards.Add(uniqueID);
		updateReq = true;
	}

	public void StartAddAnim(System.Collections.Generic.List < int > uniqueIDs)
	{
		foreach (int id in uniqueIDs)
		{
			StartAddAnim(id);
		}
	}

	public void StartDrawAnim(int uniqueID)
	{
		// CalcHeight of the last index sums every piece below the top one, so heights 0.1, 0.02
		// and 0.02 give 0.12. The value is kept for all later draws.
		if(!alreadyCalc)
		{
			if(CardObjList != null)
			{
				defaultHeight = CalcHeight(CardObjList.Count - 1);
			}
			alreadyCalc = true;
		}

		// Ids not in cards return here with no animation and no rebuild.
		if (cards.RemoveAll(c => c == uniqueID) <= 0)
		{
			return;
		}

		if (!isDropZone)
		{
			// Draws that arrive during an animation are queued in drawQueue and played one at a time
			// from Update.
			if (isDrawAnim)
			{
				drawQueue.Add(uniqueID);
			}
			else
			{
				StartCoroutine(DrawAnim());
			}
		}

		// The animation uses a temporary piece, so the stack itself shrinks only in the rebuild
		// this flag triggers.
		updateReq = true;
	}

	public void StartDrawAnim(System.Collections.Generic.List < int > uniqueIDs)
	{
		foreach (int id in uniqueIDs)
		{
			StartDrawAnim(id);
		}
	}

	/// <summary>
	/// Slides a temporary single 0.2 back along local z from defaultHeight over drawAnimTime, with
	/// the blur effect at the same point, then destroys both. The temporary piece is never added to
	/// CardObjList, so it does not affect counts.
	/// </summary>
	System.Collections.IEnumerator DrawAnim()
	{
		// StartCoroutine runs this body up to the first yield at once, so isDrawAnim is already
		// true when the caller or Update next checks it.
		if (isDrawAnim)
		{
			yield break;
		}

		isDrawAnim = true;

		DeckCardObject co = DeckCardObject.Create(transform, DeckCardObject.CardType.One);
		co.Initialize(true);
		co.transform.localPosition = new UnityEngine.Vector3(0, defaultHeight, 0);
		
		UnityEngine.GameObject effectInstance = UnityEngine.GameObject.Instantiate(effect);
		effectInstance.transform.SetParent(transform, false);
		effectInstance.transform.localPosition = new UnityEngine.Vector3(0, defaultHeight, 0);

		float startTime = UnityEngine.Time.timeSinceLevelLoad;
		float time = drawAnimTime;
		UnityEngine.Vector3 startPos = co.transform.localPosition;
		UnityEngine.Vector3 endPos = co.transform.localPosition;
        endPos = new UnityEngine.Vector3(endPos.x, endPos.y, endPos.z - 0.2f);

		while (true)
		{
			float diff = UnityEngine.Time.timeSinceLevelLoad - startTime;

			if (diff > time)
			{
				co.transform.localPosition = endPos;
				break;
			}

			// rate runs from 0 toward 1; past drawAnimTime the piece snaps to endPos, so a long
			// frame cannot overshoot.
			float rate = diff / time;
			co.transform.localPosition = UnityEngine.Vector3.Lerp(startPos, endPos, rate);

			yield return null;
		}
		
		UnityEngine.GameObject.Destroy(co.gameObject);
		UnityEngine.GameObject.Destroy(effectInstance.gameObject);

		isDrawAnim = false;

		yield break;
	}

	void Start()
	{
		// Must run before any add or draw, since cards and CardObjList are null until here.
		cards = new System.Collections.Generic.List < int > ();

		
		if (isDropZone)
		{
			dropCardObj = ResourceManager.Instance.Load < UnityEngine.GameObject > ("Stage/StageCard");
			cardModel = UnityEngine.GameObject.Instantiate(dropCardObj);
			cardModel.transform.SetParent(transform, false);
			// Removing StageCard leaves only the model, which this class textures itself.
			UnityEngine.GameObject.Destroy(cardModel.GetComponent < StageCard > ());
			cardModel.transform.localScale = new UnityEngine.Vector3(0.85f, 1f, 0.85f);
			cardModel.SetActive(false);
			cardModel.transform.Find("Back").gameObject.SetActive(false);
			UnityEngine.Renderer front = cardModel.transform.Find("Front").GetComponent < UnityEngine.Renderer > ();
			front.material.shader = UnityEngine.Shader.Find("Unlit/Texture");
		}

		// デッキの中のカードモデル
		CardObjList = new System.Collections.Generic.List < DeckCardObject > ();
		drawQueue = new System.Collections.Generic.List < int > ();
		isDrawAnim = false;

		// The enemy's deck uses a different blur effect; DrawAnim instantiates it on each draw.
		if (effect == null)
		{
			if (!isEnemy)
			{
				effect = ResourceManager.Instance.LoadABAsset < UnityEngine.GameObject > ("Effect/Prefabs/Eff_card_blur_s.prefab");
			}
			else
			{
				effect = ResourceManager.Instance.LoadABAsset < UnityEngine.GameObject > ("Effect/Prefabs/Eff_card_blur_s_enemy.prefab");
			}
			
		}

		UpdateModel();
	}
	
	void Update()
	{
		if (updateReq)
		{			
			updateReq = false;
			UpdateModel();
		}

		// One queued draw starts per frame and only when none is running; DrawAnim sets isDrawAnim
		// before returning here, so the next entry waits for it to finish.
		if (!isDropZone && !isDrawAnim && drawQueue != null && drawQueue.Count > 0)
		{
			drawQueue.RemoveAt(0);
			StartCoroutine(DrawAnim());
		}
	}

	DeckCardObject GetUnUseObj(DeckCardObject.CardType type)
	{
		// Returns the first piece of the given type whose isUse is false, or null; callers reuse
		// it before creating a new one.
		if (CardObjList == null || CardObjList.Count <= 0)
		{
			return null;
		}

		foreach (DeckCardObject obj in CardObjList)
		{
			if (type != obj.type)
			{
				continue;
			}

			if (obj.isUse)
			{
				continue;
			}

			return obj;
		}

		return null;
	}

	int GetRenderCardNum()
	{
		if (CardObjList == null || CardObjList.Count <= 0)
		{
			return 0;
		}

		int num = 0;
		foreach (DeckCardObject obj in CardObjList)
		{
			if (!obj.isUse)
			{
				continue;
			}

			num += (obj.type == DeckCardObject.CardType.Five) ? 5 : 1;
		}

		return num;
	}

	/// <summary>
	/// Reuses an unused single if one is listed, or else creates one, and places it just above the
	/// in-use run at the height of everything below.
	/// </summary>
	void CreateDeckModelOne()
	{
		if (CardObjList == null)
		{
			return;
		}

		DeckCardObject co = GetUnUseObj(DeckCardObject.CardType.One);
		if (co == null)
		{
			co = DeckCardObject.Create(transform, DeckCardObject.CardType.One);
			co.Initialize(true);
		}
		else
		{
			co.SetActive(true);
			CardObjList.Remove(co);
		}

		int insertIndex = FindLastUseObjIndex();

		CardObjList.Insert(insertIndex, co);
		float height = CalcHeight(insertIndex);
		co.transform.localPosition = new UnityEngine.Vector3(0, height, 0);
	}

	void DeleteDeckModel()
	{
		if (CardObjList == null || CardObjList.Count <= 0)
		{
			return;
		}

		// The piece at this index minus one is the top of the in-use run.
		int deleteIndex = FindLastUseObjIndex();

		DeckCardObject co = CardObjList[deleteIndex - 1];
		co.SetActive(false);
		CardObjList.Remove(co);

		// A block stands for five cards, so four singles replace it and the shown count drops by
		// exactly one; a lone block becomes four singles.
		if (co.type == DeckCardObject.CardType.Five)
		{
			for (int i = 0; i < 4; i++)
			{
				CreateDeckModelOne();
			}
		}

		UnityEngine.GameObject.Destroy(co.gameObject);
	}

	/// <summary>
	/// Returns the index of the first piece not in use, or Count when all are, which is where a new
	/// top piece goes.
	/// </summary>
	int FindLastUseObjIndex()
	{
		if (CardObjList == null || CardObjList.Count <= 0)
		{
			return 0;
		}

		int lastUse = 0;
		for (int index = 0; index < CardObjList.Count; index++)
		{
			if (!CardObjList[index].isUse)
			{
				lastUse = index;
				return lastUse;
			}
		}

		lastUse = CardObjList.Count;

		return lastUse;
	}

	/// <summary>
	/// Sums the heights of the pieces below index; index 2 over heights 0.1 and 0.02 gives 0.12.
	/// </summary>
	float CalcHeight(int index)
	{
		if (CardObjList == null || CardObjList.Count <= 0)
		{
			return 0f;
		}

		float height = 0f;
		for (int i = 0; i < index; i++)
		{
			height += CardObjList[i].height;
		}

		return height;
	}

	/// <summary>
	/// Merges every run of five consecutive in-use singles into one block. changeCount is the index
	/// where the current run of singles begins, and a block moves it past the run and past itself.
	/// </summary>
	void OrderDeckModel()
	{
		if (CardObjList == null || CardObjList.Count <= 0)
		{
			return;
		}

		int changeCount = 0;
		int oneCount = 0;

		for (int i = 0; i < CardObjList.Count; i++)
		{
			if (!CardObjList[i].isUse)
			{
				continue;
			}

			if (CardObjList[i].type == DeckCardObject.CardType.Five)
			{
				changeCount = changeCount + oneCount + 1;
				oneCount = 0;
			}
			else
			{
				oneCount += 1;

				if (oneCount == 5)
				{
					// The five singles sit at changeCount to changeCount + 4; removing from the
					// highest index down keeps the lower indexes valid.
					for (int x = changeCount + 4; x >= changeCount; x--)
					{
						DeckCardObject oldCO = CardObjList[x];
						oldCO.SetActive(false);
						CardObjList.Remove(oldCO);
						UnityEngine.GameObject.Destroy(oldCO.gameObject);
					}

					DeckCardObject newCO = GetUnUseObj(DeckCardObject.CardType.Five);
					if (newCO == null)
					{
						newCO = DeckCardObject.Create(transform, DeckCardObject.CardType.Five);
						newCO.Initialize(true);
						CardObjList.Insert(changeCount, newCO);
					}
					else
					{
						newCO.SetActive(true); 
						
						CardObjList.Remove(newCO);
						CardObjList.Insert(changeCount, newCO);
					}

					float height = CalcHeight(changeCount);
					newCO.transform.localPosition = new UnityEngine.Vector3(0, height, 0);

					// Six singles reach oneCount 5 at i 4, indexes 0 to 4 become a block at index
					// 0, and block plus single remain.
					changeCount++;
					oneCount = 0;
					// The list shrank by four; go on from the entry after the new Five.
					i = changeCount - 1;
				}
			}
		}
	}
}
