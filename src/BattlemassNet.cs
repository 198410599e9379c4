using UnityEngine;
using TNet;

namespace Battlemass
{
	using System.Collections.Generic;

	/// <summary>
	/// TNET networking layer for Battlemass.
	/// </summary>
	public class BattlemassNet : TNBehaviour
	{
		public class ServerInfo
		{
			public bool pw;
			public string name = string.Empty;
			public string ip = string.Empty;
			public string build = string.Empty;
			public ServerList.Entry server;
		}
		
		public enum State
		{
			None = 0,
			Broadcasting,
			RefreshServerList,
			WaitingToStart,
			Playing
		}

		// Network messages
		public enum RFCs : byte
		{
			OnServerBroadcast = 1,
			OnMatchData,
			OnClientReadyToPlay,
			OnOpponentQuit,
			OnPhaseChange,
			OnEndOfTurn,
			OnHarvest,
			OnPlaceUnit,
			OnMoveUnit,
			OnAttackUnit,
			OnCarrierAction,
			OnAcknowledge
		}

		// Ports
		static int GamePort		= 5127;
		static int BroadcastPort= 5128;
		static int LobbyPort	= 5129;
		static int LocalUDPPort	= 5130;

		/// <summary>
		/// Current instance.
		/// </summary>
		public static BattlemassNet Instance { get; private set; }
		
		/// <summary>
		/// Is logged in to the lobby server?
		/// </summary>
		public bool isLoggedIn { get; private set; }

		/// <summary>
		/// Is server list being refreshed?
		/// </summary>
		public bool serverListRefreshing { get; private set; }

		/// <summary>
		/// List of available servers.
		/// </summary>
		public List<ServerInfo> serverList { get; private set; }

		/// <summary>
		/// Has the other player acknowledged the game result?
		/// </summary>
		public bool oppHasAcknowledged { get; private set; }

		/// <summary>
		/// Opponent player.
		/// </summary>
		public TNet.Player otherPlayer { get; private set; }

		/// <summary>
		/// Networking state.
		/// </summary>
		public State state { get; set; }
		
		
		private bool isServer;
		private float serverSearchTimeout;
		private float lobbyRegTimeout;
		private TNLobbyClient lobby;

		/// <summary>
		/// Called when the script instance is being loaded.
		/// </summary>
		protected void Awake()
		{
			if (Application.isPlaying)
			{
				Instance = this;
				state = State.None;
				isLoggedIn = false;
				serverListRefreshing = false;
				oppHasAcknowledged = false;
				serverList = new List<ServerInfo>();
			}
		}
		
		/// <summary>
		/// Called on the first frame.
		/// </summary>
		protected void Start()
		{
			if (Application.isPlaying)
			{
				Tools.ResolveIPs(null);
				
				// Keep the device awake
				Screen.sleepTimeout = SleepTimeout.NeverSleep;

				GameGlobal.LobbyAddress = plyUtil.ReadHostFile(GameGlobal.LobbyAddress);

				lobby = gameObject.GetComponent<TNTcpLobbyClient>();
				lobby.remoteAddress = GameGlobal.LobbyAddress;
				lobby.remotePort = LobbyPort;
			}
		}

		/// <summary>
		/// Pausing stuff.
		/// </summary>
		protected void OnApplicationPause(bool pauseStatus)
		{
			if (pauseStatus)
			{
				if (TNManager.isConnected)
				{
					TNManager.SetTimeout(600);
				}
			}
			else
			{
				if (TNManager.isConnected)
				{
					TNManager.SetTimeout(10);
				}
			}
		}
		
