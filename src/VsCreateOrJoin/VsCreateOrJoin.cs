/*
 * Runs a matchmaking window as a state machine. It gets the device position by GPS, connects to
 * the lobby, and, once a room holds two players, swaps version and identity with the peer before
 * handing off to deck selection. StateGPS stores the position on the shared instance.
 * StateConnectToServer calls the virtual OnLobby so a subclass can take over, and the subclass
 * calls CheckVersion once it is in a room. Error states show an OK dialog whose button leads to
 * OnClickCancel, which disconnects, reports CANCEL and closes the window.
 */
using BF;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace VsCreateOrJoin
{
	public class VsCreateOrJoin<T> : StateMachineBehaviour<T> where T : VsCreateOrJoin<T>
	{
		/// <summary>
		/// Set only by Open and may be null, so both uses check it first.
		/// </summary>
		private OnCallback callback;

		private BF.Data.Deck myDeck;

		/// <summary>
		/// Opponent details, filled by StateCheckVersion from the peer's message and passed on by
		/// GotoDeckSelect; null until then.
		/// </summary>
		private string enemyName;
		private string enemyNameOriginal;
		private string enemyGuid;

		public UIText waitText;

		protected string waitTextString { get; set; }

		/// <summary>
		/// Filled by StateGPS from the last location fix, in degrees; VsJoin measures room distance
		/// from these.
		/// </summary>
		protected float latitude;

		protected float longitude;

		/// <summary>
		/// While true, OnUpdate turns a DISCONNECTED connection state into StateDisconnected. It is
		/// set by StateConnectToServer and cleared once that fires, on cancel, and by states that
		/// show their own dialog.
		/// </summary>
		protected bool backIfDisconnected;

		/// <summary>
		/// Idle state requested on close and after handing off, so no other state's Update keeps
		/// acting.
		/// </summary>
		protected class StateNOP : StateMachine<T>.State
		{
		}

		protected class StateDisconnected : StateMachine<T>.State
		{
			private OKDialog dialog;

			/// <summary>
			/// Nulls the field before leaving so that Exit, run when OnClickCancel requests
			/// StateNOP, skips destroying the dialog.
			/// </summary>
			private void OnClickOK()
			{
				dialog = null;
				self.OnClickCancel();
			}

			public override void Init()
			{
				SEManager.Instance.Play("44_error", true, 0f);
				dialog = OKDialog.Open(
					UIRoot.Layer.Important,
					MessageManager.Instance.GetMessage("MSG8706"),
					new OKDialog.OnClickCallbackFunc(OnClickOK)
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

		protected class StateGPSFailed : StateMachine<T>.State
		{
			private OKDialog dialog;

			private void OnClickOK()
			{
				dialog = null;
				self.OnClickCancel();
			}

			public override void Init()
			{
				SEManager.Instance.Play("44_error", true, 0f);
				dialog = OKDialog.Open(
					self.gameObject,
					MessageManager.Instance.GetMessage("MSG8707"),
					new OKDialog.OnClickCallbackFunc(OnClickOK)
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

		protected class StateGPS : StateMachine<T>.State
		{
			private OKDialog dialog;

			private float currentSec = 0;

			private void OnClickNoGPS()
			{
				dialog = null;
				// Checks again after the prompt: if location is still off the window is cancelled,
				// otherwise the service starts with a 500 m desired accuracy and Update takes
				// over.
				if( !Input.location.isEnabledByUser )
				{
					self.OnClickCancel();
					return;
				}
				Input.location.Start(500);
			}

			public override void Init()
			{
				self.waitTextString = MessageManager.Instance.GetMessage( "MSG8708" );
				if( !Input.location.isEnabledByUser )
				{
					dialog = OKDialog.Open(
						self.gameObject,
						MessageManager.Instance.GetMessage("MSG2027"),
						new OKDialog.OnClickCallbackFunc(OnClickNoGPS)
						);
				}
				else
				{
					Input.location.Start(500);
				}
			}

			public override void Exit()
			{
				if( dialog != null )
				{
					GameObject.Destroy(dialog.gameObject);
					dialog = null;
				}
				// Stops the location service on every exit, since the position is kept only as the
				// two stored floats.
				Input.location.Stop();
			}

			public override void Update()
			{
				// While the prompt is open nothing is polled and the timeout does not advance.
				if( dialog != null )
				{
					return;
				}
				if( Input.location.status == LocationServiceStatus.Failed )
				{
					self.RequestState<StateGPSFailed>();
					return;
				}
				// Counts time spent not Running; after more than 10 seconds (about 601 frames at
				// 60 fps) it gives up as a GPS failure.
				if( Input.location.status != LocationServiceStatus.Running )
				{
					currentSec += Time.deltaTime;
					if( currentSec > 10.0f )
					{
						self.RequestState<StateGPSFailed>();
					}
					return;
				}
				self.latitude = Input.location.lastData.latitude;
				self.longitude = Input.location.lastData.longitude;
				Dbg.Log( "lat:" + self.latitude + " long:" + self.longitude );

				self.RequestState<StateConnectToServer>();
			}
		}

		protected class StateConnectFailed : StateMachine<T>.State
		{
			private OKDialog dialog;

			private void OnClickOK()
			{
				dialog = null;
				self.OnClickCancel();
			}

			public override void Init()
			{
				SEManager.Instance.Play("44_error", true, 0f);
				dialog = OKDialog.Open(
					self.gameObject,
					MessageManager.Instance.GetMessage("MSG8709"),
					new OKDialog.OnClickCallbackFunc(OnClickOK)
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

		protected class StateConnectToServer : StateMachine<T>.State
		{
			public override void Init()
			{
				self.waitTextString = MessageManager.Instance.GetMessage( "MSG8710" );
				self.backIfDisconnected = true;
				// A false return means the attempt never started; otherwise Update watches the
				// connection state.
				if( !PhotonManager.Instance.ConnectToLobby() )
				{
					self.RequestState<StateConnectFailed>();
					return;
				}
			}
			public override void Update()
			{
				// OnLobby is called on each frame the lobby has an updated room list, until the
				// subclass requests another state.
				if( PhotonManager.Instance.state == PhotonManager.State.LOBBY )
				{
					if( !PhotonManager.Instance.roomListUpdated )
					{
						return;
					}
					self.OnLobby();
				}
				else if( PhotonManager.Instance.state != PhotonManager.State.CONNECTING )
				{
					self.RequestState<StateConnectFailed>();
					return;
				}
			}
		}

		protected class StateCheckVersion : StateMachine<T>.State
		{
			[Serializable]
			private class Message
			{
				public string version;
				public string name;
				public string nameOriginal;
				public string guid;
			}

			private Indicator indicator;
			public override void Init()
			{
				// Closes the room now that it is in use, then sends this client's version and
				// identity as a JSON Sequence message.
				PhotonManager.Instance.CloseRoom();

				indicator = Indicator.Open(
					UIRoot.Layer.Normal,
					MessageManager.Instance.GetMessage("MSG8703")
					);

				Message message = new Message();
				message.version = Data.Instance.version;
				message.name = SaveManager.Instance.userName;
				message.nameOriginal = SaveManager.Instance.userNameOriginal;
				message.guid = SaveManager.Instance.userGuid;
				PhotonManager.Instance.SendRoomMessage(
					PhotonManager.Message.Type.Sequence,
					JsonUtility.ToJson(message)
					);
			}

			public override void Exit()
			{
				if( indicator != null )
				{
					indicator.Close();
					indicator = null;
				}
			}
			public override void Update()
			{
				if( PhotonManager.Instance.GetRoomPlayerList().Count < 2 )
				{
					self.RequestState<StateAnotherExit>();
					return;
				}
				// Reads the queue in order up to the version message. Going to deck select, a
				// version mismatch or a parse failure stops the read and leaves later messages queued.
				while( PhotonManager.Instance.messages.Count > 0 )
				{
					PhotonManager.Message message = PhotonManager.Instance.messages[0];
					PhotonManager.Instance.messages.Remove( message );

					// Messages of any other type are removed and discarded.
					if( message.type == PhotonManager.Message.Type.Sequence )
					{
						try
						{
							Message versionMessage = JsonUtility.FromJson<Message>( message.message );
							// Versions are parsed as dates, so the earlier one is the older build;
							// on a mismatch the result passed on is whether this client is the
							// older one.
							DateTime me = System.DateTime.Parse( BF.Data.Instance.version );
							DateTime you = System.DateTime.Parse( versionMessage.version );
							if( me != you )
							{
								self.RequestState<StateNeedUpdate>().SetResult( me < you );
								break;
							}

							self.enemyName = versionMessage.name;
							self.enemyNameOriginal = versionMessage.nameOriginal;
							self.enemyGuid = versionMessage.guid;
						}
						catch
						{
							break;
						}
						self.GotoDeckSelect();
						break;
					}
				}
			}
		}

		protected class StateNeedUpdate : StateMachine<T>.State
		{
			private OKDialog dialog;
			/// <summary>
			/// True when this client is older; then OK also opens the store before cancelling.
			/// </summary>
			bool isMeOld;

			private void OnClick()
			{
				dialog = null;
				if( isMeOld )
				{
					UIRoot.Instance.OpenStore();
				}
				self.OnClickCancel();
			}

			/// <summary>
			/// Opens the dialog here rather than in Init because the result is only known after
			/// RequestState hands this state back to StateCheckVersion.
			/// </summary>
			public void SetResult( bool isMeOld )
			{
				this.isMeOld = isMeOld;
				if( isMeOld )
				{
					dialog = OKDialog.Open(
						self.gameObject,
						MessageManager.Instance.GetMessage("MSG8711"),
						new OKDialog.OnClickCallbackFunc(OnClick)
						);
				}
				else
				{
					dialog = OKDialog.Open(
						self.gameObject,
						MessageManager.Instance.GetMessage("MSG8712"),
						new OKDialog.OnClickCallbackFunc(OnClick)
						);
				}
			}

			public override void Init()
			{
				SEManager.Instance.Play("44_error", true, 0f);
				// Cleared so a later disconnect does not make OnUpdate replace this dialog with
				// StateDisconnected.
				self.backIfDisconnected = false;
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

		protected class StateAnotherExit : StateMachine<T>.State
		{
			private OKDialog dialog;

			private void OnClick()
			{
				dialog = null;
				self.OnClickCancel();
			}

			public override void Init()
			{
				SEManager.Instance.Play("44_error", true, 0f);

				// Shows the disconnected message only if the connection dropped while the flag was
				// still set, else the other message; clearing the flag afterwards keeps OnUpdate
				// from switching away.
				if( self.backIfDisconnected && PhotonManager.Instance.state == PhotonManager.State.DISCONNECTED )
				{
					dialog = OKDialog.Open(
						UIRoot.Layer.Important,
						MessageManager.Instance.GetMessage("MSG8706"),
						new OKDialog.OnClickCallbackFunc(OnClick)
						);
				}
				else
				{
					dialog = OKDialog.Open(
						UIRoot.Layer.Important,
						MessageManager.Instance.GetMessage("MSG8713"),
						new OKDialog.OnClickCallbackFunc(OnClick)
						);
				}
				self.backIfDisconnected = false;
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

		/// <summary>
		/// Loads the prefab under parent and stores the callback on its T component; returns null
		/// when loading fails, so callers must check.
		/// </summary>
		public static T Open(GameObject parent, string prefabName, OnCallback callback)
		{
			GameObject gameObject = UIRoot.Instance.Load(parent, prefabName);
			if (gameObject == null)
			{
				return null;
			}
			T t = gameObject.GetComponent<T>();
			t.callback = callback;
			return t;
		}

		public void OnClickCancel()
		{
			// Cleared before Disconnect so OnUpdate does not treat this deliberate disconnect as a
			// lost connection.
			backIfDisconnected = false;
			PhotonManager.Instance.Disconnect();
			if (callback != null) {
				callback (Callback.CANCEL, null, null, null);
			}
			Close ();
		}
		
		public void Close()
		{
			RequestState<StateNOP>();
			WindowAnimation.Close(base.gameObject, null, true);
		}

		public void CheckVersion()
		{
			RequestState<StateCheckVersion>();
		}

		public void GotoDeckSelect()
		{
			// Reports the opponent details collected by StateCheckVersion, then closes the window
			// and idles the state machine.
			PhotonManager.Instance.CloseRoom();
			if (callback != null) {
				callback(Callback.GOTO_DECK_SELECT, enemyName, enemyNameOriginal, enemyGuid);
			}
			WindowAnimation.Close(base.gameObject, null, true);
			RequestState<StateNOP>();
		}

		public override void OnUpdate()
		{
			if( backIfDisconnected && PhotonManager.Instance.state == PhotonManager.State.DISCONNECTED )
			{
				backIfDisconnected = false;
				RequestState<StateDisconnected>();
				return;
			}
			// Shows the message followed by 0 to 3 dots, one more each second: at 6.5 s, 6.5 % 4 =
			// 2.5 gives 2 dots; with 0 dots textString stays null.
			if( waitTextString != null && waitTextString != "" )
			{
				this.waitText.text = this.waitTextString;
				int dotCount = (int)(Time.realtimeSinceStartup % 4f);
				string textString = null;
				for( int i = 0; i < dotCount; ++i )
				{
					textString += ".";
				}
				this.waitText.SetDirectText( textString, true );
			}
		}

		/// <summary>
		/// The base does nothing, so a subclass must request the next state here or
		/// StateConnectToServer keeps calling it.
		/// </summary>
		protected virtual void OnLobby()
		{
		}
	}
}
