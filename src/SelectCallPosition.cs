/*
 * Shows a card before it is placed, with select and cancel buttons. Create loads the prefab onto
 * the given layer, keeps the card and leaves selection disabled until SetSelectButtonActive
 * enables it. Start later loads the card's sprite from its asset data.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectCallPosition : MonoBehaviour 
{
	public delegate void OnSelectCallback();						
	public delegate void OnCancelCallback();
	
	public Image	cardImage;
	public Button	selectButton;
	public Button	cancelButton;

	private BF.Card						card;				
	private OnSelectCallback 			callback;
	private OnCancelCallback			cancelCallback;


	public static SelectCallPosition Create( UIRoot.Layer layer , BF.Card card )
	{
		GameObject	obj;
		SelectCallPosition script;

		obj = UIRoot.Instance.Load( layer , "Fight/SelectCallPosition" );

		if( obj == null ){ return null; }
		script = obj.GetComponent< SelectCallPosition >();
		if( script == null )
		{
			GameObject.Destroy( obj );
			return null;
		}

		script.card = card;
		// Selection starts disabled. The caller decides when a valid position has been picked.
		script.selectButton.interactable = false;

		return script;
	}

	public void SetSelectButtonActive( bool active )
	{
		selectButton.interactable = active;
	}

	public void Close()
	{
		Object.Destroy(this.gameObject);
	}

	public void SetSelectCallBack( OnSelectCallback callback )
	{
		this.callback = null;
		this.callback = callback;

		// Old listeners are removed so repeated calls do not stack handlers. The lambda reads
		// this.callback at click time, so the latest delegate is the one invoked.
		selectButton.onClick.RemoveAllListeners();
		selectButton.onClick.AddListener( () => 
		{
			if( this.callback != null )
			{
				this.callback();
			}
		});
	}
	
	public void SetCancelCallBack( OnCancelCallback callback )
	{
		this.cancelCallback = null;
		this.cancelCallback = callback;
		
		cancelButton.onClick.RemoveAllListeners();
		cancelButton.onClick.AddListener( () => 
		                               {
			if( this.cancelCallback != null )
			{
				this.cancelCallback();
			}
		});
	}

	// Use this for initialization
	void Start () 
	{
		Sprite img;
		
		// When the card has no asset data, an empty AssetData still lets the path be built. The
		// load then simply fails.
		BF.Data.AssetData data = card.GetData().asset ?? new BF.Data.AssetData();
		
		// For example, bundleName "b" and assetName "a" give the path "b/card/a.png".
		img = ResourceManager.Instance.LoadABAsset< Sprite >( data.bundleName + "/card/" + data.assetName + ".png" );
		// On a failed load the image keeps the prefab's sprite and only a warning and both names
		// are logged.
		if( img == null )
		{
			Dbg.Warning( "SelectCallPosition : Sprite is Null" );
			Dbg.Log( string.Format( "BundleName : {0}" , data.bundleName ) );
			Dbg.Log( string.Format( "AssetName : {0}" , data.assetName ) );
		}
		else
		{
			this.cardImage.sprite = img;
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
}
