/*
 * Builds a panel that shows one card in detail. Create loads and instantiates the prefab, then
 * stores the card, the viewing fighter and an optional highlighted skill index. Unity's Start then
 * fills every label, image and layout offset from the card data. GetCardText builds the skill text
 * from pre-cost descriptions, cost lines (GetCardTextCost) and skill descriptions. While it runs,
 * CreateIconDetail collects the inline icon tags it meets into iconDatas, which contentText
 * receives. ChangeTextButton switches between the skill text and the card's description text, and
 * clicking an icon turns it into a back button for the icon's detail view.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using BF;
using System;

public class ConfirmCardInfo : MonoBehaviour {
	/// <summary>
	/// Added to infoParent's left edge (offsetMin.x) for Special and SpecialMonster cards, whose
	/// art Start rotates 90 degrees.
	/// </summary>
	public float infoOffsetW = 80;


	public UIText nameText;
	public RenderImageNum sizeText;
	public RenderImageNum strikeText;
	public RenderImageNum atkText;
	public RenderImageNum defText;
	public GameObject deffenceArea;
	public UIText contentText;
	public UIText contentText2;
	public UIText skillDetail;
	public UIText illustrator;
	public Image typeImage;
	public Image cardImgae;
	public Image cardShadowImgae;
	public GameObject status;
	public Image statusBG;
	public UIText worldText;
	public UIText tribeText;
	public List<Sprite> cardTypeList;
	public RectTransform content;
	public Button ChangeTextButton;
	public bool isRenderWorld = true;
	/// <summary>
	/// Horizontal shift applied to both the card image and its shadow when the art is rotated for
	/// Special and SpecialMonster cards.
	/// </summary>
	public float specialCardOffsetX = 0;

	public GameObject infoParent;
	private BF.Card card;
	private BF.Fighter me;

	/// <summary>
	/// Filled by CreateIconDetail while GetCardText runs and handed to contentText in Start;
	/// entries are unique by path and the list is never cleared.
	/// </summary>
	private List<UIText.IconData> iconDatas = new List<UIText.IconData>();
	/// <summary>
	/// True while contentText (skill text) is the visible view and contentText2 is hidden; OnClick
	/// flips it.
	/// </summary>
	private bool isRenderDescription = false;
	/// <summary>
	/// Position, counted among Auto-usage skills only, of the skill whose description gets the
	/// highlight color; -1 turns highlighting off.
	/// </summary>
	private int changeColorSkillIndex = -1;

	/// <summary>
	/// Returns null if path is null, the load fails, or the prefab lacks this component (the
	/// instance is then destroyed). Start reads card, me and changeColorSkillIndex, so they are
	/// assigned here, before Unity calls Start.
	/// </summary>
	public static ConfirmCardInfo Create(Transform parent, string path, BF.Card card, BF.Fighter me, int changeColorSkillIndex = -1) {
		// ロードしてGameObject作成
		if(path == null)
			return null;
		GameObject instance = ResourceManager.Instance.LoadABAsset<GameObject>(path);
		if(instance == null) {
			return null;
		}
		instance = GameObject.Instantiate(instance);
		instance.transform.SetParent(parent, false);

		// インスタンス化されたゲームオブジェクトに紐付いているスクリプトを取得
		ConfirmCardInfo cardInfo = instance.GetComponent<ConfirmCardInfo>();
		if(cardInfo == null) {
			GameObject.Destroy(instance);
			return null;
		}
		cardInfo.card = card;
		cardInfo.me = me;
		cardInfo.changeColorSkillIndex = changeColorSkillIndex;
		return cardInfo;
	}

	public string GetCardTextCost(global::BF.Data.Card.Cost cost) {
		if(cost == null || cost.data == null) {
			return null;
		}
		string text = "■";
		
		switch(cost.type) {
		case BF.Data.Card.Cost.Type.Call :
			text = text + "[@SkillIcon/info_skill_cost_call:]";
			break;
		case BF.Data.Card.Cost.Type.Equip :
			text = text + "[@SkillIcon/info_skill_cost_soubi:]";
			break;
		case BF.Data.Card.Cost.Type.Cast :
			text = text + "[@SkillIcon/info_skill_cost_siyou:]";
			break;
		}

		if(cost.data.descriptions == null) {
			text += cost.data.label;
		} else {
			foreach(string data in cost.data.descriptions) {
				text += data;
			}
		}

		return text;
	}

	private bool IsDescriptionIconOnly(string[] descriptions) {
		if(descriptions == null || descriptions.Length != 1) {
			return false;
		}
		string text = descriptions[0];
		if(!text.StartsWith("[@") || !text.EndsWith("]")) {
			return false;
		}
		if(text.IndexOf("]") != (text.Length - 1)) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Builds the text in three passes: pre-cost descriptions, then Call, Cast and Equip cost
	/// lines, then each skill's descriptions. Each pass also registers icons through
	/// CreateIconDetail.
	/// </summary>
	public string GetCardText(BF.Card card, BF.Fighter me = null) {

		string text = string.Empty;
		// スキルの説明
		foreach(BF.Skill skill in card.skills) {
			if(skill.duplicated || skill.data == null) {
				continue;
			}
			//テキスト(コスト以前)
			if(skill.data.descriptionsBeforeCost != null){
				foreach(string data in skill.data.descriptionsBeforeCost) {
					text += data + "\n";
				}
				//アイコンデータ
				CreateIconDetail(skill,true);
			}else{
				continue;
			}
		}

		// Call Cost
		BF.Data.Card.Cost call = card.GetCost(BF.Data.Card.Cost.Type.Call);
		if(call != null) {
			bool isCostable = true;
			// CanPayCost is asked only when me owns this card; a non-null result whose IsFatal is
			// true marks the cost unpayable.
			if(me != null && me.fighterID == card.fighter.fighterID) {
				BF.CardSelectNG ng = card.fighter.engine.CanPayCost(me, card, call.type, BF.CardSelectNG.Type.Call);
				if(ng != null && ng.IsFatal()) {
					isCostable = false;
				}
			}
			var enableColorText = GetCardTextCost(call);
			if(isCostable) {
				text += enableColorText + "\n";
			} else {
				text += enableColorText + "\n";
			}
		}
		// Cast Cost
		BF.Data.Card.Cost cast = card.GetCost(BF.Data.Card.Cost.Type.Cast);
		if(cast != null) {
			bool isCostable = true;
			if(me != null && me.fighterID == card.fighter.fighterID) {
				BF.CardSelectNG ng = card.fighter.engine.CanPayCost(me, card, cast.type, BF.CardSelectNG.Type.Cast);
				if(ng != null && ng.IsFatal()) {
					isCostable = false;
				}
			}
			var enableColorText = GetCardTextCost(cast);
			if(isCostable) {
				text += enableColorText + "\n";
			} else {
				text += enableColorText + "\n";
			}
		}
		// Equip Cost
		BF.Data.Card.Cost equip = card.GetCost(BF.Data.Card.Cost.Type.Equip);
		if(equip != null) {
			bool isCostable = true;
			if(me != null && me.fighterID == card.fighter.fighterID) {
				BF.CardSelectNG ng = card.fighter.engine.CanPayCost(me, card, equip.type, BF.CardSelectNG.Type.Equip);
				if(ng != null && ng.IsFatal()) {
					isCostable = false;
				}
			}
			var enableColorText = GetCardTextCost(equip);
			if(isCostable) {
				text += enableColorText + "\n";
			} else {
				text += enableColorText + "\n";
			}
		}
		
		// Trim strips the trailing newline, because the skill pass below adds its own leading
		// "\n".
		text = text.Trim();

		// isUnique remembers that the previous skill was a lone icon tag, so a following icon-only
		// skill joins it on the same line. isOver makes the dashed separator appear once, before
		// the first skill with an enchant.
		bool isUnique = false;
		bool isOver	  = false;
		int descriptionArrayCount = 0; //自動実行スキル全体のカウント。
		foreach(BF.Skill skill in card.skills) {
			if(skill.duplicated || skill.data == null) {
				continue;
			}
			if (!isUnique)
			{
				text += "\n";
			}
			if (skill.enchant != null && isOver == false)
			{
				if (isUnique == false)
				{
					text += "ーーーーーーーーーーーーーーーー\n";
				}else{
					text += "\nーーーーーーーーーーーーーーーー\n";
				}
				isOver = true;
			}


			// 実行中の効果を確認するための特別な表示色表示
			bool useWorkingColor = false;
			if(changeColorSkillIndex != -1){

				if(skill.data.usage == BF.Data.Skill.Usage.Auto){

					// Example: with changeColorSkillIndex 1 and skills [Auto A, non-Auto B, Auto
					// C], A has count 0 and C has count 1, so C is highlighted.
					if(descriptionArrayCount == changeColorSkillIndex){
						useWorkingColor = true;
					}
					
					descriptionArrayCount ++;
				}
			}


			if(skill.data.descriptions != null) {
				bool descriptionIconOnly = IsDescriptionIconOnly(skill.data.descriptions);
				if(isUnique && descriptionIconOnly) {
					foreach(string data in skill.data.descriptions) {
						text += data;
					}
				} else {
					if(isUnique) {
						text += "\n";
					}
					int arrayCount = 0;
					foreach(string data in skill.data.descriptions) {
						if(!useWorkingColor){
							text += data + "\n";
						}else{

							// A highlighted skill with several description lines keeps its first
							// line uncolored and tints the rest; a single-line skill is tinted
							// whole.
							if(skill.data.descriptions.Length >1){

								if(arrayCount>0){
									text += "<color=#FFFF66FF>" + data + "</color>\n";
								}else{
									text += data + "\n";
								}
							}else{
								text += "<color=#FFFF66FF>" + data + "</color>\n";
							}
						}

						arrayCount++;
					}
				}
				// Only a skill that is a single icon tag lets the next skill continue on the same
				// line.
				isUnique = descriptionIconOnly;
				//アイコンデータ
				CreateIconDetail(skill);
			} else if (!string.IsNullOrEmpty(skill.data.displayName)){
				text += string.Empty + skill.data.displayName + "\n";
				isUnique = false;
			} else {
				text += skill.data.label + "\n";
				isUnique = false;
			}
			// Trimming after each skill drops its trailing newline. Example: two icon-only skills
			// in a row become "[@X:][@Y:]" on one line, because the second one gets no "\n".
			text = text.Trim();
		}
		text = text.Trim();
		return text;
	}

	/// <summary>
	/// Scans each description for '[' and takes the text up to the next ':' as a tag. '@' tags that
	/// are not in the excluded set become IconData entries. Every '[' is expected to have a later
	/// ':'; otherwise closeIndex is -1 and Substring throws.
	/// </summary>
	private void CreateIconDetail(BF.Skill skill,bool isBeforCost=false)
	{
		int addCount = 0; //説明文が2つ以上ある場合に追加するカウント
		//格納とチェックしているスキルの説明文です。
		string[] skillDescriptions;

		//コストの先なのかの判定です。
		if(isBeforCost == true){
			skillDescriptions = skill.data.descriptionsBeforeCost;
		}else{
			skillDescriptions = skill.data.descriptions;
		}


		// Both callers invoke this only when the chosen array is non-null.
		foreach(string data in skillDescriptions) {
			for(int i =0;i < data.Length;i++){
				//[の検索。
				if(data[i] == '['){
					//コロンの位置を見つける。
					int closeIndex = data.IndexOf(':', i + 1);

					//[@から見つけたコロンまでを格納。
					string foundData = data.Substring(i + 1, closeIndex - i - 1);

					//最初に@のデータの確認。
					//コスト関連またはアイコン焦点の場合は飛ばす。
					if(foundData.Length > 0 && foundData[0] == '@' 
					   && !(foundData.Substring(1) == "SkillIcon/info_skill_cost_call" 
					     || foundData.Substring(1) == "SkillIcon/info_skill_cost_soubi" 
					     || foundData.Substring(1) == "SkillIcon/info_skill_cost_siyou" 
					     || foundData.Substring(1) == "SkillIcon/info_skill_d" 
					     || foundData.Substring(1) == "SkillIcon/info_skill_stand")
					   ){

						//一回参照に入れ込めばOK
						//リスト探索。存在したらcontinue;
						bool find = false;
						// Skips paths already collected, including paths from earlier skills; a
						// skipped icon consumes no iconExplains entries.
						foreach (UIText.IconData icon in iconDatas)
						{
							if(foundData.Substring(1) == icon.path)
							{
								find = true;
								break;
							}
						}
						if(find == true)
						{
							// Continues the character loop, so scanning resumes after this '['.
							continue;
						}


						//リストに無い！
						UIText.IconData iconData = new UIText.IconData ();

						//[以外を格納してパスに格納しておく。
						iconData.path = foundData.Substring(1);


						//テキスト解説を格納しておく。
						string explainText = string.Empty;

							//explainTextはskill.data内にiconExplainsがnullでなかったら
							//そのあとにテキストを格納開始。
						if (skill.data.iconExplains != null){

							// addCount is shared by every new icon of this skill, and each icon
							// takes up to two iconExplains entries. Example: with {"a","b","c"}
							// the first icon gets "a<br>b<br>", the second "c<br>" and the third
							// an empty string.
							for(int ii =0;ii < 2;ii++){

								//スキルデータも入ってそうだから配列外参照はダメ絶対。
								if(addCount >= skill.data.iconExplains.Length){
									break;
								}
								explainText += skill.data.iconExplains [addCount];
								explainText += "<br>";
								addCount++;
							}
						}

						//解説文を入れ込む。
						iconData.detail = explainText;



						//コールバック関数
						iconData.callback = OnClickSkillIcon;


						iconDatas.Add (iconData);


					}

				}
			}
		}

	}

	/// <summary>
	/// Swaps which of the two text views is active and keeps isRenderDescription in step.
	/// </summary>
	public void OnClick(){
		if (isRenderDescription == true) {
			isRenderDescription = false;
			contentText.gameObject.SetActive(false);
			contentText2.gameObject.SetActive(true);
		} else {
			isRenderDescription = true;
			contentText.gameObject.SetActive(true);
			contentText2.gameObject.SetActive(false);
		} 
	}

	/// <summary>
	/// Puts the button back into toggle mode after an icon detail was shown: toggle sprite, OnClick
	/// as its only listener, contentText visible again.
	/// </summary>
	public void OnClickSkillDetail(){

		ChangeTextButton.GetComponent<Image> ().sprite = ResourceManager.Instance.Load<Sprite>("UI/Textures/card_info/button_icon");

		// Clearing the listeners first leaves exactly one handler, so one press never both toggles
		// and goes back.
		ChangeTextButton.onClick.RemoveAllListeners ();

		ChangeTextButton.onClick.AddListener (OnClick);

		var SE = ChangeTextButton.GetComponent<SEPlayerForButton> ();
		SE.SEName = "41_switch";
		SE.ReSetCallBack();

		contentText.gameObject.SetActive (true);
		skillDetail.gameObject.SetActive (false);
	}

	/// <summary>
	/// Turns the button into a back button that leads to OnClickSkillDetail, and replaces the skill
	/// text with the icon's detail text.
	/// </summary>
	private void OnClickSkillIcon(string description){
		ChangeTextButton.GetComponent<Image> ().sprite = ResourceManager.Instance.Load<Sprite>("UI/Textures/card_info/button_back_icon");

		ChangeTextButton.onClick.RemoveAllListeners ();
		ChangeTextButton.onClick.AddListener (OnClickSkillDetail);

		var SE = ChangeTextButton.GetComponent<SEPlayerForButton> ();
		SE.SEName = "41_switch";
		SE.ReSetCallBack();

		contentText.gameObject.SetActive (false);
		skillDetail.gameObject.SetActive (true);
		skillDetail.text = description;
	}

	/// <summary>
	/// Depends on the fields set by Create; card must be non-null.
	/// </summary>
	void Start ()
	{
		isRenderDescription = true;
		nameText.text = card.name;
		sizeText.Render(card.GetData().param.size);
		strikeText.Render(card.GetData().param.strike);
		atkText.Render(card.GetData().param.offense);
		defText.Render(card.GetData().param.defense);
		// A defense of zero hides the whole defense area.
		if(card.GetData().param.defense==0){
			deffenceArea.SetActive(false);
		}
		if(card.type == BF.Data.Card.Type.Special ||card.type == BF.Data.Card.Type.SpecialMonster) {
			cardImgae.transform.localRotation = Quaternion.Euler(0, 0, 90);
			cardShadowImgae.transform.localRotation = Quaternion.Euler(0, 0, 90);

			Vector3 prevPosition = cardImgae.transform.localPosition;
			cardImgae.transform.localPosition = new Vector2(prevPosition.x + specialCardOffsetX, prevPosition.y);

			Vector3 prevShadowPosition = cardShadowImgae.transform.localPosition;
			cardShadowImgae.transform.localPosition = new Vector2(prevShadowPosition.x + specialCardOffsetX, prevShadowPosition.y);

			Vector2 info = infoParent.GetComponent<RectTransform>().offsetMin;
			infoParent.GetComponent<RectTransform>().offsetMin = new Vector2(info.x + infoOffsetW, info.y);
		}


		
		// GetCardText must run before SetIconData, since it is what fills iconDatas.
		string text = GetCardText(card, me);
		contentText.SetIconData(iconDatas);
		contentText.text = text;



		contentText2.gameObject.SetActive (true);
		if (card.GetData().descriptions != null) {
			contentText2.text = string.Empty;
			for(int i = 0; i < card.GetData().descriptions.Length ; i++){
				contentText2.text += card.GetData().descriptions[i];
			}
		} else {
			contentText2.text = string.Empty;
		}

		if (string.IsNullOrEmpty (card.GetData ().illustrator) == false) {
			illustrator.text = MessageManager.Instance.GetMessage ("MSG3129") + card.GetData ().illustrator;
		} else {
			illustrator.text = string.Empty;
		}

		// contentText2 is filled and then left hidden, so the skill text is the first view,
		// matching isRenderDescription = true.
		contentText2.gameObject.SetActive (false);

		// cardTypeList is indexed by the enum's integer value and needs an entry for each type
		// that can appear.
		typeImage.sprite = cardTypeList[(int)card.type];
		// For these types the type icon is moved 75 units down.
		if(card.type == Data.Card.Type.Magic|| card.type == Data.Card.Type.Special || card.type == Data.Card.Type.Item || card.type == Data.Card.Type.None){
			Vector3 tmp = typeImage.transform.localPosition;
			typeImage.transform.localPosition = new Vector3 (tmp.x,tmp.y - 75,tmp.z);
		}
		if(card.type == Data.Card.Type.Magic || card.type == Data.Card.Type.Special || card.type == Data.Card.Type.None) {
			sizeText.gameObject.SetActive(false);
			status.SetActive(false);
		}

		if(card.type == Data.Card.Type.Item) {
			// アイテム
			sizeText.gameObject.SetActive(false);

			// Item cards use the half-height status background from the card's own bundle.
			Sprite statusSprite = ResourceManager.Instance.LoadABAsset<Sprite>(string.Format("{0}/deck/infobg_half.png", card.GetData().asset.bundleName));
			statusBG.sprite = statusSprite;
		}
		
		string worldString = string.Empty;
		string attributeString = string.Empty;
		// IDs are 1-based: world ID 3 reads worlds[2]. The break keeps only the first world, and
		// with isRenderWorld false every pass continues, so the string stays empty.
		if(card.GetData().worldIDs != null) {
			for(int i = 0; i < card.GetData().worldIDs.Length; i++) {
				int worldID = card.GetData().worldIDs[i];
				if(!isRenderWorld) {
					continue;
				}
				if(i >= 1) {
					worldString += " / ";
				}
				worldString += BF.Data.Instance.worlds[worldID - 1].displayName;
				break;
			}
		}
		worldText.text = worldString;
		// With no world text, the label's parent object is hidden.
		if(string.IsNullOrEmpty(worldString)) {
			worldText.transform.parent.gameObject.SetActive(false);
		}
		// All attribute names are joined: IDs {2,5} give attributes[1] + " / " + attributes[4].
		if(card.GetData().attributeIDs != null) {
			for(int i = 0; i < card.GetData().attributeIDs.Length; i++) {
				int attributeID = card.GetData().attributeIDs[i];
				if(i >= 1) {
					attributeString += " / ";
				}
				attributeString += BF.Data.Instance.attributes[attributeID - 1].displayName;
			}
		}
		tribeText.text = attributeString;
		if(string.IsNullOrEmpty(attributeString)) {
			tribeText.transform.parent.gameObject.SetActive(false);
		}


		BF.Data.AssetData cardAsset = card.GetData().asset;
		Sprite cardSprite = ResourceManager.Instance.LoadABAsset<Sprite>(cardAsset.bundleName + "/card/" + cardAsset.assetName + ".png");
		// If the art fails to load, the prefab's own sprite stays.
		if (cardSprite != null){
			cardImgae.sprite=cardSprite;
		}


		ChangeTextButton.onClick.AddListener (OnClick);

		StartCoroutine (Wait());

	}
	
	/// <summary>
	/// Resets content to the origin one frame after Start, once the new text has had a frame to lay
	/// out.
	/// </summary>
	IEnumerator Wait() {
		yield return null;
		content.localPosition = new Vector2(0, 0);
	}

	void Update () {
	}
}
