/*
 * One card view in the confirm window. Create loads the prefab under a parent and stores the card
 * and color index. Start then builds a ConfirmCardInfo for that card and the fighter from SetUser.
 * ChangeConfirmCard destroys that view and builds it again for a new card.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// カード
/// </summary>
public class ConfirmCardsItem : MonoBehaviour
{
	private BF.Card card;
	private ConfirmCardInfo ui = null;
	// カラーアイコン用パラメータ
	private int changeColorSkillIndex;
	private BF.Fighter me;

	/// <summary>
	/// コンストラクト
	/// </summary>
	public static ConfirmCardsItem Create(GameObject parent, BF.Card card, int changeColorSkillIndex = -1)
	{
		GameObject prefab = UIRoot.Instance.Load(parent, "Fight/ConfirmCards/ConfirmCardsItem");
		if (prefab == null)
		{
			return null;
		}
		ConfirmCardsItem script = prefab.GetComponent<ConfirmCardsItem>();
		script.card = card;
		script.changeColorSkillIndex = changeColorSkillIndex;

		return script;
	}

	public void SetUser(BF.Fighter me)
	{
		this.me = me;
	}

	public void ChangeConfirmCard(BF.Card card)
	{
		this.card = card;
		// Requires that Start has already built the view.
		Destroy(ui.gameObject);
		ui = null;
		CreateInfoPrefab();
	}

	// Use this for initialization
	void Start()
	{
		CreateInfoPrefab();
	}

	// Update is called once per frame
	void Update()
	{

	}

	private void CreateInfoPrefab()
	{
		string path = null;
		if (card.GetData().asset != null)
		{
			// Path is "{bundleName}/deck/{frameName}.prefab"; with no asset data the path stays
			// null.
			path = string.Format("{0}/deck/{1}.prefab",card.GetData().asset.bundleName, card.GetData().asset.frameName);
		}

		ui = ConfirmCardInfo.Create(base.gameObject.transform, path, card, me, changeColorSkillIndex);
		// As first sibling it is drawn behind the item's other UI children.
		ui.transform.SetAsFirstSibling();
	}
}
