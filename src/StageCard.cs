/*
 * Shows one card on the stage: it loads the card prefab, sets the face texture and, for field and
 * item slots, builds a status panel and may spawn a monster model. Create fills the fields and
 * Start then reads them, so Create must run before Start does. The card's state is read through
 * stage.cards[uniqueID], which must hold an entry for that ID. Update turns the card each frame
 * toward the angle held in stand. isAnimEnd is the flag that outside code polls, and the monster,
 * effect and move calls set it.
 */
using UnityEngine;

public class StageCard : MonoBehaviour
{
	public GameObject front;
	public GameObject back;
	/// <summary>
	/// Key into stage.cards, and the ID that StageCardList matches child cards by.
	/// </summary>
	public int uniqueID { get; private set; }
	/// <summary>
	/// Set true by the monster creation callbacks, the Equipment effect callback and FinishMove,
	/// and set false by PlayMoveEffect.
	/// </summary>
	public bool isAnimEnd { get; private set; }

	/// <summary>
	/// Target orientation that Update turns toward: true means 0 degrees about Y, false means 90.
	/// </summary>
	private bool stand = true;

	/// <summary>
	/// キャラクター出現演出の種類.
	/// </summary>
	public enum AppearType
	{
		NOP = 0,
		Normal,     // 通常の出現演出.
		BuddyCall,  // バディコールに限り、召喚演出をモンスターシーンで行なう.
		Effect,     // フィールドに出すようなエフェクトに使用.
	}

	/// <summary>
	/// カードに適応するワンショット演出.
	/// </summary>
	public enum OneshotEffect
	{
		Destroy = 0,
		SoulGuard,
		Call,
		LaunchAbility,
		Equipment,
		PowerUP,
		AddGauge,
		LessGauge,
		Vanish,
	}

	private Stage stage;
	private GameObject parent;
	public Renderer frontRenderer;
	private CardStatusInfo statusInfo;
	private StageMonster stageMonster;
	private StageBuddyMonster stageBuddyMonster;
	private GameObject selectEffect;
	private GameObject stayEffect;
	private ParticleSystem particle;
	/// <summary>
	/// In Start only NOP makes the card create its own monster. In CreateMonster, Effect together
	/// with a 3D asset selects the buddy monster.
	/// </summary>
	private AppearType appearType;

	private bool renderAtk;

	/// <summary>
	/// Front and back each get the same queue, two steps per index. With a base of 3000, index 2
	/// gives 3004, so later cards in a list draw over earlier ones. A side with no MeshRenderer is
	/// skipped.
	/// </summary>
	public void SetRenderIndex(int index)
	{
		MeshRenderer renderer = front.gameObject.GetComponentInChildren<MeshRenderer>();
		if (null != renderer)
		{
			renderer.material.renderQueue = originalRenderQueue + index * 2;
		}

		renderer = back.gameObject.GetComponentInChildren<MeshRenderer>();
		if (null != renderer)
		{
			renderer.material.renderQueue = originalRenderQueue + index * 2;
		}
	}

	public void SetFront(bool flag)
	{
		front.SetActive(flag);
		back.SetActive(!flag);
	}

	/// <summary>
	/// Taken in Create from the first child MeshRenderer, and stays 0 if none is found.
	/// </summary>
	int originalRenderQueue = 0;

	/// <summary>
	/// Returns null if the prefab fails to load. The fields are set here before Start runs, because
	/// Start reads stage, uniqueID and appearType.
	/// </summary>
	public static StageCard Create(GameObject parent, Stage stage, int uniqueID, AppearType appearType = AppearType.Normal, BF.Skill effect = null, bool renderAtk = true)
	{
		GameObject obj = StageRoot.Instance.Load(parent, "StageCard");
		if (null == obj)
		{
			return null;
		}

		StageCard card = obj.GetComponent<StageCard>();
		card.stage = stage;
		card.uniqueID = uniqueID;
		card.parent = parent;
		card.appearType = appearType;
		card.renderAtk = renderAtk;

		var meshRenderer = obj.GetComponentInChildren<MeshRenderer>();
		if (null != meshRenderer)
		{
			card.originalRenderQueue = meshRenderer.material.renderQueue;
		}

		return card;
	}

