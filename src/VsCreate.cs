/*
 * Runs the host side of a rematch: creating a room and waiting for an opponent, driven by the
 * inherited state machine. Start sets the machine up and requests StateGPS, and OnLobby moves to
 * StateCreateRoom. That state makes a six-digit room ID that is not in PhotonManager's room list
 * and asks PhotonManager to create the room with the stored latitude and longitude. When
 * PhotonManager reports ROOM, StatePrepareRoom shows the ID and waits for two players before
 * calling CheckVersion. Failure leads to StateCreateRoomFailed, whose OK dialog cancels. The
 * states share roomID and the wait text through self.
 */
using UnityEngine;
using System.Collections.Generic;

//**********************************************************************
// 再マッチ作成
//**********************************************************************
public class VsCreate : VsCreateOrJoin.VsCreateOrJoin<VsCreate>
{
	public UIText roomIDText;
	/// <summary>
	/// Written by StateCreateRoom.Init and shown by StatePrepareRoom.Init; it is null when no free
	/// ID was found.
	/// </summary>
	private string	roomID;

	//=============================================================================
	/**
	 *	開く
	 */
	//=============================================================================
	public static VsCreate Open( GameObject parent , VsCreateOrJoin.OnCallback callback)
	{
		return Open( parent , "Vs/VsCreate", callback );
	}

	//=============================================================================
	/**
	 *	開始
	 */
	//=============================================================================
	private void Start()
	{
		// The state machine must be set up before the first RequestState call.
		SetupStateMachine( this );
		RequestState<StateGPS>();
	}

	//=============================================================================
	/**
	 *	ロビーに入った
	 */
	//=============================================================================
	protected override void OnLobby()
	{
		RequestState<StateCreateRoom>();
	}

	//******************************************************************
	// 対戦ルーム作成
	//******************************************************************
	private class StateCreateRoom : State
	{
		//=============================================================================
		/**
		 *	ルームID生成
		 */
		//=============================================================================
		private string CreateRoomID()
		{
			// Tries up to 100 random IDs. Each one is checked only against the room list
			// PhotonManager currently holds.
			for ( int loopCnt=0; loopCnt<100; loopCnt++ )
			{
				int				roomNumber = 0;
				for ( int i=0; i<6; i++ )
				{
					// The integer Range excludes its maximum, so each digit is 1 to 9. No digit is
					// zero, so the number always has six digits, between 111111 and 999999; for
					// example, digits 3,1,4,1,5,9 give 314159.
					int		digit = UnityEngine.Random.Range( 1, 9+1 );
					roomNumber = roomNumber * 10 + digit;
				}

				string		roomID = roomNumber.ToString( "D6" );
				if ( PhotonManager.Instance.GetRoomList().Find( (PhotonManager.Room r) => { return r.roomID.Equals( roomID ); } ) == null )
				{
					return roomID;
				}
			}
			// Reached only after 100 collisions.
			return null;
		}
		//=============================================================================
		/**
		 *	初期化.
		 */
		//=============================================================================
		public override void Init()
		{
			self.waitTextString = MessageManager.Instance.GetMessage( "MSG8704" );
			self.roomID = CreateRoomID();
			// On null, no create request is sent, and Update then picks the next state from
			// PhotonManager.state alone.
			if ( self.roomID == null )
			{
				//一定数試した場合はnullが返ってくるのでエラー.
				return;
			}
			// ルーム入室
			if ( !PhotonManager.Instance.CreateRoom( self.roomID
													,self.latitude
													,self.longitude
													,string.Empty ) )
			{
				// CreateRoom returning false means the request was refused at once.
				self.RequestState<StateCreateRoomFailed>();
				return;
			}
		}

		//=============================================================================
		/**
		 * 更新
		 */
		//=============================================================================
		public override void Update()
		{
			//ルーム作成時代入
			if ( PhotonManager.Instance.state == PhotonManager.State.ROOM )
			{
				// ルームへ入った
				self.RequestState<StatePrepareRoom>();
				return;
			}
			//万が一JOIN状態だった場合も抜ける
			if ( PhotonManager.Instance.state == PhotonManager.State.JOINING_ROOM )
			{
				// Still joining, so stay here and check again on the next Update.
				return;
			}
			// 作成失敗
			self.RequestState<StateCreateRoomFailed>();
			// Any state other than ROOM or JOINING_ROOM counts as failure, including the state
			// seen on the first Update.
			return;
		}
	}

	//******************************************************************
	// ルーム作成失敗
	//******************************************************************
	private class StateCreateRoomFailed : State
	{
		/// <summary>
		/// Kept so that Exit can close the dialog if the state is left while it is still open.
		/// </summary>
		OKDialog		ui = null;
		void OnClickOK()
		{
			ui = null;
			// キャンセルと同じ
			self.OnClickCancel();
		}
		//=============================================================================
		/**
		 *	初期化.
		 */
		//=============================================================================
		public override void Init()
		{
			// The dialog's button calls self.OnClickCancel directly.
			ui = OKDialog.Open( self.gameObject, MessageManager.Instance.GetMessage( "MSG8705" ), self.OnClickCancel );
		}
		//=============================================================================
		/**
		 *	終了.
		 */
		//=============================================================================
		public override void Exit()
		{
			if ( ui != null )
			{
				ui.Close();
				ui = null;
			}
		}
	}

	//******************************************************************
	// ルーム作成待ち
	//******************************************************************
	private class StatePrepareRoom : State
	{
		//=============================================================================
		/**
		 *	初期化.
		 */
		//=============================================================================
		public override void Init()
		{
			self.waitTextString = MessageManager.Instance.GetMessage( "MSG8703" );
			// Shows the generated room ID to the host.
			self.roomIDText.text = self.roomID;
		}
		//=============================================================================
		/**
		 * 更新
		 */
		//=============================================================================
		public override void Update()
		{
			List<PhotonManager.Player>	players = PhotonManager.Instance.GetRoomPlayerList();
			// Polled every frame until exactly two players are listed. CheckVersion then runs on
			// each Update while the count stays at two.
			if ( players.Count != 2 )
			{
				// まだ
				return;
			}
			self.CheckVersion();
		}
	}
}
