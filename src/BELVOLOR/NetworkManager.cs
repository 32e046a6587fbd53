/*
 * Owns up to three NetworkSystem connections (login, game and verify server), each created by its
 * Connect method, and relays their connect, disconnect and message events to public Action fields.
 * Update pumps every live connection, and Close or CloseLSNetwork tears them down. A forced send
 * starts a one-second countdown and records the expected reply id. If a matching message arrives
 * on the login or game connection first, the wait ends; otherwise the countdown fires
 * OnWaitingForceMsg. Only one wait is pending at a time.
 */
using System;
using Google.Protobuf;
using MMLib;
using MMLib.Network;

namespace BELVOLOR
{
	public class NetworkManager : MMSingleton<NetworkManager>
	{
		/// <summary>
		/// Only FORCE_WAITING starts a wait in the sends shown; NO_WAITING and SOFT_WAITING behave
		/// the same.
		/// </summary>
		public enum GameMsgWaitType
		{
			NO_WAITING,     //不用等待返回
			SOFT_WAITING,   //不用等待返回
			FORCE_WAITING   //强制等待
		};

		//网络对象
		public NetworkSystem LoginServerNetwork;
		public NetworkSystem GameLogicNetwork;
		/// <summary>
		/// Created on the first forced send and reused for every later one.
		/// </summary>
		private TimeCountDownEntity _waitCounter;


		public Action OnLSConnected;
		public Action<DisconnectEventArgs> OnLSDisConnected;
		public Action<int, byte[]> OnLSMessageReceived;
		public Action OnGSConnected;
		public Action<DisconnectEventArgs> OnGSDisConnected;
		public Action<int, byte[]> OnGSMessageReceived;
		public Action OnForceMsgSend;
		public Action OnWaitingForceMsg;
		public Action OnWaitingMsgReceived;
		public NetworkSystem VerifyServerNetwork;
		public Action OnVSConnected;
		public Action<DisconnectEventArgs> OnVSDisConnected;
		public Action<int, byte[]> OnVSMessageReceived;
		public Action OnVerifyMsgReceived;
		/// <summary>
		/// Id of the reply being awaited; -1 means none, and each new forced send overwrites any
		/// earlier one.
		/// </summary>
		private int _waitMsgId = -1;

		public void ConnectToLoginServer()
		{
			// Each call builds a new NetworkSystem and overwrites the field; closing an earlier
			// one is left to Close or CloseLSNetwork.
			LoginServerNetwork = new NetworkSystem();
			LoginServerNetwork.Init(GameSettings.GetInstance().URL_LoginServer, GameSettings.GetInstance().URL_LoginServer_Port);
			LoginServerNetwork.Connect();

			LoginServerNetwork.OnConnected += delegate (object sender, EventArgs e)
			{
            MMLib.MMLogger.Log("Connected to login server");

            if (null != OnLSConnected)
				{
					OnLSConnected();
				}
			};

			LoginServerNetwork.OnDisconnected += delegate (object sender, DisconnectEventArgs args)
			{
            MMLib.MMLogger.Log("login server disconnected");

            if (null != OnLSDisConnected)
				{
					OnLSDisConnected(args);
				}
			};

			LoginServerNetwork.OnMessage += delegate (int msgId, byte[] msgData)
			{
				// The wait check runs before the listener, so OnWaitingMsgReceived fires before
				// the message itself is handed on.
				HandleOnWaitingMsgReceived(msgId);
				if (null != OnLSMessageReceived)
				{
					OnLSMessageReceived(msgId, msgData);
				}
			};
		}

		public void ConnectToGameServer(string url, int port)
		{
         MMLib.MMLogger.Log("Connecting to game server : " + url + ":" + port);
         GameLogicNetwork = new NetworkSystem();
			GameLogicNetwork.Init(url, port);
			GameLogicNetwork.Connect();

			GameLogicNetwork.OnConnected += delegate (object sender, EventArgs e)
			{
            MMLib.MMLogger.Log("Connected to game server");

            if (null != OnGSConnected)
				{
					OnGSConnected();
				}
			};

			GameLogicNetwork.OnDisconnected += delegate (object sender, DisconnectEventArgs args)
			{
            MMLib.MMLogger.Log("game server disconnected");

            if (null != OnGSDisConnected)
				{
					OnGSDisConnected(args);
				}
			};

			GameLogicNetwork.OnMessage += delegate (int msgId, byte[] msgData)
			{
				HandleOnWaitingMsgReceived(msgId);
				if (null != OnGSMessageReceived)
				{
					OnGSMessageReceived(msgId, msgData);
				}
			};
		}