	void Start()
	{
		Stage.Card card = stage.cards[uniqueID];
		StageFighterField field = stage.GetFighterField(card.fighter.fighterID);

		BF.Data.AssetData assetData = card.GetData().asset;
		// The texture path is the bundle name, then "/card/", then the asset name and ".png". With
		// no asset data or no texture, the material is left as it is.
		Texture tex = (assetData == null) ? null : ResourceManager.Instance.LoadABAsset<Texture>(assetData.bundleName + "/card/" + assetData.assetName + ".png");
		if (null != tex)
		{
			frontRenderer.material.mainTexture = tex;
			frontRenderer.material.color = Color.white;
		}

		if ( (card.state.position == BF.Stage.Position.Center ||
			  card.state.position == BF.Stage.Position.Right  ||
			  card.state.position == BF.Stage.Position.Left  ) )
		{
			// Only NOP spawns the monster here; it uses the 3D variant if any asset type is
			// Monster3D.
			if (AppearType.NOP == appearType)
			{
				bool is3D = false;
				if (card.GetData().asset != null
					&& card.GetData().asset.types != null)
				{
					foreach (BF.Data.AssetData.Type t in card.GetData().asset.types)
					{
						if ( BF.Data.AssetData.Type.Monster3D == t )
						{
							is3D = true;
							break;
						}
					}
				}

				CreateMonster(uniqueID, is3D);
			}

			statusInfo = CardStatusInfo.Create(UIRoot.Layer.Normal, card.state.position, field.IsEnemy);
			// The attack value is shown only when the card data's base defense is nonzero.
			bool atkVisible = card.GetData().param.defense != 0;
			statusInfo.Initialize(transform.position,
								  card.param.size,
								  card.param.strike,
								  card.param.offense,
								  card.param.defense,
								  atkVisible,
								  stage );
			statusInfo.visible = true;

			// This runs after Initialize, since ChangeRenderStatus returns early while statusInfo
			// is null.
			if ( !renderAtk )
			{
				ChangeRenderStatus(false);
			}

			statusInfo.transform.SetAsFirstSibling();

			// ソウル持ち補正.
			int soulNum = 0;
			// Counts the cards in the fighter's soul zone whose soul master is this card, and
			// shows the soul image only if there is at least one.
			foreach (BF.Card c in card.fighter.soul.cards)
			{
				if (c.state.soulMasterUniqueID == card.uniqueID)
				{
					++soulNum;
				}
			}
			if (soulNum > 0)
			{
				statusInfo.SetSoulImage(soulNum);
			}

			// Ｄシェア表示.
			bool dShare = false;
			foreach (BF.Skill skill in card.skills)
			{
				if (BF.Data.Skill.Type.DShare == skill.data.type)
				{
					dShare = true;
					break;
				}
			}

			if (dShare)
			{
				statusInfo.SetDShareImage(true);
			}
		}

		// An item slot gets the same panel but no monster. isAnimEnd turns true only when the
		// Equipment effect finishes.
		if (card.state.position == BF.Stage.Position.Item)
		{
			statusInfo = CardStatusInfo.Create(UIRoot.Layer.Normal, card.state.position, field.IsEnemy);
			bool atkVisible = card.GetData().param.defense != 0;
			statusInfo.Initialize(transform.position,
								  card.param.size,
								  card.param.strike,
								  card.param.offense,
								  card.param.defense,
								  atkVisible,
								  stage );
			statusInfo.visible = true;
			statusInfo.transform.SetAsFirstSibling();

			PlayOneshotEffect(OneshotEffect.Equipment, () =>
				{
					isAnimEnd = true;
				});
		}

		// 表面にするかどうか.
		SetFront(card.state.isFront);
	}

	public void SetMonsterVisible(bool flag)
	{
		if (stageMonster != null) {
			stageMonster.gameObject.SetActive (flag);
		}
		if (stageBuddyMonster != null) {
			stageBuddyMonster.EnableRenderer (flag);
		}
		if (null != statusInfo) {
			statusInfo.visible = flag;
		}
	}
	
	// ポジションに依って回転.
	public void SetStand( bool flag, bool now )
	{
		// Stores the target angle. For field positions Update animates the turn unless now is set;
		// other positions snap at once.
		stand = flag;

		// 回転しない位置では即時に回転.
		if( now || !BF.Stage.fieldPositions.Contains(stage.cards[uniqueID].state.position) )
		{
			transform.localRotation = Quaternion.Euler( new Vector3( 0f, stand? 0:90,0f ) );
		}
	}

