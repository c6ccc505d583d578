/*
 * Shows a monster for a card as a billboard that turns toward the main camera every frame. Create
 * instantiates it with its renderers hidden. Start textures it from the card's asset and plays the
 * player or enemy create animation. The first Update makes it visible. With Normal appearance the
 * animation jumps to its end and onAppear fires in Start; otherwise the full animation plays and
 * onAppear fires once Update has counted past appearWaitSec.
 */
using UnityEngine;

public class StageMonster : MonoBehaviour {
	public delegate void OnAppear();
	private OnAppear onAppear = null;

	private bool isEnemy = false;

	private StageCard.AppearType appearType = StageCard.AppearType.Normal;

	private Animator animator = null;

	private BF.Card card = null;

	/// <summary>
	/// Seconds counted during the appear wait; -1 marks onAppear as already fired, so it fires at
	/// most once from Update.
	/// </summary>
	private float sec = 0;

	public float appearWaitSec = 3.0f;

	private bool enableRenderer = true;

	public static StageMonster Create(GameObject parent, BF.Card card, bool isEnemy, StageCard.AppearType appearType, OnAppear onAppear) {
		GameObject gameObject = StageRoot.Instance.Load(parent, "StageMonster");
		if (gameObject == null) {
			return null;
		}

		StageMonster monster = gameObject.GetComponent<StageMonster>();
		monster.isEnemy = isEnemy;
		monster.appearType = appearType;
		monster.card = card;
		monster.onAppear = onAppear;

		monster.EnableRenderer(false);

		return monster;
	}

	public void Delete() {
		GameObject.Destroy(this.gameObject);
	}

	public void SetPostEffect(bool flag) {
		PostEffectObject peObject = this.GetComponent<PostEffectObject>();
		if (peObject == null) {
			return;
		}
		peObject.postEffectOn = flag;
	}

	public Transform GetRootTransform() {
		MeshRenderer meshRenderer = this.gameObject.GetComponentInChildren<MeshRenderer>();
		if (meshRenderer == null) {
			return this.gameObject.transform;
		}
		return meshRenderer.transform;
	}

	/// <summary>
	/// Returns early when the state is unchanged. The field starts true, so Create's call with
	/// false really hides the renderers, and Update's repeated true calls cost nothing after the
	/// first.
	/// </summary>
	private void EnableRenderer(bool flag) {
		if (this.enableRenderer == flag) {
			return;
		}
		this.enableRenderer = flag;

		// this.gameObjectのすべての子のRendererを有効化
		Renderer[] renderers = this.GetComponentsInChildren<Renderer>();
		foreach (Renderer renderer in renderers) {
			renderer.enabled = flag;
		}
	}

	/// <summary>
	/// Bundle "b" with asset "a" gives "b/monster/a_i.png"; if the texture does not load, the
	/// material is left as it is.
	/// </summary>
	private void Start() {
        var assetData = this.card.GetData().asset;
        Texture texture = ResourceManager.Instance.LoadABAsset<Texture>(
			string.Format("{0}/monster/{1}_i.png", assetData.bundleName, assetData.assetName));
        if (texture != null) {
			Renderer renderer = this.GetComponentInChildren<Renderer>();
			renderer.material.mainTexture = texture;
			renderer.material.color = Color.white;
		}

		this.animator = this.GetComponent<Animator>();
		if (this.isEnemy) {
			if (this.appearType != StageCard.AppearType.Normal) {
				this.animator.Play("EnemyCreate");
			}
			else {
				// A normalized time of 1.0 on layer 0 jumps straight to the final frame of the
				// clip.
				this.animator.Play("EnemyCreate", 0, 1.0f);
				if (this.onAppear != null) {
					this.onAppear();
				}
			}
		}
		else {
			if (this.appearType != StageCard.AppearType.Normal) {
				this.animator.Play("Create");
			}
			else {
				this.animator.Play("Create", 0, 1.0f);
				if (this.onAppear != null) {
					this.onAppear();
				}
			}
		}
	}

	private void Update() {
		this.EnableRenderer(true);
		// 常にカメラの方向へ回転させる
		this.transform.LookAt(Camera.main.transform.position);
	
		// Example with appearWaitSec 3: after about 3 seconds of frames, sec exceeds 3, onAppear
		// fires, and sec becomes -1, which stops the counting.
		if (this.appearType != StageCard.AppearType.Normal &&
		    this.sec >= 0)
		{
			this.sec += Time.deltaTime;
			if (this.sec > this.appearWaitSec) {
				if (this.onAppear != null) {
					this.onAppear();
				}
				this.sec = -1;
			}
		}
	}
}