		public void ConnectToVerifyServer()
		{
			VerifyServerNetwork = new NetworkSystem();
			// Falls back to a built-in host when the setting is null or empty; the port is fixed.
			VerifyServerNetwork.Init(string.IsNullOrEmpty(GameSettings.GetInstance().URL_VerifyServer) ? "203.0.113.10" : GameSettings.GetInstance().URL_VerifyServer, 3564);
			VerifyServerNetwork.Connect();

			VerifyServerNetwork.OnConnected += delegate (object sender, EventArgs e)
				{
				MMLib.MMLogger.Log("Connected to verify server");

				if (null != OnVSConnected)
					{
						OnVSConnected();
					}
				};

			VerifyServerNetwork.OnDisconnected += delegate (object sender, DisconnectEventArgs args)
				{
				MMLib.MMLogger.Log("verify server disconnected");

				if (null != OnVSDisConnected)
					{
						OnVSDisConnected(args);
					}
				};

			// Verify server messages never clear a forced wait.
			VerifyServerNetwork.OnMessage += delegate (int msgId, byte[] msgData)
				{
					if (null != OnVSMessageReceived)
					{
						OnVSMessageReceived(msgId, msgData);
					}
				};
		}

		public void SendMsgToVS(int msgId, IMessage msgData)
		{
			if (VerifyServerNetwork == null) return;
			VerifyServerNetwork.SendMsg(msgId, msgData);
		}

		/// <summary>
		/// 向游戏服务器发送消息
		/// </summary>
		/// <param name="msgId">协议ID</param>
		/// <param name="msgData">数据</param>
		/// <param name="waitingType">等待类型</param>
		public void SendMsg(int msgId, IMessage msgData, GameMsgWaitType waitingType = GameMsgWaitType.FORCE_WAITING)
		{
			if (GameLogicNetwork == null) return;

			GameLogicNetwork.SendMsg(msgId, msgData);
			if (waitingType == GameMsgWaitType.FORCE_WAITING)
			{
				HandleOnForceWaitMsgSend(msgId);
			}
		}

		/// <summary>
		/// 向登录服务器发送消息
		/// </summary>
		/// <param name="msgId">协议ID</param>
		/// <param name="msgData">数据</param>
		/// <param name="waitingType">等待类型</param>
		public void SendMsgToLS(int msgId, IMessage msgData, GameMsgWaitType waitingType = GameMsgWaitType.NO_WAITING)
		{
			if (LoginServerNetwork == null) return;

			LoginServerNetwork.SendMsg(msgId, msgData);
			if (waitingType == GameMsgWaitType.FORCE_WAITING)
			{
				HandleOnForceWaitMsgSend(msgId);
			}
		}

		/// <summary>
		/// 每帧消息检查
		/// </summary>
		public void Update()
		{
			if (LoginServerNetwork != null)
			{
				LoginServerNetwork.Update();
			}


			if (GameLogicNetwork != null)
			{
				GameLogicNetwork.Update();
			}

			if (VerifyServerNetwork != null)
			{
				VerifyServerNetwork.Update();
			}
		}

		/// <summary>
		/// 关闭连接
		/// </summary>
		public void Close()
		{
			// The fields are set to null so that later sends return early and Update skips them.
			if (LoginServerNetwork != null)
			{
				LoginServerNetwork.Close();
				LoginServerNetwork = null;
			}

			if (GameLogicNetwork != null)
			{
				GameLogicNetwork.Close();
				GameLogicNetwork = null;
			}

			if (VerifyServerNetwork != null)
			{
				VerifyServerNetwork.Close();
				VerifyServerNetwork = null;
			}
		}

		public void CloseLSNetwork()
		{
			if (LoginServerNetwork != null)
			{
				LoginServerNetwork.Close();
				LoginServerNetwork = null;
			}
		}

		/// <summary>
		/// 处理强制等待
		/// </summary>
		/// <param name="msgId"></param>
		private void HandleOnForceWaitMsgSend(int msgId)
		{
			// The finish callback is whatever OnWaitingForceMsg held when the counter was created;
			// assigning that field later does not reach the counter.
			if (_waitCounter == null)
			{
				_waitCounter = new TimeCountDownEntity();
				_waitCounter.SetOnFinished(OnWaitingForceMsg);
			}

			// Re-adds the counter if the manager no longer holds it, without adding it twice.
			if (!MMSingleton<TimeCountDownManager>.Instance.ContainsCounter(_waitCounter))
			{
				MMSingleton<TimeCountDownManager>.Instance.AddToPool(_waitCounter);
			}

			if (null != OnForceMsgSend)
			{
				OnForceMsgSend();
			}
			// Restarts the countdown at 1 on each forced send. The expected reply id is the sent
			// id plus 100000, so sending 2001 waits for 102001.
			_waitCounter.SetValue(1f);
			_waitCounter.Start();
			_waitMsgId = msgId + 100000;
		}

		/// <summary>
		/// 处理强制等待消息的返回
		/// </summary>
		/// <param name="msgId"></param>
		private void HandleOnWaitingMsgReceived(int msgId)
		{
			// Only an exact id match ends the wait. Resetting to -1 makes a repeated reply do
			// nothing, and stopping the counter keeps OnWaitingForceMsg from firing.
			if (_waitMsgId == msgId)
			{
				if (null != OnWaitingMsgReceived)
				{
					OnWaitingMsgReceived();
				}
				_waitMsgId = -1;
				if (_waitCounter != null)
					_waitCounter.Stop();
			}
		}
	}
}