	/// <summary>
	/// Copies the standing state from the card data and snaps to it with no animation.
	/// </summary>
	public void AttachStand()
	{
		stand = stage.cards[uniqueID].state.isStand;
		transform.localRotation = Quaternion.Euler( new Vector3( 0f, stand? 0:90,0f ) );
	}
	
	public void SetPostEffect(bool flag)
	{
		if (stageMonster != null) {
			stageMonster.SetPostEffect (flag);
		}
		if (stageBuddyMonster != null) {
			stageBuddyMonster.SetPostEffect (flag);
		}
	}

	/// <summary>
	/// Prefers the normal monster, then the buddy monster, then the card itself, so effects follow
	/// whatever is on screen.
	/// </summary>
	public Transform GetMonsterTransform()
	{
		if (stageMonster != null) {
			return stageMonster.GetRootTransform ();
		}
		if (stageBuddyMonster != null) {
			return stageBuddyMonster.GetRootTransform ();
		}
		return transform;
	}

	/// <summary>
	/// Destroy and SoulGuard ignore the callback; the other effects pass it to OneshotPtcl. The
	/// return value is the spawned effect object, but Destroy returns the monster or card object.
	/// An unknown type returns null.
	/// </summary>
	public GameObject PlayOneshotEffect(OneshotEffect type, OneshotPtcl.OnFinish callback = null)
	{
		GameObject parent = GetMonsterTransform().gameObject;

		switch (type)
		{
		// The break effect is parented to the stage, not the card, and placed at the monster's
		// world position, so destroying the card does not remove it.
		case OneshotEffect.Destroy:
			{
				GameObject prefab = ResourceManager.Instance.LoadABAsset<GameObject> ("Effect/Prefabs/Eff_card_break.prefab");
				if (null == prefab)
				{
					break;
				}
				GameObject instance = Instantiate(prefab);
				if (null == instance)
				{
					break;
				}
				instance.transform.SetParent(stage.transform, false);
				instance.transform.position = parent.transform.position;
				break;
			}
		case OneshotEffect.SoulGuard:
			{
				parent = SoulGuardEffect.Create(stage, parent.transform).gameObject;
				break;
			}
		case OneshotEffect.Call:
			{
				parent = OneshotPtcl.Create("Effect/Prefabs/Eff_call.prefab", gameObject, null, callback).gameObject;
				break;
			}
		case OneshotEffect.LaunchAbility:
			{
				parent = OneshotPtcl.Create("Effect/Prefabs/Eff_ability_start.prefab", gameObject, null, callback).gameObject;
				break;
			}
		case OneshotEffect.Equipment:
			{
				parent = OneshotPtcl.Create("Effect/Prefabs/Eff_ability_equipment.prefab", gameObject, null, callback).gameObject;
				break;
			}
		case OneshotEffect.PowerUP:
			{
				parent = OneshotPtcl.Create("Effect/Prefabs/Eff_ability_power_up.prefab", gameObject, null, callback).gameObject;
				break;
			}
		case OneshotEffect.AddGauge:
			{
				parent = OneshotPtcl.Create("Effect/Prefabs/Eff_card_gauge_up.prefab", gameObject, null, callback).gameObject;
				break;
			}
		case OneshotEffect.LessGauge:
			{
				parent = OneshotPtcl.Create("Effect/Prefabs/Eff_card_gauge_down.prefab", gameObject, null, callback).gameObject;
				break;
			}
		// The vanish effect is also given the monster's transform, or null when there is no
		// monster.
		case OneshotEffect.Vanish:
			{
				Transform parentTransform = null;
				if( null != stageMonster )
				{
					parentTransform = stageMonster.transform;
				}
				else if( null != stageBuddyMonster )
				{
					parentTransform = stageBuddyMonster.transform;
				}
				parent = OneshotPtcl.Create("Effect/Prefabs/Eff_monster_vanish.prefab", gameObject, parentTransform, callback).gameObject;
				break;
			}
		default:
			return null;
		}

		return parent;
	}

	public void PlayMoveEffect()
	{
		isAnimEnd = false;
	}

	public void FinishMove()
	{
		isAnimEnd = true;
	}

