/*
 * Marks one board position with a hex glow: red while selected, yellow while only selectable, and
 * nothing otherwise. StageFighterField gathers these components, sets fighterID and toggles the
 * two flags, and each change reruns UpdateMaterial. The glow objects are created in Start, so
 * flags set earlier take effect when Start calls UpdateMaterial.
 */
using UnityEngine;

public class StagePositionSelecter : MonoBehaviour {
	public bool selectable {
		get;
		private set;
	}

	public bool selected {
		get;
		private set;
	}

	public BF.Stage.Position position = BF.Stage.Position.Free;
	
	public BF.Fighter.ID fighterID {
		get;
		set;
	}

	private GameObject glow_hex_yel = null;

	private GameObject glow_hex_red = null;

	public void SetSelectable(bool flag) {
		this.selectable = flag;
		this.UpdateMaterial();	
	}

	public void SetSelected(bool flag) {
		this.selected = flag;
		this.UpdateMaterial();		
	}

	//マテリアル差し替え
	private void UpdateMaterial() {
		MeshRenderer renderer = this.gameObject.GetComponent<MeshRenderer>();
		if (renderer == null) {
			return;
		}

		Material material = renderer.material;
		if (material == null) {
			return;
		}

		if (this.glow_hex_yel == null || this.glow_hex_red == null) {
			return;
		}

		// The hex shows while the position is selected or selectable.
		renderer.enabled = true;
		//選択中
		if (this.selected) {
			this.glow_hex_yel.SetActive(false);
			this.glow_hex_red.SetActive(true);
		}
		//選択可能
		else if (this.selectable) {
			this.glow_hex_red.SetActive(false);
			this.glow_hex_yel.SetActive(true);
		}
		//どちらも無い
		else {
			renderer.enabled = false;
			this.glow_hex_yel.SetActive(false);
			this.glow_hex_red.SetActive(false);
		}
	}

	private void Start() {
		// Each glow prefab reference is replaced by its own instance under this transform and
		// starts hidden; a failed load leaves the field null.
		this.glow_hex_yel = ResourceManager.Instance.LoadABAsset<GameObject>("Effect/Prefabs/Eff_glow_hex_yel.prefab");
		if (this.glow_hex_yel != null) {
			this.glow_hex_yel = GameObject.Instantiate(this.glow_hex_yel);
			this.glow_hex_yel.transform.SetParent(this.transform, false);
			this.glow_hex_yel.SetActive(false);
		}

		this.glow_hex_red = ResourceManager.Instance.LoadABAsset<GameObject>("Effect/Prefabs/Eff_glow_hex_red.prefab");
		if (this.glow_hex_red != null) {
			this.glow_hex_red = GameObject.Instantiate(this.glow_hex_red);
			this.glow_hex_red.transform.SetParent(this.transform, false);
			this.glow_hex_red.SetActive(false);
		}

		this.UpdateMaterial();
	}

	private void Update() {
	
	}
}
