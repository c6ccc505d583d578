/*
 * Join side of the matchmaking window. After the base GPS and lobby states, the player types a
 * room number on a keypad, and that room is joined if it lies within the allowed distance. The
 * keypad handlers build currentKey digit by digit and enable OK only when every slot is filled. OK
 * opens an indicator, which StateWaitInput takes as the signal to start StateJoinRoom. Once in the
 * room, control passes to the base CheckVersion; failures show a dialog and return to waiting for
 * input.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using VsCreateOrJoin;

public class VsJoin : VsCreateOrJoin.VsCreateOrJoin<VsJoin>
{
	public UIText[] numText;
	public Button okBtn;
	public Button deleteBtn;

	/// <summary>
	/// currentPos is the count of digits entered and the next slot to fill; currentKey holds those
	/// digits as a number, so 1,2,3 gives 123.
	/// </summary>
	private int currentPos;
	private int currentKey;

	private Indicator indicator;

	public void OnClickOK()
	{
		indicator = Indicator.Open (this.gameObject, MessageManager.Instance.GetMessage ("MSG8714"));
	}

	public void OnClickDelete()
	{
		if( currentPos <= 0 )
		{
			return;
		}
		--currentPos;
		numText[currentPos].text = string.Empty;
		// Integer division drops the last digit, so 123 becomes 12; a slot is now empty, so OK is
		// disabled.
		currentKey /= 10;
		okBtn.interactable = false;
		if( currentPos <= 0 )
		{
			deleteBtn.interactable = false;
		}
	}

	public void OnClickNumber(int digit)
	{
		// Digits past the last slot are ignored, though delete is still enabled.
		if( currentPos < numText.Length )
		{
			numText[currentPos].text = digit.ToString();
			currentKey = currentKey * 10 + digit;
			++currentPos;
		}
		deleteBtn.interactable = true;
		if( currentPos >= numText.Length )
		{
			okBtn.interactable = true;
		}
	}

	public static VsJoin Open(GameObject parent, VsCreateOrJoin.OnCallback callback)
	{
		return VsCreateOrJoin.VsCreateOrJoin<VsJoin>.Open( parent, "Vs/VsJoin", callback );
	}

	// Use this for initialization
	void Start ()
	{
		SetupStateMachine(this);
		RequestState<StateGPS>();
	}

	public static double Deg2Rad( double deg )
	{
		return (deg * Math.PI) / 180.0;
	}

	/// <summary>
	/// Takes degrees and returns metres. The latitude and longitude differences form a flat right
	/// triangle: north-south leg M·dLat, east-west leg N·cos(mean latitude)·dLon, and mode picks
	/// one of two sets of ellipsoid constants. For (0,0) to (0.01,0), dLat ≈ 0.0001745 rad, W ≈ 1
	/// and M ≈ 6335439, so d ≈ 1106.
	/// </summary>
	public static double CalcDistance( double lat1, double lon1, double lat2, double lon2, bool mode = true )
	{
		// ラジアンに直す
		double r_lat1 = Deg2Rad(lat1);
		double r_lon1 = Deg2Rad(lon1);
		double r_lat2 = Deg2Rad(lat2);
		double r_lon2 = Deg2Rad(lon2);
		
		// 二点間の距離
		double r_dLat = r_lat1 - r_lat2;
		double r_dLon = r_lon1 - r_lon2;
		
		// 緯度の平均
		double r_mLat = (r_lat1 + r_lat2) / 2;
		
		double a = (mode ? 6378137.000 : 6377397.155);			// 赤道半径
		double e2 = (mode ? 0.00669438002301188 : 0.00667436061028297);		// 第一遠心率　e を2乗したもの
		double mnum = (mode ? 6335439.32708317 : 6334832.10663254);				// 子午線曲率半径
		
		double sinLat = Math.Sin(r_mLat);
		double W = 1 - e2 * (sinLat * sinLat);
		
		double M = mnum / (Math.Sqrt(W) * W);
		double N = a / Math.Sqrt(W);
		
		double t1 = M * r_dLat;
		double t2 = N * Math.Cos(r_mLat) * r_dLon;
		
		double d = Math.Sqrt(t1 * t1 + t2 * t2);
		return d;
	}

	/// <summary>
	/// Sets the prompt and hands control to the keypad; leaving StateConnectToServer stops this
	/// from being called again.
	/// </summary>
	protected override void OnLobby()
	{
		this.waitTextString = MessageManager.Instance.GetMessage( "MSG8715" );
		RequestState<StateWaitInput>();
	}

	private void OnDestroy()
	{
		// Destroys an indicator still open when the window goes away, then runs the base cleanup.
		if( indicator != null )
		{
			GameObject.Destroy(indicator.gameObject);
			indicator = null;
		}
		base.OnDestroy ();
	}

	private class StateWaitInput : StateMachine<VsJoin>.State
	{
		public override void Update()
		{
			// Waits until OnClickOK opens the indicator; StateJoinRoom's Exit closes it, so each
			// attempt needs a fresh OK press.
			if( self.indicator == null )
			{
				return;
			}
			self.RequestState<StateJoinRoom>();
		}
	}

	private class StateJoinRoomFailed : StateMachine<VsJoin>.State
	{
		private OKDialog dialog;

		private void OnClickFailed()
		{
			dialog = null;
			// Returns to keypad input so another number can be entered.
			self.RequestState<StateWaitInput>();
		}

		public override void Init()
		{
			SEManager.Instance.Play("44_error", true, 0f);
			dialog = OKDialog.Open(
				self.gameObject,
				MessageManager.Instance.GetMessage("MSG8716"),
				new OKDialog.OnClickCallbackFunc(OnClickFailed)
				);
		}

		public override void Exit()
		{
			if( dialog != null )
			{
				GameObject.Destroy(dialog.gameObject);
				dialog = null;
			}
		}
	}

	private class StateJoinRoom : StateMachine<VsJoin>.State
	{
		private string debugRoomID;
		private OKDialog dialog;

		private void OnClickDebug()
		{
			dialog = null;
			if( !PhotonManager.Instance.JoinRoom(debugRoomID, String.Empty))
			{
				self.RequestState<StateJoinRoomFailed>();
				return;
			}
			debugRoomID = null;
		}

		public override void Init()
		{
			// D6 restores leading zeros lost in the int: digits 0,0,0,0,4,2 give key 42 and room
			// ID "000042".
			string roomID = self.currentKey.ToString("D6");
			self.waitTextString = MessageManager.Instance.GetMessage(
				"MSG8717",
				new string[]{roomID}
				);
			PhotonManager.Room room = PhotonManager.Instance.GetRoomList().Find(
				r => r.roomID.Equals(roomID)
				);
			if( room == null )
			{
				self.RequestState<StateJoinRoomFailed>();
				return;
			}
			double distance = VsJoin.CalcDistance( self.latitude, self.longitude, room.latitude, room.longitude );
			// distance and gpsDistance must share a unit, metres here.
			if( distance > BF.Data.Instance.gpsDistance )
			{
				// Debug builds show the measured distance and let the player join anyway through
				// OnClickDebug; other builds fail.
				if( Dbg.isDebugBuild )
				{
					debugRoomID = roomID;
					dialog = OKDialog.Open(
						self.gameObject,
						MessageManager.Instance.GetMessage(
							"MSG8718",
							new string[]{ distance.ToString() }
							),
						new OKDialog.OnClickCallbackFunc(OnClickDebug)
						);
				}
				else
				{
					self.RequestState<StateJoinRoomFailed>();
				}
				return;
			}
			if( !PhotonManager.Instance.JoinRoom(roomID, String.Empty) )
			{
				self.RequestState<StateJoinRoomFailed>();
				return;
			}
		}

		public override void Exit()
		{
			if( dialog != null )
			{
				GameObject.Destroy(dialog.gameObject);
				dialog = null;
			}
			if( self.indicator != null )
			{
				self.indicator.Close();
				self.indicator = null;
			}
		}

		public override void Update()
		{
			// Being in the room starts the version check. While debugRoomID is set the debug
			// dialog is still open, so a state other than JOINING_ROOM is not read as failure.
			if( PhotonManager.Instance.state == PhotonManager.State.ROOM )
			{
				self.CheckVersion();
			}
			else if( debugRoomID != null )
			{
				// do nothing
				return;
			}
			else if( PhotonManager.Instance.state != PhotonManager.State.JOINING_ROOM )
			{
				self.RequestState<StateJoinRoomFailed>();
				return;
			}
		}
	}
}