	/// <summary>
	/// Turning it on again while a glow exists does nothing. The glow is a child of the card, so it
	/// goes with the card.
	/// </summary>
	public void StartSelectEffect(bool flag)
	{
		if (flag)
		{
			if (null != selectEffect)
			{
				return;
			}
			selectEffect = ResourceManager.Instance.LoadABAsset<GameObject>("Effect/Prefabs/Eff_card_glow_red.prefab");
			selectEffect = Instantiate(selectEffect);
			selectEffect.transform.SetParent(gameObject.transform, false);
		}
		else if (null != selectEffect)
		{
			Destroy(selectEffect);
			selectEffect = null;
		}
	}

	/// <summary>
	/// Only applies in Center, Right, Left, Item and Flag, and does nothing when no status panel
	/// exists.
	/// </summary>
	public void ChangeRenderStatus(bool renderAtk)
	{
		if ( null == statusInfo ) {
			return;
		}
		Stage.Card card = stage.cards[uniqueID];
		if ( card.state.position == BF.Stage.Position.Center ||
			BF.Stage.Position.Right == card.state.position ||
			BF.Stage.Position.Left == card.state.position ||
			BF.Stage.Position.Item == card.state.position ||
			BF.Stage.Position.Flag == card.state.position )
		{
			statusInfo.ChangeRenderStatus(renderAtk);
		}

	}

	public void ChangeStatus(BF.SBoostParam param, int soulNum, bool renderDshare)
	{
		if ( null == statusInfo )
		{
			return;
		}
		statusInfo.ChangeStatus(param, soulNum, renderDshare);
	}

	/// <summary>
	/// Creates the glow at most once per card and parents it to the card. OnDestroy removes it.
	/// </summary>
	public void CreateStayEffect()
	{
		if (null != stayEffect)
		{
			return;
		}
		stayEffect = ResourceManager.Instance.LoadABAsset<GameObject>("Effect/Prefabs/Eff_call_glow.prefab");
		stayEffect = Instantiate(stayEffect);
		stayEffect.transform.SetParent(gameObject.transform, false);
	}
	
	/// <summary>
	/// Turns 1440 degrees per second toward 0 or 90. At 60 fps that is about 24 degrees a frame, so
	/// a full 90 degree turn takes about 4 frames, and the clamp stops it from passing the target.
	/// </summary>
	private void Update()
	{
		float targetAngleY = stand? 0:90;
		var euler = gameObject.transform.localRotation.eulerAngles;
		float currentAngleY = euler.y;
		
		if( targetAngleY > currentAngleY ) 
		{
			currentAngleY += Time.deltaTime * 720f * 2f;
			currentAngleY = Mathf.Min(currentAngleY, targetAngleY );
		}
		else
		{
			currentAngleY -= Time.deltaTime * 720f * 2f;
			currentAngleY = Mathf.Max(currentAngleY, targetAngleY );
		}

		// Snaps when within 0.1 degrees so the angle settles exactly on the target.
		if( Mathf.Abs( currentAngleY - targetAngleY ) < 0.1f )
		{
			currentAngleY = targetAngleY;
		}
		
		gameObject.transform.localRotation = Quaternion.Euler( new Vector3( 0f, currentAngleY,0f ) );
	}

	/// <summary>
	/// The status panel and monster are separate objects and are not children of the card, so they
	/// are deleted by hand here.
	/// </summary>
	private void OnDestroy()
	{
		if (statusInfo != null) {
			statusInfo.Delete();
			statusInfo = null;
		}
		if (stageMonster != null) {
			stageMonster.Delete ();
			stageMonster = null;
		}
		if (stageBuddyMonster != null) {
			stageBuddyMonster.Delete ();
			stageBuddyMonster = null;
		}
		if (stayEffect != null) {
			Destroy(stayEffect);
			stayEffect = null;
		}
	}

	/// <summary>
	/// Both branches set isAnimEnd when the monster's appear animation ends. The monster is placed
	/// under the card's parent, not under the card.
	/// </summary>
	public void CreateMonster(int uniqueID, bool is3D)
	{
		Stage.Card card = stage.cards[uniqueID];
		StageFighterField field = stage.GetFighterField(card.fighter.fighterID);
		if (appearType == AppearType.Effect && is3D)
		{
			stageBuddyMonster = StageBuddyMonster.Create(parent, card, field.IsEnemy, appearType, () =>
			{
				isAnimEnd = true;
			});
		}
		else
		{
			stageMonster = StageMonster.Create(parent, card, field.IsEnemy, appearType, () =>
				{
					isAnimEnd = true;
				});
		}
	}
}
