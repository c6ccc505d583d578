/*
 * Shows a closable popup with a deck count placed near a deck on the stage. Create loads the
 * prefab and stores the count, side, deck transform and completion callback. Start loads a
 * side-specific child prefab, writes the count into its label and moves it to the deck's canvas
 * position. The close button and ForceClose both run the callback and destroy the child and the
 * popup, and ForceClose also calls UICanvasGroupStack.DisableAll.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConfirmDeckNum : MonoBehaviour
{
	/// <summary>
	/// 完了コールバック
	/// </summary>
	public delegate void OnCallback();

	private OnCallback callback;

	[SerializeField]
	private Button closeButton;

	private bool isEnemy;
	private int deckNum;

	private GameObject deckNumObj;

	private Transform deckPos;

	/// <summary>
	/// 生成
	/// </summary>
	public static ConfirmDeckNum Create(UIRoot.Layer layer, int deckNum, bool isEnemy,Transform deckPos,OnCallback callback)
	{
		var parentObj = UIRoot.Instance.Load(layer, "Fight/UI/ConfirmDeckNum");
		if (parentObj == null)
		{
			return null;
		}
		
		var script = parentObj.GetComponent<ConfirmDeckNum>();
		if (script == null)
		{
			GameObject.Destroy(parentObj);
			return null;
		}
		script.isEnemy = isEnemy;
		script.deckNum = deckNum;
		script.callback = callback;
		script.deckPos = deckPos;

		return script;
		
	}

	/// <summary>
	///deck核閲覧中に対戦終了 → デッキ核UIが残る不具合 強制破棄することで解決.
	/// </summary>
	public void ForceClose()
	{
		if (callback != null)
		{
			callback();
		}
		UICanvasGroupStack.DisableAll();
		if (deckNumObj != null)
		{
			GameObject.Destroy(deckNumObj);
		}
		GameObject.Destroy(gameObject);
	}

	void Start()
	{
		var fileName = isEnemy ? "DeckNum_F2" : "DeckNum_F1";
		deckNumObj = UIRoot.Instance.Load(gameObject, string.Format("Fight/UI/{0}",fileName)); 
		// The child prefab must contain a back object whose Text child carries a Text component.
		var back = deckNumObj.transform.Find("back").gameObject;
		back = back.transform.Find("Text").gameObject;
		var text = back.GetComponent<Text>();
		text.text = deckNum.ToString();
		//カードの座標変換
		Vector2 screenPos;
		bool success = UIRoot.Instance.CalcCanvasPosition(deckPos.position, true, out screenPos);
		// If projection fails, the child keeps its loaded position. Otherwise own side shifts left
		// 90 and up 150, and enemy side shifts right 130 and down 80, so canvas (0, 0) becomes
		// (-90, 150) for own side.
		if (success)
		{ 
			deckNumObj.transform.localPosition = screenPos;
			if (!isEnemy)
			{
				var screenPos2 = deckNumObj.transform.localPosition;
				deckNumObj.transform.localPosition = new Vector3(screenPos2.x - 90f, screenPos2.y + 150f, 0f);
				//自分
			}
			else
			{
				//相手
				var screenPos2 = deckNumObj.transform.localPosition;
				deckNumObj.transform.localPosition = new Vector3(screenPos2.x + 130f, screenPos2.y - 80f, 0f);
			}
		}
		closeButton.onClick.AddListener(delegate {
			if (callback != null)
			{
				callback();
			}
			if (deckNumObj != null)
			{
				GameObject.Destroy(deckNumObj);
			}
			GameObject.Destroy(gameObject);
		});
	}

	void Update()
	{

	}
}
