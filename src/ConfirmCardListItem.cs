/*
 * Displays one card thumbnail inside ConfirmCardList. Create loads the item prefab under a parent,
 * and Start loads the card art and wires the button. Normally a click calls the callback at once
 * with the card and SameCardIndex. In drop-zone mode a click spawns a select effect instead;
 * Update fires the callback when the effect's animation reaches 30% (or at once if it has no
 * Animator) and destroys the effect 0.1 seconds later.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConfirmCardListItem : MonoBehaviour {

	public delegate void OnCallback(BF.Card card,int index = -1);
	private OnCallback callback;
	public BF.Card card;
	public GameObject effectobj;
	public Image cardImage;
	private GameObject effect;

	// ドロップゾーンか
	private bool isDropCard;

	//終了ウェイトの後処理
	private	bool waitDelete = false;
	//終了ウェイト
	private float finishCount=0;

	//終了ウェイトの経過時間計測。
	private float currentTime=0;


	//同じカードのグループがあった時に使う番号
	private int sameCardIndex = -1;
	public int SameCardIndex{
		get{return sameCardIndex;}
		set{sameCardIndex = value;}
	}

	public static ConfirmCardListItem Create(GameObject parent,BF.Card card) {

		GameObject instance = UIRoot.Instance.Load(parent, "Fight/ConfirmCards/ConfirmCardListitem");
		
		if(instance == null)
		{
			return null;
		}
		
		ConfirmCardListItem cardListItem = instance.GetComponent<ConfirmCardListItem>();
		if(cardListItem == null) {
			GameObject.Destroy(instance);
			return null;
		}
		cardListItem.card = card;

		return cardListItem;
	}

	public void Delete(){
		GameObject.Destroy(this.gameObject);
	}

	public void SetCallback(OnCallback callback) {
		this.callback = callback;
	}

	// ドロップゾーンの際に呼ぶ
	public void SetType(bool isDropCard) {
		this.isDropCard = isDropCard;
	}
	public void StartEmphasis()
	{
		effectobj.SetActive(true);
	}

	/// <summary>
	/// Returns early while an effect exists, so repeated clicks during the animation spawn nothing
	/// more.
	/// </summary>
	private void StartSelectAnim() {
		if(effect != null)
		{
			return;
		}
		effect = ResourceManager.Instance.LoadABAsset<GameObject>("Effect/Prefabs/ui_gauge_select.prefab");
		effect = GameObject.Instantiate(effect);
		effect.transform.SetParent(transform, false);
		effect.transform.localEulerAngles = new Vector3 (0, 0, 90);
		effect.transform.localScale = new Vector3 (0.8f, 0.8f, 1);
	}
	// Use this for initialization
	void Start () {
		Sprite sprite = ResourceManager.Instance.LoadABAsset<Sprite>(card.GetData().asset.bundleName + "/card/" + card.GetData().asset.assetName + ".png");
		cardImage.sprite = sprite;


		Button button = GetComponent<Button>();


		button.onClick.AddListener(
			() => {
				if(!isDropCard) {
					if(callback !=null)
					{	
						callback(card,sameCardIndex);
					}
				} else {
					StartSelectAnim();
				}
			});
	}
	
	// Update is called once per frame
	void Update () {

		if(effect != null && !waitDelete)
		{	
			Animator anim = effect.GetComponent<Animator>();

			//アニメーションがある場合。
			if(anim != null)
			{
				if(anim.GetCurrentAnimatorStateInfo(0).IsName("card_selectglow"))
				{
					// Once normalizedTime reaches 0.3, waitDelete becomes true and this block
					// stops running, so the callback fires only once per effect.
					if(anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.3f)
					{
						if(callback !=null)
						{
							callback(card,sameCardIndex);
						}
						
						//0.1秒間狙射を無効にしてボタンのオンオフを延長。
						finishCount = 0.1f;
						waitDelete = true;
						
					}
				}
			}
			else//アニメーションがない場合
			{
				// Without an Animator the effect is removed and the callback fires in the same
				// frame.
				GameObject.Destroy(effect.gameObject);
				effect = null;
				if(callback != null)
				{
					callback(card,sameCardIndex);
				}
			}
		}
		if(waitDelete == true){
			// currentTime grows from 0 each frame until it reaches finishCount (0.1 s); then the
			// effect is destroyed and the timer state is reset for the next click.
			currentTime += Time.deltaTime;
			if(currentTime >= finishCount){
				GameObject.Destroy(effect.gameObject);
				effect = null;
				waitDelete=false;
				finishCount=0;
				currentTime=0;
			}
		}
	}
}