		/// <summary>
		/// Called each frame after Update().
		/// </summary>
		protected void LateUpdate()
		{
			if (GameGlobal.Instance.sessionType == SessionType.Internet && state == State.Broadcasting)
			{
				if (lobbyRegTimeout > 0f)
				{
					if (!TNServerInstance.game.lobbyLink.isActive)
					{
						// TNLobbyServer has not responded yet
						lobbyRegTimeout -= Time.deltaTime;

						if (lobbyRegTimeout <= 0f)
						{
							// Timed out
							lobbyRegTimeout = 0;

							CloseConnection();
							DestroySession();

							BattlemassUI.Instance.ShowMessage("Error", "Error while trying to contact Lobby Server", BattlemassUI.Icon_Warning, 
				                                              "close", null);
							return;
						}
					}
					
					else
					{
						// TNLobbyServer is active - show WaitingForOpponent message now and reset lobbyRegTimeOut
						lobbyRegTimeout = 0f;
						BattlemassUI.Instance.ShowMessage(string.Empty, "Waiting for opponent to join ...", BattlemassUI.Icon_Wait, true, 
				   		                                  "cancel", new GeneralCallback(OnCancelWaitForOpponent));
					}
				}

				else if (!TNServerInstance.game.lobbyLink.isActive)
				{
					// Disconnected from lobby server
					CloseConnection();
					DestroySession();

					BattlemassUI.Instance.ShowMessage("Error", "Disconnected from Lobby Server", BattlemassUI.Icon_Warning, 
					                                  "close", null);
					return;
				}
			}

			if (serverListRefreshing)
			{
				if (GameGlobal.Instance.sessionType == SessionType.LAN || GameGlobal.Instance.sessionType == SessionType.Internet)
				{
					serverSearchTimeout -= Time.deltaTime;
					if (serverSearchTimeout <= 0)
					{
						CancelServerList();
					}
				}
			}
		}
		
		#region Networking callbacks
		
		/// <summary>
		/// Network error callback.
		/// </summary>
		protected void OnNetworkError(string message)
		{
			Debug.Log("OnNetworkError: " + message);
		}
		
		/// <summary>
		/// Network connect callback.
		/// </summary>
		protected void OnNetworkConnect(bool success, string message)
		{
			Debug.Log("OnNetworkConnect: " + success + ", " + message);
			
			if(isServer)
			{
				if (!success)
				{
					DestroySession();
					
					// Show error message
					BattlemassUI.Instance.ShowMessage("Error", "Error while trying to create game server: " + message, BattlemassUI.Icon_Warning, 
					                                  "close", null);
				}
				else
				{
					// Server started, join channel
					TNManager.JoinChannel(1, null, false, 2, GameGlobal.Instance.sessionSettings.password);
				}
			}
			
			else
			{
				if (!success)
				{
					DestroySession();
					
					// Show error message
					BattlemassUI.Instance.ShowMessage("Error", "Error while trying to connect: " + message, BattlemassUI.Icon_Warning, 
					                                  "close", null);
				}
				else
				{
					// Client connected, join channel
					TNManager.JoinChannel(1, null, false, 2, GameGlobal.Instance.sessionSettings.password);
				}
			}
		}
		
		/// <summary>
		/// Disconnect callback.
		/// </summary>
		protected void OnNetworkDisconnect()
		{
			Debug.Log("OnNetworkDisconnect");

			if (isServer) return;
			
			CancelInvoke("LoadMap");
			
			if (GameSession.Instance != null && state == State.Playing)
			{
				GameSession.Instance.OnBaseDestroyed(GameSession.Instance.player1, 0f, true);
			}
			else if (state != State.None)
			{
				// We have been disconnected
				DestroySession();
				
				// Show error message
				BattlemassUI.Instance.ShowMessage("Error", "Disconnected from game server.", BattlemassUI.Icon_Warning, 
				                                  "close", null);
			}
		}
		
		/// <summary>
		/// Join channel callback.
		/// </summary>
		protected void OnNetworkJoinChannel(bool success, string message)
		{
			Debug.Log("OnNetworkJoinChannel: " + success + ", " + message);
			
			if (!success)
			{
				state = State.None;
				
				DestroySession();
				
				// Show error message
				BattlemassUI.Instance.ShowMessage("Error", "Error while trying to connect: " + message, BattlemassUI.Icon_Warning, 
				                                  "close", null);
			}

			else if(isServer)
			{
				state = State.Broadcasting;

				if (GameGlobal.Instance.sessionType == SessionType.LAN)
				{
					BattlemassUI.Instance.ShowMessage(string.Empty, "Waiting for opponent to join ...", BattlemassUI.Icon_Wait, true, 
				   		                              "cancel", new GeneralCallback(OnCancelWaitForOpponent));

					TNManager.StartUDP(LocalUDPPort);
					InvokeRepeating("Broadcast", 0f, 2f);
				}
				else if (GameGlobal.Instance.sessionType == SessionType.Internet)
				{
					BattlemassUI.Instance.ShowMessage(string.Empty, "Contacting Lobby Server ...", BattlemassUI.Icon_Wait);
					lobbyRegTimeout = 10f;
				}
			}
			
			else
			{
				state = State.WaitingToStart;
				
				for (int i = 0; i < TNManager.players.size; i++)
				{
					// find other player
					if (TNManager.players.buffer[i].id != TNManager.playerID)
					{
						otherPlayer = TNManager.players.buffer[i];
						break;
					}
				}

				BattlemassUI.Instance.ShowMessage(string.Empty, "Receiving match data ...", BattlemassUI.Icon_Wait);
			}
		}
		
