/*
 * Floats a badge with size, strike, offense and defense numbers over one card on the stage and
 * follows it every frame. Create loads the prefab and records the card's slot and side. Initialize
 * must then supply the card position, the Stage and the starting numbers, because Update reads
 * stage. Each frame, Update projects the card to canvas space, lowers it by a per-side, per-slot
 * offset, and hides it when it is not visible, when visibleAll is off, or when projection fails.
 * ChangeStatus re-renders only the numbers that changed.
 */
using UnityEngine;

public class CardStatusInfo : MonoBehaviour {

	[SerializeField]
	private GameObject BG;
	[SerializeField]
	private RenderImageNum size;
	[SerializeField]
	private RenderImageNum strike;
	[SerializeField]
	private RenderImageNum atk;
	[SerializeField]
	private RenderImageNum def;
	[SerializeField]
	private GameObject soulImage;
	[SerializeField]
	private GameObject DshareImage;

	private Vector3 cardPos;
	private BF.Stage.Position pos;
	private bool isEnemy;
	private Stage stage;

	/// <summary>
	/// This flag is shared by every badge, so SetVisibleAll hides all of them at once, whatever
	/// each badge's own visible flag is.
	/// </summary>
	private static bool visibleAll = true;

	private int currentSize = 0;
	private int currentStrike = 0;
	private int currentAtk = 0;
	private int CurrentDef = 0;
	public float myOffsetLeft = 30f;
	public float myOffsetCenter = 30f;
	public float myOffsetRight = 30f;
	public float myOffsetItem = 30f;
	public float enemyOffsetLeft = 30f;
	public float enemyOffsetCenter = 30f;
	public float enemyOffsetRight = 30f;
	public float enemyOffsetItem = 30f;

	private bool isRenderDeffence = true;

	public static void SetVisibleAll(bool flag)
	{
		visibleAll = flag;
	}
	public static CardStatusInfo Create(UIRoot.Layer layer, BF.Stage.Position pos, bool isEnemy)
	{
		var obj = UIRoot.Instance.Load(layer, "Fight/CardInfo");
		if (obj == null)
		{
			return null;
		}
		
		var script = obj.GetComponent<CardStatusInfo>();
		if (script == null)
		{
			GameObject.Destroy(obj);
			return null;
		}
		script.pos = pos;
		script.isEnemy = isEnemy;
		return script;
	}
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		if (!visible || !visibleAll)
		{
			BG.SetActive(false);
			return;
		}

		Vector2 screenPos;
		// cardPos is treated as relative to the stage, so the stage's current position is added
		// before projecting.
		bool success = UIRoot.Instance.CalcCanvasPosition(cardPos + stage.transform.position, true, out screenPos);
		if (!success)
		{
			BG.SetActive(false);
			return;
		}
		BG.SetActive(true);

		// Slots other than the four checked get no offset. For example, an own card in Center with
		// myOffsetCenter 30 and a canvas y of 200 ends up at y 170.
		float offsetY = 0;
		if (isEnemy == false)
		{
			if (pos == BF.Stage.Position.Left)
			{
				offsetY = myOffsetLeft;	
			}
			else if (pos == BF.Stage.Position.Center)
			{
				offsetY = myOffsetCenter;	
			}
			else if (pos == BF.Stage.Position.Right)
			{
				offsetY = myOffsetRight;	
			}
			else if (pos == BF.Stage.Position.Item)
			{
				offsetY = myOffsetItem;	
			}
		}
		else
		{
			if (pos == BF.Stage.Position.Left)
			{
				offsetY = enemyOffsetLeft;	
			}
			else if (pos == BF.Stage.Position.Center)
			{
				offsetY = enemyOffsetCenter;
			}
			else if (pos == BF.Stage.Position.Right)
			{
				offsetY = enemyOffsetRight;	
			}
			else if (pos == BF.Stage.Position.Item)
			{
				offsetY = enemyOffsetItem;	
			}
		}
		screenPos.y -= offsetY;

		BG.transform.localPosition = screenPos;
	}

    public bool visible { get; set; }

	public void Initialize(Vector3 pos, int size, int strike, int atk, int def, bool isRenderDef, Stage stage)
	{
		cardPos = pos;
		this.stage = stage;
		this.size.Render(size);
		this.strike.Render(strike);
		this.atk.Render(atk);
		this.def.Render(def);

		this.currentSize = size;
		this.currentStrike = strike;
		this.currentAtk = atk;
		this.CurrentDef = def;
		this.isRenderDeffence = isRenderDef;
		
		// The badge starts by showing offense, and ChangeRenderStatus can swap it to defense
		// later.
		this.atk.gameObject.SetActive(true);
		this.def.gameObject.SetActive(false);
	}	

	public void ChangeRenderStatus(bool renderAtk)
	{
		if (!gameObject.activeSelf)
		{
			gameObject.SetActive(true);
		}
		this.atk.gameObject.SetActive(renderAtk);
		// When defense is not meant to be shown, asking for defense hides the whole badge object.
		// A later call with renderAtk true reactivates it.
		if (isRenderDeffence)
		{
			this.def.gameObject.SetActive(!renderAtk);
		}
		else
		{
			if (!renderAtk)
			{
				gameObject.SetActive(false);
			}
		}
	}


	public void ChangeStatus(BF.SBoostParam param, int soulNum, bool renderDshare)
	{
		// Each number is rendered only when it differs from its cached value, and Initialize sets
		// those cached values first.
		if (currentSize != param.size)
		{	
			size.Render(param.size);
			currentSize = param.size;
		}
		if (currentStrike != param.strike)
		{	
			strike.Render(param.strike);
			currentStrike = param.strike;
		}
		if (currentAtk != param.offense)
		{	
			atk.Render(param.offense);
			currentAtk = param.offense;
		}
		if (CurrentDef != param.defense)
		{	
			def.Render(param.defense);
			CurrentDef = param.defense;
		}
		this.SetSoulImage(soulNum);
		this.SetDShareImage(renderDshare);

	}

	public void ChangeActive(bool active)
	{
		// Update shows or hides BG by visible each frame, so visible follows too.
		this.visible = active;
		BG.gameObject.SetActive(active);
	}

	public void SetSoulImage(int num = -1)
	{
		// Zero or a negative value, including the default -1, hides the soul image.
		if (num > 0)
		{
			this.soulImage.SetActive(true);
			RenderImageNum renderImageNum = this.soulImage.GetComponentInChildren<RenderImageNum>();
			if (renderImageNum != null)
			{
				renderImageNum.Render(num);
			}
		}
		else
		{
			this.soulImage.SetActive(false);
		}

	}
	public void SetDShareImage(bool active)
	{
		this.DshareImage.SetActive(active);
	}

	public void Delete()
	{
		Object.Destroy(gameObject);
	}
}
