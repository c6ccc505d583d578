/*
 * Shows the janken hand picker and reports the chosen hand through the callback given to Open,
 * then closes itself.
 */
using UnityEngine;

public class JankenSelectHand : MonoBehaviour
{
	public delegate void OnCallback( BF.JankenHand hand );
	private OnCallback	callback;

	public static JankenSelectHand Open( OnCallback callback )
	{
		var obj = UIRoot.Instance.Load( UIRoot.Layer.Normal, "Fight/Janken/SelectHand" );
		if( obj == null ) return null;
		var handler = obj.GetComponent< JankenSelectHand >();
		handler.callback = callback;
		return handler;
	}

	// Use this for initialization
	void Start ()
	{}

	/// <summary>
	/// The int comes from the button and is cast straight to BF.JankenHand, so each button's value
	/// must match an enum member.
	/// </summary>
	public void OnClickButton( int type )
	{
		if( callback != null )
		{
			callback((BF.JankenHand)type);
		}
		WindowAnimation.Close( gameObject, null, true );
	}
}