		/// <summary>
		/// Leave channel callback.
		/// </summary>
		protected void OnNetworkLeaveChannel()
		{
			Debug.Log("OnNetworkLeaveChannel");
		}
		
		/// <summary>
		/// Player joined channel callback.
		/// </summary>
		protected void OnNetworkPlayerJoin(TNet.Player plr)
		{
			Debug.Log("OnNetworkPlayerJoin: " + plr);
			
			if (isServer)
			{
				BattlemassUI.Instance.ShowMessage(string.Empty, "Opponent connected. Setting up match ...", BattlemassUI.Icon_Wait);

				otherPlayer = plr;
				StopBroadcastingServer();
				
				state = State.WaitingToStart;

				tno.Send((byte)RFCs.OnMatchData, otherPlayer, Map.Instance.EncodeMapData());
			}
		}
		
		/// <summary>
		/// Player left channel callback.
		/// </summary>
		protected void OnNetworkPlayerLeave(TNet.Player plr)
		{
			Debug.Log("OnNetworkPlayerLeave: " + plr);

			if (plr == null) return;
			
			if (isServer) 
			{
				if(state == State.Playing)
				{
					GameSession.Instance.OnBaseDestroyed(GameSession.Instance.player2, 0f, true);
				}
				else
				{
					CloseConnection();
					DestroySession();
					
					// Show error message
					BattlemassUI.Instance.ShowMessage("Error", "The opponent left before match could start.", BattlemassUI.Icon_Warning, 
					                                  "close", null);
				}
			}
		}
		
		/// <summary>
		/// Player renamed callback.
		/// </summary>
		protected void OnNetworkPlayerRenamed(TNet.Player p, string previous)
		{
			
		}
		
		#endregion
		
		/// <summary>
		/// Starts the server (including lobby registration).
		/// </summary>
		public void StartServer()
		{
			// Reset all properties
			state = State.None;
			otherPlayer = null;
			oppHasAcknowledged = false;
			isServer = true;
			serverListRefreshing = false;

			BattlemassUI.Instance.ShowMessage(string.Empty, "Connecting ...", BattlemassUI.Icon_Wait);

			// Create the server name
			TNServerInstance.serverName = GameGlobal.Instance.sessionSettings.matchName + 
				'\x1E' + GameGlobal.BUILD +
				'\x1E' + (string.IsNullOrEmpty(GameGlobal.Instance.sessionSettings.password) ? "0" : "1");
			
			if (GameGlobal.Instance.sessionType == SessionType.LAN)
			{
				if (TNServerInstance.Start(GamePort, 0, 0, null, TNServerInstance.Type.Lan))
				{
					TNManager.Connect("127.0.0.1", GamePort);
				}
				else
				{
					DestroySession();

					// Show error message
					BattlemassUI.Instance.ShowMessage("Error", "Error while trying to start game server.", BattlemassUI.Icon_Warning, 
					                                  "close", null);
				}
			}
			else
			{
				// Game server with registration to lobby server
				if (TNServerInstance.Start(GamePort, 0, null, TNServerInstance.Type.Tcp, Tools.ResolveEndPoint(GameGlobal.LobbyAddress, LobbyPort)))
				{
					TNManager.Connect("127.0.0.1", GamePort);
				}
				else
				{
					DestroySession();
					
					// Show error message
					BattlemassUI.Instance.ShowMessage("Error", "Error while trying to start game server.", BattlemassUI.Icon_Warning, 
					                                  "close", null);
				}
			}
		}
		
