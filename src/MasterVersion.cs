using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class MasterVersion : MonoBehaviour
{
	[SerializeField]
	public UIText text;

	// Start is called before the first frame update
	void Start()
	{
		// Release builds show no label, but the version is still logged.
		if ( Dbg.isDebugBuild ){
			text.text = BF.Data.Instance.version;
		} else {
			text.text = null;
		}
		Dbg.Log( "Data version:" + BF.Data.Instance.version );
	}

	// Update is called once per frame
	void Update()
	{
		
	}
}
