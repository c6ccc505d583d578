/*
 * Keeps an ordered list of card IDs for a hand or a gauge and lays out one StageCard child per ID.
 * Hand changes take effect at once, and the layout is redone on the next Update. Gauge changes run
 * as staggered coroutines; while one batch runs, later batches wait in gaugeAnimCach and Update
 * starts them oldest first. isAnimEnd turns false while a gauge batch runs and true when its last
 * card finishes. Start must run before any add or remove, because it creates the list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StageCardList : MonoBehaviour
{
	/// <summary>
	/// カードリストの種類.
	/// </summary>
	public enum listType
	{
		Hand = 0,   // 手札.
		Gauge,      // ゲージ.
	}

	/// <summary>
	/// One pending gauge batch: its direction and the IDs, held until the running batch ends.
	/// </summary>
	public class GaugeAnimCachData
	{
		public enum Type
		{
			Add = 0,
			Remove,
		}
		public Type type;
		public List<int> ids;
		public GaugeAnimCachData(Type type, List<int> ids)
		{
			this.type = type;
			this.ids  = ids;
		}
	}

	public bool front;
	private bool isAnimFinish;
	/// <summary>
	/// Backed by isAnimFinish, which the gauge coroutines write directly.
	/// </summary>
	public bool isAnimEnd
	{
		get { return isAnimFinish; }
		private set { isAnimFinish = value; }
	}
	public bool hide;
	public List<int> cards { get; private set; }
	/// <summary>
	/// Upper limit on the row's total width; longer lists overlap.
	/// </summary>
	public float width = Stage.CENTI(50);
	public float removeAnimTime = 0.2f;
	public float addAnimTime = 0.2f;
	private Stage stage;
	public StageFighterField field;

	/// <summary>
	/// Each ID gets a slot of width/count, and the row is capped at this.width. With an empty list
	/// the loop does not run, so the division result is unused.
	/// </summary>
	private void UpdateModel()
	{
		if (hide)
		{
			return;
		}

		float width = cards.Count * Stage.CardWidth;
		if ( type == listType.Gauge )
		{
			width = cards.Count * (Stage.CardWidth * 0.3f);
		}

		width = Mathf.Min(width, this.width);

		float w = width / cards.Count;

		// Passing true includes inactive cards, so cards hidden with Hide still take their slot.
		StageCard[] stageCards = gameObject.GetComponentsInChildren<StageCard>(true);
		for (int i = 0; i < cards.Count; i++)
		{
			// カードリストに含まれるカードから対象を探す.
			StageCard stageCard = null;
			foreach( StageCard c in stageCards  )
			{
				if( c.uniqueID == cards[i] ){
					stageCard = c;
					break;
				}
			}

			// An ID still waiting in an add coroutine has no child card yet; AddAnim places it.
			if (stageCard == null)
			{
				// An ID still waiting in an add coroutine has no child card yet; AddAnim places
				// it.
				continue;
			}
			var pos = stageCard.gameObject.transform.localPosition;
			if ( type == listType.Gauge )
			{
				// A gauge grows rightward from the origin: with w = 0.3 the cards sit at 0, 0.3,
				// 0.6.
				pos.x = ( w * i );
			}
			else
			{
				// A hand is centred on the origin: width 3 with 3 cards gives w = 1 and x = -1, 0,
				// 1.
				pos.x = -width * 0.5f + w * i + w * 0.5f;
			}
			stageCard.gameObject.transform.localPosition = pos;
			stageCard.SetRenderIndex(i);
		}
	}

	public bool sort;
	[SerializeField]
	private listType type = listType.Hand;
	private bool updateModelReq;

	/// <summary>
	/// The sort key is the card data's id, so the same card kind groups together.
	/// </summary>
	private int GetSortID(int uniqueID)
	{
		BF.Data.Card card = stage.cards[uniqueID].GetData();
		return card.id;
	}

	// 即時にリストに追加(カード生成もしちゃう).
	private void Add(int uniqueID)
	{
		cards.Add(uniqueID);
		if (sort)
		{
			// Sorts in ascending order of data id.
			cards.Sort((a, b) =>
			{
				return GetSortID(a) - GetSortID(b);
			});
		}
		if (!hide)
		{
			StageCard.Create(gameObject, stage, uniqueID);
		}
	}

	// 即時にリストから削除(カード削除もしちゃう).
	private bool Remove(int uniqueID)
	{
		// Every copy of the ID is removed. If none was present, it returns false and no card
		// object is touched.
		if (cards.RemoveAll(c => (c == uniqueID)) <= 0)
		{
			return false;
		}

		StageCard[] stageCards = gameObject.GetComponentsInChildren<StageCard>(true);
		for (int i = 0; i < stageCards.Length; i++)
		{
			if (stageCards[i].uniqueID == uniqueID)
			{
				Destroy(stageCards[i].gameObject);
			}
		}

		return true;
	}

	// もう触られないのでカードを非表示.
	public void Hide(int uniqueID)
	{
		// Only active children are searched, so a card that is already hidden is skipped.
		StageCard[] stageCards = gameObject.GetComponentsInChildren<StageCard>();
		for (int i = 0; i < stageCards.Length; i++)
		{
			if (stageCards[i].uniqueID != uniqueID)
			{
				continue;
			}
			stageCards[i].gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Delay between successive cards in one gauge batch.
	/// </summary>
	public float animDistance;

	public void StartAddAnim(int uniqueID)
	{
		Add(uniqueID);

		updateModelReq = true;
	}

	/// <summary>
	/// A hand processes each ID at once, while a gauge animates the whole batch.
	/// </summary>
	public void StartAddAnim(List<int> uniqueIDs)
	{
		if (type == listType.Hand)
		{
			foreach (int id in uniqueIDs)
			{
				StartAddAnim(id);
			}
		}
		else
		{
			StartGaugeAnim(uniqueIDs, GaugeAnimCachData.Type.Add);
		}
	}

	public void StartRemoveAnim(int uniqueID)
	{
		Remove(uniqueID);

		updateModelReq = true;
	}
	
	public void StartRemoveAnim(List<int> uniqueIDs)
	{
		if (type == listType.Hand)
		{
			foreach (int id in uniqueIDs)
			{
				StartRemoveAnim(id);
			}
		}
		else
		{
			StartGaugeAnim(uniqueIDs, GaugeAnimCachData.Type.Remove);
		}
	}

	/// <summary>
	/// True from the start of a gauge batch until its last coroutine finishes.
	/// </summary>
	private bool isGaugeAnim;
	private List<GaugeAnimCachData> gaugeAnimCach;

	// ゲージで複数アニメ.割とキャッシュ処理とか挟んだりしてるので特殊な処理になってる感じ.
	private void StartGaugeAnim(List<int> uniqueIDs, GaugeAnimCachData.Type type)
	{
		// An empty batch is dropped and does not enter the queue.
		if (0 >= uniqueIDs.Count)
		{
			return;
		}

		// Queued only once Start has created the cache. Before that, the batch is dropped.
		if (isGaugeAnim)
		{
			if (null != gaugeAnimCach)
			{
				GaugeAnimCachData cachData = new GaugeAnimCachData(type, uniqueIDs);
				gaugeAnimCach.Add(cachData);
			}
		}
		else
		{
			isAnimFinish = false;
			isGaugeAnim = true;
			float time = 0f;
			// The waits are staggered: with animDistance 0.1 and three IDs, the cards start after
			// 0, 0.1 and 0.2 seconds.
			for (int i = 0; i < uniqueIDs.Count; ++i)
			{
				// The last ID starts latest, and its coroutine ends the batch and clears the
				// flags.
				bool isLast = (uniqueIDs.Count - 1) == i;

				if (type == GaugeAnimCachData.Type.Add)
				{
					// アニメ前に追加しとかないと座標取れない.
					cards.Add(uniqueIDs[i]);
					if (sort)
					{
						cards.Sort((a, b) =>
						{
							return GetSortID(a) - GetSortID(b);
						});
					}

					StartCoroutine(AddAnim(uniqueIDs[i], time, isLast));
				}
				else if (type == GaugeAnimCachData.Type.Remove)
				{
					// アニメ前に削除.
					cards.RemoveAll(c => (c == uniqueIDs[i]));

					StartCoroutine(RemoveAnim(uniqueIDs[i], time, isLast));
				}
				time += animDistance;
			}
		}
	}

	/// <summary>
	/// Computes the gauge slot for the new card, creates it there raised by 0.1 in z, and slides it
	/// into place over addAnimTime.
	/// </summary>
	IEnumerator AddAnim(int id, float waitTime, bool isLast)
	{
		// 時間差アニメ.
		yield return new WaitForSeconds(waitTime);

		// A hidden list creates no card objects, but the last coroutine still ends the batch.
		if (hide)
		{
			if (isLast)
			{
				isGaugeAnim = false;
				isAnimFinish = true;
			}
			yield break;
		}

		float width = cards.Count * Stage.CardWidth;
		width = cards.Count * ( Stage.CardWidth * 0.3f);
		width = Mathf.Min(width, this.width);

		float w = width / cards.Count;

		// ゲージなので長さ足りないなら開始位置をずらす.
		Vector3 targetPos = new Vector3();
		int index = 0;
		// The slot comes from the ID's index in the sorted list at the time this runs, not when it
		// was queued.
		for (int i = 0; i < cards.Count; ++i)
		{
			if (id != cards[i])
			{
				continue;
			}
			targetPos = new Vector3(){ x = w * i, };
			index = i;
			break;
		}

		// カード生成.
		StageCard card = StageCard.Create(this.gameObject, stage, id);
		card.SetRenderIndex(index);
		card.PlayOneshotEffect(StageCard.OneshotEffect.AddGauge);

		float startTime = Time.timeSinceLevelLoad;
		float time = addAnimTime;
		
		// 生成位置は補正上げて配置.
		Vector3 startPos = targetPos;
		startPos = new Vector3(startPos.x, startPos.y, startPos.z + 0.1f);
		Vector3 endPos = targetPos;
		while (true)
		{
			float diff = Time.timeSinceLevelLoad - startTime;
			if (diff > time)
			{
				card.transform.localPosition = endPos;
				break;
			}

			// rate goes from 0 to 1. When diff passes time, the card is set to endPos exactly and
			// the loop stops.
			float rate = diff / time;
			card.transform.localPosition = Vector3.Lerp(startPos, endPos, rate);

			yield return null;
		}

		if (isLast)
		{
			isGaugeAnim = false;
			isAnimFinish = true;
		}

		updateModelReq = true;
	}

	/// <summary>
	/// Plays the gauge down effect, slides the card 0.1 in z over removeAnimTime, and then destroys
	/// it. The ID was already removed from the list.
	/// </summary>
	IEnumerator RemoveAnim(int id, float waitTime, bool isLast)
	{
		// 時間差アニメ.
		yield return new WaitForSeconds(waitTime);

		// 削除アニメ.
		StageCard targetCard = null;
		// This local array hides the field of the same name, so the loops below see only child
		// objects.
		StageCard[] cards = gameObject.GetComponentsInChildren<StageCard>();
		for (int i = 0; i < cards.Length; i++)
		{
			if (cards[i].uniqueID == id)
			{
				targetCard = cards[i];
				cards[i].PlayOneshotEffect(StageCard.OneshotEffect.LessGauge);
			}
		}

		if (null != targetCard)
		{
			float startTime = Time.timeSinceLevelLoad;
			float time = removeAnimTime;

			// 削除位置は補正上げて配置.
			Vector3 startPos = targetCard.transform.localPosition;
			Vector3 endPos = targetCard.transform.localPosition;
			endPos = new Vector3(endPos.x, endPos.y, endPos.z + 0.1f);

			while (true)
			{
				float diff = Time.timeSinceLevelLoad - startTime;
				if (diff > time)
				{
					targetCard.transform.localPosition = endPos;
					break;
				}

				float rate = diff / time;
				targetCard.transform.localPosition = Vector3.Lerp(startPos, endPos, rate);

				yield return null;
			}
		}

		// Any card with the ID is destroyed, even if none was found before the slide.
		for (int i = 0; i < cards.Length; i++)
		{
			if (cards[i].uniqueID == id)
			{
				Destroy(cards[i].gameObject);
			}
		}

		if (isLast)
		{
			isGaugeAnim = false;
			isAnimFinish = true;
		}

		updateModelReq = true;
	}

	/// <summary>
	/// The list is created here, so nothing may add or remove before Start.
	/// </summary>
	void Start()
	{
		cards = new List<int>();
		stage = field.stage;
		isAnimEnd = true;
		UpdateModel();

		gaugeAnimCach = new List<GaugeAnimCachData>();
		isGaugeAnim = false;
		isAnimFinish = true;
	}

	/// <summary>
	/// A layout request runs at most once per frame, however many changes set it.
	/// </summary>
	void Update()
	{
		if (updateModelReq)
		{
			updateModelReq = false;
			UpdateModel();
		}

		// キャッシュが残っていたらアニメさせる.
		if( type == listType.Gauge && !isGaugeAnim )
		{
			if (null != gaugeAnimCach && gaugeAnimCach.Count > 0 )
			{
				// Only one queued batch starts per frame, and only when no batch is running.
				StartGaugeAnim(gaugeAnimCach[0].ids, gaugeAnimCach[0].type);
				gaugeAnimCach.RemoveAt(0);
			}
		}
	}
}