		/// <summary>
		/// Starts the client.
		/// </summary>
		public void StartClient()
		{
			// Reset all properties
			state = State.None;
			otherPlayer = null;
			oppHasAcknowledged = false;
			isServer = false;
			state = State.None;
			serverListRefreshing = false;
			serverList = new List<ServerInfo>();

			BattlemassUI.Instance.ShowMessage(string.Empty, "Connecting ...", BattlemassUI.Icon_Wait, true, 
			                                  "cancel", new GeneralCallback(OnCancelTryConnect));
			
			// Start connecting to the server
			if (GameGlobal.Instance.sessionSettings.serverInfo.server != null) // We found the server via lobby server (internet)
			{
				TNManager.Connect(GameGlobal.Instance.sessionSettings.serverInfo.server.externalAddress, null);
			}
			else // We only found the server via broadcast (LAN)
			{
				TNManager.Connect(GameGlobal.Instance.sessionSettings.serverInfo.ip, GamePort);
			}
		}

		/// <summary>
		/// Closes the connection.
		/// </summary>
		public void CloseConnection()
		{
			StopBroadcastingServer();
			TNManager.Disconnect();
			TNServerInstance.Stop();
			TNManager.StopUDP();
			
			TNLobbyClient.onChange = null;
			lobby.enabled = false;
		}

		/// <summary>
		/// Refreshes the server list.
		/// </summary>
		public void RefreshServerList()
		{
			CancelServerList();

			state = State.RefreshServerList;
			isServer = false;
			serverListRefreshing = true;
			serverSearchTimeout = 10f;
			serverList.Clear();

			if (GameGlobal.Instance.sessionType == SessionType.LAN)
			{
				TNManager.StartUDP(BroadcastPort);
			}
			else
			{
				// Query the lobby server
				TNLobbyClient.onChange = OnServerListChanged;
				lobby.enabled = true;
			}
		}

		/// <summary>
		/// Cancels the server list query.
		/// </summary>
		public void CancelServerList()
		{
			TNLobbyClient.onChange = null;
			lobby.enabled = false;
			TNManager.StopUDP();
			state = State.None;
			serverListRefreshing = false;
			serverSearchTimeout = 0f;
		}

		#region Network calls

		/// <summary>
		/// Server broadcast (LAN).
		/// </summary>
		[RFC((byte)RFCs.OnServerBroadcast)]
		public void OnServerBroadcast(string build, string matchName, bool password, string ip)
		{
			if (!serverListRefreshing) return;

			if (GameGlobal.Instance.sessionType == SessionType.LAN)
			{
				Debug.Log("OnServerBroadcast");

				// add to serverList if not already there
				bool exists = false;
				for (int s=0; s < serverList.Count; s++)
				{
					if (serverList[s].ip == ip)
					{
						exists = true;
						break;
					}
				}

				if (!exists)
				{
					// Add the server
					serverList.Add(new ServerInfo() { pw = password, name = matchName, ip = ip, build = build });

					if (serverSearchTimeout < 3f)
					{
						serverSearchTimeout = 3f;
					}
				}
			}
		}
		
		/// <summary>
		/// Received match data (Game objects, boards).
		/// </summary>
		[RFC((byte)RFCs.OnMatchData)]
		public void OnMatchData(string mapData)
		{
			GameGlobal.Instance.sessionSettings.mapData = mapData;

			BattlemassUI.Instance.ShowLoading();
			
			Invoke("LoadMap", 0.1f);
		}
		
		/// <summary>
		/// Client is ready to play.
		/// </summary>
		[RFC((byte)RFCs.OnClientReadyToPlay)]
		public void OnClientReadyToPlay()
		{
			state = State.Playing;
			
			BattlemassUI.Instance.HideMessage();
			
			GameSession.Instance.StartGame();
		}

		/// <summary>
		/// Other player quits.
		/// </summary>
		[RFC((byte)RFCs.OnOpponentQuit)]
		public void OnOpponentQuit()
		{
			state = State.None;

			tno.Send((byte)RFCs.OnAcknowledge, otherPlayer);

			GameSession.Instance.OnBaseDestroyed(GameSession.Instance.localPlayer == GameSession.Instance.player1 ? 
			                                     GameSession.Instance.player2 : GameSession.Instance.player1, 0f, true);
		}

		/// <summary>
		/// Phase has changed.
		/// </summary>
		[RFC((byte)RFCs.OnPhaseChange)]
		public void OnPhaseChange(int p)
		{
			GameSession.Instance.SetPhase((Phase)p);
		}
		
		/// <summary>
		/// End or turn.
		/// </summary>
		[RFC((byte)RFCs.OnEndOfTurn)]
		public void OnEndOfTurn()
		{
			GameSession.Instance.ChangeTurn();
		}
		
		/// <summary>
		/// Carrier harvests.
		/// </summary>
		[RFC((byte)RFCs.OnHarvest)]
		public void OnHarvest(int unitIdent, int tileId)
		{
			if (!IsValidIndex(Map.Instance.tiles, tileId)) return;

			GameSession.Instance.PlayHarvestSound(Map.Instance.tiles[tileId].go.transform.position);
			
			CameraController.Instance.LookAt(Map.Instance.tiles[tileId].go.transform.position);
			
			Unit unit = GameSession.Instance.remotePlayer.GetUnit(unitIdent);
			GameSession.Instance.remotePlayer.HarvestTile(unit, Map.Instance.tiles[tileId]);
		}
		
		/// <summary>
		/// Drag & drop carrier, structure or auxillary to gameboard.
		/// </summary>
		[RFC((byte)RFCs.OnPlaceUnit)]
		public void OnPlaceUnit(int unitIdent, int tileId, int unitForPlacementId)
		{
			if (!IsValidIndex(Map.Instance.tiles, tileId)) return;
			if (!IsValidIndex(GameSession.Instance.remotePlayer.isBlue ? GameSession.Instance.blueUnitFabs : 
				GameSession.Instance.redUnitFabs, unitForPlacementId)) return;

			GameSession.Instance.PlayPlacementSound(Map.Instance.tiles[tileId].go.transform.position);
			
			CameraController.Instance.LookAt(Map.Instance.tiles[tileId].go.transform.position);
			
			GameObject unitFab = GameSession.Instance.remotePlayer.isBlue ? GameSession.Instance.blueUnitFabs[unitForPlacementId] : 
				GameSession.Instance.redUnitFabs[unitForPlacementId];
			
			GameSession.Instance.remotePlayer.PlaceUnit(Map.Instance.tiles[tileId], unitFab, Quaternion.Euler(0f, Random.Range(0f, 360f), 0f), unitIdent);
		}
		
		/// <summary>
		/// Moving any military unit.
		/// </summary>
		[RFC((byte)RFCs.OnMoveUnit)]
		public void OnMoveUnit(int unitIdent, string pathData)
		{
			Unit unit = GameSession.Instance.remotePlayer.GetUnit(unitIdent);
			
			List<int> path = DecodeIntList(pathData);
			
			GameSession.Instance.MoveUnitFromRemote(unit, path);
		}
		
		/// <summary>
		/// Military unit attacks other unit (a carrier, structure or auxillary).
		/// </summary>
		[RFC((byte)RFCs.OnAttackUnit)]
		public void OnAttackUnit(int attackerIdent, int targetIdent)
		{
			Unit attacker = GameSession.Instance.remotePlayer.GetUnit(attackerIdent);
			Unit target = GameSession.Instance.localPlayer.GetUnit(targetIdent);
			
			GameSession.Instance.AttackUnitFromRemote(attacker, target);
		}
		
		/// <summary>
		/// Harvest/load/unload action for carrier.
		/// </summary>
		[RFC((byte)RFCs.OnCarrierAction)]
		public void OnCarrierAction(int carrierIdent)
		{
			Unit carrier = GameSession.Instance.remotePlayer.GetUnit(carrierIdent);
			
			GameSession.Instance.CarrierActionFromRemote(carrier);
		}
		
		/// <summary>
		/// Other player acknowledges that he has left the match.
		/// </summary>
		[RFC((byte)RFCs.OnAcknowledge)]
		public void OnAcknowledge()
		{
			state = State.None;
			oppHasAcknowledged = true;
		}
		
		#endregion

		/// <summary>
		/// Called when the TNLobbyClient has data.
		/// </summary>
		private void OnServerListChanged()
		{
			Debug.Log("OnServerListChanged: " + TNLobbyClient.knownServers.list.size);

			if (!TNLobbyClient.isActive)
			{
				if (serverSearchTimeout <= 0)
				{
					CancelServerList();
					
					// Show error message
					BattlemassUI.Instance.ShowMessage("Error", "Error while trying to contact Lobby Server.", BattlemassUI.Icon_Warning, 
					                                  "close", null);
				}

				return;
			}

			if (TNLobbyClient.knownServers.list.size > 0)
			{
				TNet.List<ServerList.Entry> list = TNLobbyClient.knownServers.list;

				for (int i=0; i < list.size; i++)
				{
					ServerList.Entry s = list[i];

					// Parse the server name and add appropriate ones
					string[] data = s.name.Split('\x1E');
					serverList.Add(new ServerInfo() { pw = data[2] == "1" ? true : false, name = data[0], build = data[1], server = s });
				}
			}
			
			CancelServerList();
		}
		
		#region Callbacks
		
		private void OnCancelTryConnect(params object[] args)
		{
			TNManager.Disconnect();
			DestroySession();
		}
		
		private void OnCancelWaitForOpponent(params object[] args)
		{
			StopBroadcastingServer();
			TNServerInstance.Stop();
			DestroySession();
		}
		
		#endregion
		
		/// <summary>
		/// Broadcast server.
		/// </summary>
		private void Broadcast()
		{
			if(state != State.Broadcasting) 
			{
				// not broadcasting anymore
				CancelInvoke("Broadcast");
				return;
			}

			// Broadcast our current server information
			tno.BroadcastToLAN(BroadcastPort, (byte)RFCs.OnServerBroadcast, // RFC number to call on the LAN joining game servers
			             GameGlobal.BUILD, 										  // build number used to verify compatibility
			             GameGlobal.Instance.sessionSettings.matchName, 		  // match name
			             !string.IsNullOrEmpty(GameGlobal.Instance.sessionSettings.password), // pw protected?
			             Tools.localAddress.ToString());						  // local ip address
		}
		private void StopBroadcastingServer()
		{
			if (state == State.Broadcasting)
			{
				state = State.None;
				
				TNManager.StopUDP();
				
				if (TNServerInstance.game.lobbyLink != null)
				{
					TNServerInstance.game.lobbyLink.Stop();
				}
			}
		}

		#region Networking helper functions

		/// <summary>
		/// Encodes int list value.
		/// </summary>
		public static string EncodeIntList(List<int> data)
		{
			string s = string.Empty;
			
			// note this could be optimized to not send a final separation character for the last entry
			for (int i=0; i < data.Count; i++)
			{
				s += (data[i].ToString() + '\x001E');		
			}
			
			return s;
		}
		
		/// <summary>
		/// Decodes int list value.
		/// </summary>
		/// <returns>
		/// The int list.
		/// </returns>
		/// <param name='data'>
		/// Data.
		/// </param>
		public static List<int> DecodeIntList(string data)
		{
			List<int> l = new List<int>();
			
			string[] strarr = data.Split('\x001E');
			for (int i=0; i < strarr.Length; i++)
			{
				if (string.IsNullOrEmpty(strarr[i])) continue;
				
				l.Add(int.Parse(strarr[i]));
			}
			
			return l;
		}

		/// <summary>
		/// Checks that an index lies within the given collection.
		/// </summary>
		private static bool IsValidIndex(System.Collections.ICollection items, int index)
		{
			return items != null && index >= 0 && index < items.Count;
		}

		/// <summary>
		/// Returns from game to lobby.
		/// </summary>
		private void DestroySession()
		{
			BattlemassUI.Instance.ShowLobby();
			BattlemassUI.Instance.ShowPlayMenu();

			Application.LoadLevel("empty");
		}

		/// <summary>
		/// Loads game map level.
		/// </summary>
		private void LoadMap()
		{
			Application.LoadLevel("map");
		}

		#endregion
	}
}
