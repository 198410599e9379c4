using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Vectrosity;
using HighlightingSystem;

namespace Battlemass
{
    public class GameSession : MonoBehaviour
    {
        #region PUBLIC_FIELDS
        
		public GameObject markerFab;
        public GameObject targetMarkerFab;
        public Material movementLineMat;
        public AudioSource sfxAlert;
        public AudioSource sfxExplosion;
        public AudioSource sfxHarvest;
        public AudioSource sfxPlacement;
        public GameObject[] mainBuildingFabs = new GameObject[2];
        public GameObject[] blueUnitFabs = new GameObject[0];
        public GameObject[] redUnitFabs = new GameObject[0];
		
		#endregion
		
		#region PRIVATE_FIELDS
        
        private Player _activePlayer;
 		private Ray ray;
        private RaycastHit hit;
		private RaycastHit[] hits;
        private Vector3 v3;
        private float autoPhaseTimer = 0;
        private float autoUnitTimer = 0;
        private bool cancelBeingHandled = false;
        private bool markersWhereActivated = false;
        private Transform markersParent;
        private int unitForPlacementId = -1;
        private Unit unitForPlacement;
        private Animator prevAnimatedMarker;
        private VectorLine movementLine;
        private List<int> path;
        private bool unitJustSelected;
        private Highlighter targetedHighlight;
        private GameObject targetMarker;

        
        private bool canSelect;
		private Unit unitHlp;
        private TileObject tileHlp;
        private List<int> markedNodes = new List<int>(0);
        private int idleNameHash = -1;
        private int aniNameHash = -1;
        private int movementMarkerTo = -1;
        private Player winner;
        private bool opponentQuit = false;
        private float acknowledgeTimer = 0;
		
		#endregion
		
		#region PUBLIC_PROPERTIES
		
		static public GameSession Instance
		{
			get;
			private set;
		}
		
		static public bool Paused
		{
			get;
			set;
		}
		
		static public FXHandler fxHandler
		{
			get;
			private set;
		}

		static public int tilesLayer
		{
			get;
			set;
		}
		
		static public int rampsLayer
		{
			get;
			set;
		}
		
		static public int propsLayer
		{
			get;
			set;
		}

		static public int unitsLayer
		{
			get;
			set;
		}
		
		static public int tilesAndUnitsMask
		{
			get;
			set;
		}

		public Unit selectedUnit
		{
			get;
			private set;
		}
        
        public int turnNumber
        {
            get;
            private set;
        }
        
        public Phase phase
        {
            get;
            private set;
        }
        
        public Player player1
        {
            get;
            private set;
        }
        
        public Player player2
        {
            get;
            private set;
        }
        
        public Player localPlayer
        {
            get;
            private set;
        }
        
        public Player otherPlayer
        {
            get;
            private set;
        }
        
        public Player remotePlayer
        {
            get;
            private set;
        }
        
        public Player activePlayer
        {
            get
            {
                return _activePlayer;
            }
            private set
            {
                _activePlayer = value;
                otherPlayer = (_activePlayer == player1) ? player2 : player1;
                if(_activePlayer.type == Player.PlayerType.Local)
                {
                    localPlayer = _activePlayer;
                }
            }
        }
		
		public Activity activity
		{
			get;
			private set;
		}
		
		#endregion
		
		#region UNITY_METHODS
		
        protected void Awake()
        {
            activity = Activity.Starting;
            Paused = true;
            Instance = this;
            fxHandler = gameObject.GetComponent<FXHandler>();
            selectedUnit = null;
            tilesLayer = LayerMask.NameToLayer("Tiles");
            rampsLayer = LayerMask.NameToLayer("Ramps");
            propsLayer = LayerMask.NameToLayer("Props");
            unitsLayer = LayerMask.NameToLayer("Units");
            tilesAndUnitsMask = (1 << tilesLayer)|(1 << unitsLayer);
            GameGlobal.Load();
        }

        protected void Start()
        {
            UpdateSoundVolume();
            GameGlobal.Instance.audioListenerTr.GetComponent<SimpleFollow>().SetTarget(Camera.main.transform);
            markersParent = new GameObject("PlacementMarkers").transform;
            idleNameHash = Animator.StringToHash("Idle");
            aniNameHash = Animator.StringToHash("Ani"); 
            VectorLine.SetCamera3D(Camera.main);
            VectorLine.SetCanvasCamera(Camera.main);
            movementLine = new VectorLine("MovementLine", new Vector3[0], movementLineMat, 12.0f, LineType.Continuous, Joins.None);
            targetMarker = (GameObject)(Instantiate(targetMarkerFab));
            targetMarker.SetActive(false);
            if(GameGlobal.Instance.sessionType == SessionType.LAN || GameGlobal.Instance.sessionType == SessionType.Internet)
            {
                if(GameGlobal.Instance.sessionSettings.matchOwner == true)
                {
                    BattlemassNet.Instance.StartServer();   
                }
                else
                {
                    this.StartGame();
                    BattlemassNet.Instance.state = BattlemassNet.State.Playing;
                    BattlemassNet.Instance.tno.Send((byte)BattlemassNet.RFCs.OnClientReadyToPlay, BattlemassNet.Instance.otherPlayer);
                }
            }
            else
            {
                this.StartGame();
            }
        }

		private void InitPlayers()
        {
            turnNumber = 1;
            phase = Phase.Combat;
            switch(GameGlobal.Instance.sessionType)
            {
                case SessionType.Tutorial:
                    CreatePlayers_Tutorial();
                    break;
                case SessionType.SinglePlayer:
                    CreatePlayers_Single();
                    break;
                case SessionType.Hotseat:
                    CreatePlayers_Hotseat();
                    break;
                case SessionType.LAN:
                case SessionType.Internet:
                    CreatePlayers_Multiplayer();
                    break;
            }
        }
        
        private void CreatePlayers_Tutorial()
        {
            player1 = gameObject.AddComponent<Player>();
            player2 = gameObject.AddComponent<Player>();
            player1.type = Player.PlayerType.Local;
            player2.type = Player.PlayerType.Local;
            player1.isBlue = true;
            player2.isBlue = false;
            player1.playerNumber = 1;
            player2.playerNumber = 2;
            localPlayer = player1;
            activePlayer = player1;
        }

        private void CreatePlayers_Single()
        {
            player1 = gameObject.AddComponent<Player>();
            player2 = gameObject.AddComponent<AIPlayer>();
            player1.type = Player.PlayerType.Local;
            player2.type = Player.PlayerType.AI;
            player1.isBlue = true;
            player2.isBlue = false;
            player1.playerNumber = 1;
            player2.playerNumber = 2;
            localPlayer = player1;
            activePlayer = player1;
            (player2 as AIPlayer).Init(player1, redUnitFabs);
        }

        private void CreatePlayers_Hotseat()
        {
            player1 = gameObject.AddComponent<Player>();
            player2 = gameObject.AddComponent<Player>();
            player1.type = Player.PlayerType.Local;
            player2.type = Player.PlayerType.Local;
            player1.isBlue = true;
            player2.isBlue = false;
            player1.playerNumber = 1;
            player2.playerNumber = 2;
            localPlayer = player1;
            activePlayer = player1;
        }
        private void CreatePlayers_Multiplayer()
        {
            player1 = gameObject.AddComponent<Player>();
            player2 = gameObject.AddComponent<Player>();

            if(GameGlobal.Instance.sessionSettings.matchOwner == true)
            {
                player1.type = Player.PlayerType.Local;
                player2.type = Player.PlayerType.Remote;
                player1.isBlue = true;
                player2.isBlue = false;
                player1.playerNumber = 1;
                player2.playerNumber = 2;
                localPlayer = player1;
                remotePlayer = player2;
                activePlayer = player1;
            }
            else
            {
                player1.type = Player.PlayerType.Remote;
                player2.type = Player.PlayerType.Local;
                player1.isBlue = false;
                player2.isBlue = true;
                player1.playerNumber = 1;
                player2.playerNumber = 2;
                localPlayer = player2;
                remotePlayer = player1;
                activePlayer = player1;
            }
        }

        private void PlaceMainBuildings()
        {
            GameObject go, buildings;
            
            buildings = GameObject.Find("Buildings");
            if(buildings == null)
            {
                buildings = new GameObject("Buildings");
            }
            
            go = (GameObject)(Instantiate(mainBuildingFabs[(player1.isBlue == true) ? 0 : 1]));
            go.transform.position = Map.Instance.mapnav.grid[Map.Instance.playerStartIdx_1].position + Map.Instance.tileTopOffs;
            go.name = "Base Player 1";
            go.transform.parent = buildings.transform;
            Map.Instance.tiles[Map.Instance.playerStartIdx_1].landUnit = go.GetComponent<Unit>();
            Map.Instance.tiles[Map.Instance.playerStartIdx_1].landUnit.owner = player1;
            Map.Instance.tiles[Map.Instance.playerStartIdx_1].landUnit.tile = Map.Instance.tiles[Map.Instance.playerStartIdx_1];
            go = (GameObject)(Instantiate(mainBuildingFabs[(player2.isBlue == true) ? 0 : 1]));
            go.name = "Base Player 2";
            go.transform.position = Map.Instance.mapnav.grid[Map.Instance.playerStartIdx_2].position + Map.Instance.tileTopOffs;
            go.transform.parent = buildings.transform;
            go.transform.localRotation = Quaternion.Euler(0.0f, 180.0f, 0.0f);
            Map.Instance.tiles[Map.Instance.playerStartIdx_2].landUnit = go.GetComponent<Unit>();
            Map.Instance.tiles[Map.Instance.playerStartIdx_2].landUnit.owner = player2;
            Map.Instance.tiles[Map.Instance.playerStartIdx_2].landUnit.tile = Map.Instance.tiles[Map.Instance.playerStartIdx_2];
        }
        
        public void StartGame()
        {
            InitPlayers();
            PlaceMainBuildings();
            if(GameGlobal.Instance.sessionType == SessionType.Tutorial)
            {
                GameObject.Find("TutorialController").GetComponent<Tutorial>().Init();
            }
            BattlemassUI.Instance.ShowHUD();
            SetPhase(Phase.Combat);
            Paused = false;
			activity = Activity.Normal;
        }
		
		protected void OnApplicationFocus(bool focusStatus)
		{
			if(GameGlobal.Instance != null)
			{
				if(GameGlobal.Instance.sessionType == SessionType.Tutorial)
				{
					return;
				}
				if(focusStatus == false && activity != Activity.Starting)
				{
					ClearSelectedBuildUnit();
					ClearSelectedUnit();
					BattlemassUI.Instance.ShowBuildMenu(false);
					BattlemassUI.Instance.UpdateUnitNfo();
				}
			}
		}
        
        protected void Update()
        {
            if(Paused == true || activity != Activity.Normal || GameGlobal.Instance.sessionType == SessionType.Tutorial)
            {
                return;
            }
            #if !UNITY_IOS && !UNITY_ANDROID
            if(Input.GetKeyDown(KeyCode.Escape) && BattlemassUI.Instance.NeedToHandleCancel() == false)
            {
                if(unitForPlacementId >= 0)
                {
                    cancelBeingHandled = true;
                    this.ClearSelectedBuildUnit();
                }
                else if(Instance.selectedUnit != null)
                {
                    cancelBeingHandled = true;
                    Instance.ClearSelectedUnit();
                }
            }
            #endif
            if(autoPhaseTimer > 0)
            {
                autoPhaseTimer -= Time.deltaTime;

                if(autoPhaseTimer <= 0)
                {
                    autoPhaseTimer = 0;
                    NextPhase();   
                }
            }
            if(phase == Phase.Harvest && autoUnitTimer > 0)
            {
                autoUnitTimer -= Time.deltaTime;

                if(autoUnitTimer <= 0)
                {
                    autoUnitTimer = 0;
                    SelectNextHarvester(true);
                }            
            }
            UnitSelectionUpdate();
            if(activePlayer.type == Player.PlayerType.Local && unitJustSelected == false)
            {
                if(phase == Phase.Combat)
                {
                    this.CombatUpdate();
                }
                else if(phase == Phase.Harvest)
                {
                    this.HarvestUpdate();
                }
                else if(phase == Phase.Build)
                {
                    this.BuildUpdate();
                }
            }
        }

        protected void LateUpdate()
        {
            if(activity == Activity.BaseExploding)
            {
                acknowledgeTimer -= Time.deltaTime;
                if(acknowledgeTimer <= 0 || BattlemassNet.Instance.oppHasAcknowledged == true)
                {
                    CancelInvoke("SessionEnd");
                    Invoke("SessionEnd", 0);
                }
            }
            cancelBeingHandled = false;
            if(unitJustSelected == true)
            {
                unitJustSelected = false;
            }
            if(Paused == false)
            {
                activePlayer.Think();
            }
		}
        #endregion
        #region GENERAL_METHODS        
        public void UpdateSoundVolume()
        {
            sfxAlert.volume = GameGlobal.Instance.gameSettings.fxVolume;
            sfxAlert.mute = (GameGlobal.Instance.gameSettings.fxVolume <= 0.0f);
            sfxExplosion.volume = GameGlobal.Instance.gameSettings.fxVolume;
            sfxExplosion.mute = (GameGlobal.Instance.gameSettings.fxVolume <= 0.0f);
            sfxHarvest.volume = GameGlobal.Instance.gameSettings.fxVolume;
            sfxHarvest.mute = (GameGlobal.Instance.gameSettings.fxVolume <= 0.0f);
            sfxPlacement.volume = GameGlobal.Instance.gameSettings.fxVolume;
            sfxPlacement.mute = (GameGlobal.Instance.gameSettings.fxVolume <= 0.0f);
            if(player1 != null)
            {
                player1.UpdateSoundVolume();
            }
            if(player2 != null)
            {
                player2.UpdateSoundVolume();
            }
        }
        
        public void InvalidActionDetected(string message)
        {
            Debug.LogError(message);
        }

        public bool NeedToHandleCancel()
        {
            if(GameGlobal.Instance.sessionType == SessionType.Tutorial)
            {
                return false;
            }
            return ((cancelBeingHandled == true || unitForPlacementId >= 0 || selectedUnit != null) && 
                    (Paused == false || activity != Activity.Normal));
        }

        public void QuitSession()
        {
            if(GameGlobal.Instance.sessionType == SessionType.Tutorial)
            {
                BattlemassUI.Instance.ShowTutorial(false);
                BattlemassUI.Instance.ShowLobby();
                Application.LoadLevel("empty");
                return;
            }
            BattlemassUI.Instance.ShowMessage("Quit Match", 
                                              "Are you sure you want to quit this match?",
                                              BattlemassUI.Icon_Question,
                                              "yes", new GeneralCallback(OnYesQuitSession),
                                              "no", null,
                                              null, null);
        }

        public void DestroySession()
        {
            BattlemassUI.Instance.ShowLobby();
            BattlemassUI.Instance.ShowPlayMenu();
            Application.LoadLevel("empty");
        }

        public void PlayHarvestSound(Vector3 pos)
        {
            sfxHarvest.transform.position = pos;
            sfxHarvest.Play();
        }

        public void PlayPlacementSound(Vector3 pos)
        {
            sfxPlacement.transform.position = pos;
            sfxPlacement.Play();
        }
        #endregion
        #region TURN_PHASE_METHODS
        public void NextPhase()
        {
            switch(phase)
            {
                case Phase.Combat:
                    SetPhase(Phase.Harvest);
                    break;
                case Phase.Harvest:
                    SetPhase(Phase.Build);
                    break;
                case Phase.Build:
                    ChangeTurn();
                    break;
            }
        }
        
        public void SetPhase(Phase p)
        {
            autoPhaseTimer = 0;
            phase = p;
            BattlemassUI.Instance.UpdateTurnNfo();
            if(activePlayer.type == Player.PlayerType.Local)
            {
                if(otherPlayer.type == Player.PlayerType.Remote)
                {
                    BattlemassNet.Instance.tno.Send((byte)BattlemassNet.RFCs.OnPhaseChange, BattlemassNet.Instance.otherPlayer, (int)phase);
                }
                if(GameGlobal.Instance.sessionType != SessionType.Tutorial)
                {
                    switch(phase)
                    {
                        case Phase.Combat:
                            if(activePlayer.combatUnits.Count == 0)
                            {
                                autoPhaseTimer = 0.3f;
                            }
                            else
                            {
                                SetSelectedUnit(activePlayer.combatUnits[0]);
                            }
                            break;
                        case Phase.Harvest:
                            SetSelectedUnit(activePlayer.mainBuilding);
                            break;
                        case Phase.Build:
                            SetSelectedUnit(activePlayer.mainBuilding);
                            break;
                    }
                }
            }
        }
        
        public void ChangeTurn()
        {
            if(otherPlayer.type == Player.PlayerType.Remote)
            {
                BattlemassNet.Instance.tno.Send((byte)BattlemassNet.RFCs.OnEndOfTurn, BattlemassNet.Instance.otherPlayer);
            }
            turnNumber ++;
            ClearSelectedUnit();
			activePlayer.ResetUnits();
            activePlayer = (activePlayer == player1) ? player2 : player1;
            SetPhase(Phase.Combat);
            BattlemassUI.Instance.UpdateEdonNfo();
            if(activePlayer.type == Player.PlayerType.Local)
            {
                sfxAlert.Play();
            }
        }
        #endregion 
        #region UNIT_SELECTION

        private void UnitSelectionUpdate()
		{
			if(Input.GetMouseButtonDown(0) && !EventSystem.current.IsPointerOverGameObject() && unitForPlacementId < 0)
			{
				ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				if(Physics.Raycast(ray, out hit, 100.0f, 1 << unitsLayer))
				{
					unitHlp = hit.transform.GetComponent<Unit>();
                    canSelect = true;

                    if(phase == Phase.Combat && selectedUnit != null && unitHlp != null && activePlayer.type == Player.PlayerType.Local && 
                       selectedUnit.owner == activePlayer && selectedUnit.CanAttackTarget(unitHlp) == true)
                    {
                        canSelect = false;   
                    }

                    if(canSelect == true)
                    {
                        SetSelectedUnit(unitHlp);
                    }
                    unitHlp = null;

				}
			}
		}
		
		public void ClearSelectedUnit()
        {
            SetSelectedUnit(null);
		}
		
		public void SetSelectedUnit(Unit unit)
        {
			ClearMarkers();
			ClearTargetHighlighting();
            if(selectedUnit != null)
            {
			    SelectedUnitHighlight(false);
            }
            unitJustSelected = true;
            selectedUnit = unit;
            BattlemassUI.Instance.UpdateUnitNfo();
            if(selectedUnit == null)
			{
				CameraController.Instance.ClearTarget();
				return;
			}
			
			SelectedUnitHighlight(true);
			CameraController.Instance.SetTarget(selectedUnit.transform);
            if(activePlayer.type == Player.PlayerType.Local && selectedUnit.owner == activePlayer)
            {
                if(phase == Phase.Combat)
                {
                    if(selectedUnit.movesAvailable > 0)
                    {
                        markedNodes = Map.Instance.GetValidMoveTilesRecursive(selectedUnit.tile.idx, 
                                                                              selectedUnit.movesAvailable, selectedUnit.isCarrier, null);
                        ShowMarkers();
                    }
                }
                else if(phase == Phase.Harvest)
                {
                    if(selectedUnit.type == Unit.UnitType.Harvester || selectedUnit.type == Unit.UnitType.Base)
                    {
                        if(selectedUnit.hasAttackedThisTurn == false)
                        {
                            markedNodes = Map.Instance.mapnav.NodeIndicesAround(selectedUnit.tile.node.idx, 3, false, HarvesterValidationCallback);
                            ShowMarkers();
                        }
                    }
                }
            }
        }

        public void SelectNextUnit(bool next)
        {
            if(activePlayer.type != Player.PlayerType.Local)
            {
                return;
            }
            if(phase == Phase.Combat)
            {
                if(activePlayer.combatUnits.Count > 0)
                {
                    if(selectedUnit != null)
                    {
                        int iCurr = activePlayer.combatUnits.IndexOf(selectedUnit);
                        iCurr ++;
                        if(iCurr >= activePlayer.combatUnits.Count)
                        {
                            iCurr = 0;
                        }
                        SetSelectedUnit(activePlayer.combatUnits[iCurr]);
                    }
                    else
                    {
                        SetSelectedUnit(activePlayer.combatUnits[0]);
                    }
                }                  
            }
            else if(phase == Phase.Harvest)
            {
                if(activePlayer.harvesters.Count > 0)
                {
					if(selectedUnit != null)
					{
	                    int iCurr = 0;
	                    if(selectedUnit != activePlayer.mainBuilding)
	                    {
	                        iCurr = activePlayer.harvesters.IndexOf(selectedUnit) + 1;
	                    }
	                    if(iCurr < activePlayer.harvesters.Count)
	                    {
	                        SetSelectedUnit(activePlayer.harvesters[iCurr]);
	                    }
	                    else
	                    {
	                        SetSelectedUnit(activePlayer.mainBuilding);
	                    }
					}
					else
					{
						SetSelectedUnit(activePlayer.mainBuilding);
					}
                }
                else
                {
                    SetSelectedUnit(activePlayer.mainBuilding);
                }
            }
            else if(phase == Phase.Build)
            {
                SetSelectedUnit(activePlayer.mainBuilding);
            }
        }

        private void SelectedUnitHighlight(bool show)
        {
            if(selectedUnit == null)
            {
                return;
            }
            
            if(show == true)
            {
                selectedUnit.GetComponent<Highlighter>().ConstantOn(selectedUnit.owner.isBlue ? blueColour : orangeColour);
            }
            else
            {
                selectedUnit.GetComponent<Highlighter>().Off();
            }
        }

        private static Color blueColour = new Color(0.0f, 0.7f, 1.0f, 1.0f);
        private static Color orangeColour = new Color(1.0f, 0.3f, 0.0f, 1.0f);

        public void ShowTargetHighlighting(Unit unit, bool isInRange = true)
        {
            if(targetedHighlight != null)
            {
                if(targetedHighlight.gameObject == unit.gameObject)
                {
                    return;
                }
                ClearTargetHighlighting();
            }
            targetedHighlight = unit.GetComponent<Highlighter>();
            if(isInRange == true)
            {
                targetedHighlight.FlashingOn(Color.red, transparentRed);
                targetMarker.SetActive(true);
                targetMarker.transform.position = unit.tile.node.position + Map.Instance.tileAboveOffs;
                if(unit.isCarrier == true)
                {
                    targetMarker.transform.position += new Vector3(0.0f, 0.7f, 0.0f);
                }
            }
            else
            {
                targetedHighlight.FlashingOn(Color.grey, transparentGrey);
            }
        }

        public void ClearTargetHighlighting()
        {
            if(targetedHighlight != null)
            {
                targetedHighlight.Off();  
                targetedHighlight = null;
                targetMarker.SetActive(false);
           }
        }
		#endregion
        #region COMBAT_PHASE
		private void CombatUpdate()
		{
			if(activity != Activity.Normal)
            {
                return;
            }
            if(selectedUnit != null && !EventSystem.current.IsPointerOverGameObject() && selectedUnit.owner == activePlayer && activePlayer.type == Player.PlayerType.Local)
            {
                
                ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                hits = Physics.RaycastAll(ray, 100.0f, tilesAndUnitsMask);
                if(hits.Length > 0)
                {
                    if(selectedUnit.hasAttackedThisTurn == false && selectedUnit.maxRange > 0)
                    {
                        unitHlp = this.GetUnitFromHits();
                        if(unitHlp != null)
                        {
                            if(unitHlp.owner != activePlayer)
                            {
								bool isInRange = selectedUnit.CanAttackTarget(unitHlp);
                                if(isInRange == true && Input.GetMouseButtonDown(0))
                                {
                                    AnimateMarker(null);
									HideMovementLine();
                                    SelectedUnitHighlight(false);
                                    ClearTargetHighlighting();
                                    activity = Activity.UnitAttacking;
                                    Paused = true;
                                    BattlemassUI.Instance.ShowHUDPanels(false);
                                    selectedUnit.AttackUnit(unitHlp, OnUnitAttackCompleted, false);
                                    if(otherPlayer.type == Player.PlayerType.Remote)
                                    {
                                        BattlemassNet.Instance.tno.Send((byte)BattlemassNet.RFCs.OnAttackUnit, BattlemassNet.Instance.otherPlayer, 
                                                                        selectedUnit.ident, unitHlp.ident);
                                    }
                                    unitHlp = null;
                                    return;
                                }
                                else
                                {
                                    ShowTargetHighlighting(unitHlp, isInRange);
                                    AnimateMarker(null);
                                    HideMovementLine();
                                    unitHlp = null;
                                    return;
                                }
                            }
                            else
                            {
                                unitHlp = null;
                            }
                        }

                    }
                    if(markedNodes.Count > 0)
                    {
                        tileHlp = this.GetTileFromHits();
                        if(tileHlp != null && markedNodes.Contains(tileHlp.tileId))
                        {
                            AnimateMarker(Map.Instance.tiles[tileHlp.tileId].marker);
                            ShowMovementLine(tileHlp.tileId);
                            if(Input.GetMouseButtonDown(0))
                            {
                                if(path.Count > 0)
                                {
                                    activity = Activity.UnitMoving;
                                    Paused = true;
                                    BattlemassUI.Instance.ShowHUDPanels(false);
                                    SelectedUnitHighlight(false);
                                    selectedUnit.Move(path, OnUnitMoveCompleted);
                                    CameraController.Instance.SetTarget(selectedUnit.transform);
                                    if(otherPlayer.type == Player.PlayerType.Remote)
                                    {
                                        BattlemassNet.Instance.tno.Send((byte)BattlemassNet.RFCs.OnMoveUnit, BattlemassNet.Instance.otherPlayer, 
                                                                        selectedUnit.ident, BattlemassNet.EncodeIntList(path));
                                    }
                                }
                                ClearMarkers();
                                HideMovementLine();
                            }
                            tileHlp = null;
                            return;
                        }
                    }
                }
            }
            AnimateMarker(null);
            HideMovementLine();
            ClearTargetHighlighting();
		}

        public void AttackUnitFromRemote(Unit attacker, Unit target)
        {
            SelectedUnitHighlight(false);
            activity = Activity.UnitAttacking;
            Paused = true;
            BattlemassUI.Instance.ShowHUDPanels(false);
            attacker.AttackUnit(target, OnUnitAttackCompleted, false);
            Vector3 lookPos = Vector3.MoveTowards(attacker.transform.position, target.transform.position, 0.5f);
            CameraController.Instance.LookAt(lookPos);
        }

        public void MoveUnitFromRemote(Unit u, List<int> path)
        {
            activity = Activity.UnitMoving;
            Paused = true;
            BattlemassUI.Instance.ShowHUDPanels(false);
            SelectedUnitHighlight(false);
            u.Move(path, OnUnitMoveCompleted);
            CameraController.Instance.SetTarget(u.transform);
        }

        private void OnUnitMoveCompleted(params object[] args)
        {
            if(path != null)
            {
                path = null;
            }
            activity = Activity.Normal;
            Paused = false;
            BattlemassUI.Instance.ShowHUDPanels(true);
            Unit target = (args.Length > 0) ? ((Unit)args[0]) : null;
            if(target != null)
            {
                SetSelectedUnit(target);    
            }
            else
            {
                SetSelectedUnit(selectedUnit);
            }
            SelectNextUnitThatCanDoStuff();
        }

        private void OnUnitAttackCompleted(params object[] args)
        {
            if(activity != Activity.BaseExploding)
            {
                activity = Activity.Normal;
                Paused = false;
                BattlemassUI.Instance.ShowHUDPanels(true);
                SetSelectedUnit(selectedUnit);
                SelectNextUnitThatCanDoStuff();
            }
        }
        
        private void SelectNextUnitThatCanDoStuff()
        {
			if(activePlayer.type == Player.PlayerType.Local)
			{
	            if(activePlayer.combatUnits.Count > 0)
				{
					if(UnitCanDoStuff(selectedUnit) == false)
					{
		                int iStart = -1;
		                for(int i = 0; i < activePlayer.combatUnits.Count; i ++)
		                {
		                    if(activePlayer.combatUnits[i] == selectedUnit)
		                    {
		                        iStart = i;
		                        break;
		                    }
		                }
		                for(int i = iStart; i < activePlayer.combatUnits.Count; i ++)
		                {
		                    if(UnitCanDoStuff(activePlayer.combatUnits[i]) == true)
		                    {
		                        SetSelectedUnit(activePlayer.combatUnits[i]);
		                        return;
		                    }    
		                }
		                for(int i = 0; i < iStart; i ++)
		                {
		                    if(UnitCanDoStuff(activePlayer.combatUnits[i]) == true)
		                    {
		                        SetSelectedUnit(activePlayer.combatUnits[i]);
		                        return;
		                    }    
		                }
					}
	            }
			}
        }
		
		private bool UnitCanDoStuff(Unit u)
		{
			if(u.movesAvailable > 0)
			{
				return true;
			}
			else if(u.hasAttackedThisTurn == false)
			{
				if(u.CanAttackTarget(otherPlayer.mainBuilding) == true)
				{
					return true;
				}
				for(int i = 0; i < otherPlayer.harvesters.Count; i ++)
				{
					if(u.CanAttackTarget(otherPlayer.harvesters[i]) == true)
					{
						return true;
					}
				}
				for(int i = 0; i < otherPlayer.combatUnits.Count; i ++)
				{
					if(u.CanAttackTarget(otherPlayer.combatUnits[i]) == true)
					{
						return true;
					}
				}
			}

			return false;
		}


        public void CarrierAction()
        {
            activity = Activity.Normal;
            Paused = true;
            BattlemassUI.Instance.ShowHUDPanels(false);
            SelectedUnitHighlight(false);
            selectedUnit.CarrierAction(OnUnitMoveCompleted);
            CameraController.Instance.SetTarget(selectedUnit.transform);
            if(otherPlayer.type == Player.PlayerType.Remote)
            {
                BattlemassNet.Instance.tno.Send((byte)BattlemassNet.RFCs.OnCarrierAction, BattlemassNet.Instance.otherPlayer, selectedUnit.ident);
            }
        }

        public void CarrierActionFromRemote(Unit carrier)
        {
            activity = Activity.Normal;
            Paused = true;
            BattlemassUI.Instance.ShowHUDPanels(false);
            SelectedUnitHighlight(false);
            carrier.CarrierAction(OnUnitMoveCompleted);
            CameraController.Instance.SetTarget(carrier.transform);
        }
        #endregion
        #region EVENTS
        public void OnBeforeUnitDestroyed(Unit u)
        {
            sfxExplosion.transform.position = u.transform.position;
            sfxExplosion.Play();
            if(selectedUnit == u)
            {
                selectedUnit = null;
                if(BattlemassUI.Instance.unitNfo.activeSelf == true)
                {
                    BattlemassUI.Instance.UpdateUnitNfo();
                }
            }
        }
        
        public void OnAfterUnitDestroyed(Unit u)
        {
            if(selectedUnit != null && activePlayer.type == Player.PlayerType.Local)
            {
                if(selectedUnit.movesAvailable > 0)
                {
                    SetSelectedUnit(selectedUnit);
                }
            }
        }

        public void OnBaseDestroyed(Player player, float delay, bool opponentQuit)
        {
            if(activity == Activity.BaseExploding || activity == Activity.SessionEnd)
            {
                return;
            }
            acknowledgeTimer = delay;
            activity = Activity.BaseExploding;
            Paused = true;
            ClearSelectedUnit();
            BattlemassUI.Instance.ShowHUDPanels(false);
            CameraController.Instance.SetTarget(player.mainBuilding.transform);
			winner = (player1 == player) ? player2 : player1;
            this.opponentQuit = opponentQuit;
            if(opponentQuit == false && (GameGlobal.Instance.sessionType == SessionType.LAN ||
                GameGlobal.Instance.sessionType == SessionType.Internet))
            {
                BattlemassNet.Instance.state = BattlemassNet.State.None;
                BattlemassNet.Instance.tno.Send((byte)BattlemassNet.RFCs.OnAcknowledge, BattlemassNet.Instance.otherPlayer);
                if(BattlemassNet.Instance.oppHasAcknowledged == false)
                {
                    Invoke("ShowSyncMessage", delay);
                    acknowledgeTimer = delay + 5.0f;
                }
                else
                {
                    Invoke("SessionEnd", delay);
                }
            }
            else
            {
                Invoke("SessionEnd", delay);
            }
        }

        private void ShowSyncMessage()
        {
            if(BattlemassNet.Instance.oppHasAcknowledged == false)
            {
                BattlemassUI.Instance.ShowMessage(string.Empty, "Synchronizing ...", BattlemassUI.Icon_Wait, true, null, null, null, null, null, null);
            }
        }
        #endregion
        #region HARVEST_PHASE
        private void HarvestUpdate()
        {
            if(markedNodes.Count > 0 && !EventSystem.current.IsPointerOverGameObject())
            {
                ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                if(Physics.Raycast(ray, out hit, 100.0f, 1 << tilesLayer))
                {
                    tileHlp = hit.transform.gameObject.GetComponent<TileObject>();
                    
                    if(markedNodes.Contains(tileHlp.tileId))
                    {
                        AnimateMarker(Map.Instance.tiles[tileHlp.tileId].marker);
                        if (Input.GetMouseButtonDown(0))
						{
                            ClearMarkers();
	                        activePlayer.HarvestTile(selectedUnit, Map.Instance.tiles[tileHlp.tileId]);
	                        PlayHarvestSound(Map.Instance.tiles[tileHlp.tileId].node.position);
                            if(otherPlayer.type == Player.PlayerType.Remote)
                            {
                                BattlemassNet.Instance.tno.Send((byte)BattlemassNet.RFCs.OnHarvest, BattlemassNet.Instance.otherPlayer, selectedUnit.ident, tileHlp.tileId);
                            }
                            SelectNextHarvester(false);
						}
                    }
                    else
                    {
                        AnimateMarker(null);
                    }
                    tileHlp = null;
                }
                else
                {
                    AnimateMarker(null);
                }
            }
        }

        private void SelectNextHarvester(bool now)
        {
            if(now == false)
            {
                autoUnitTimer = 0.4f;
            }
            else
            {
                ClearSelectedUnit();
                for(int i = 0; i < activePlayer.harvesters.Count; i ++)
                {
                    if(activePlayer.harvesters[i].hasAttackedThisTurn == false)
                    {
                        SetSelectedUnit(activePlayer.harvesters[i]);
                        return;
                    }
                }
                if(activePlayer.mainBuilding.hasAttackedThisTurn == false)
                {
                    SetSelectedUnit(activePlayer.mainBuilding);
                    return;
                }
                NextPhase();
            }
        }
        
        private bool HarvesterValidationCallback(MapNavKit.MapNavNode node)
        {
            if(node.IsValid == false)
            {
                return false;
            }
            if(node.tileHeight <= 0)
            {
                return false;
            }
            if(Map.Instance.tiles[node.idx].style < 2)
            {
                return false;
            }
            return true;
        }
		#endregion
        #region BUILD_PHASE
        private void BuildUpdate()
        {
            if(markedNodes.Count > 0 && unitForPlacementId >= 0 && !EventSystem.current.IsPointerOverGameObject())
            {
                ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                if(Physics.Raycast(ray, out hit, 100.0f, 1 << tilesLayer))
                {
                    Screen.showCursor = false;
                    unitForPlacement.gameObject.SetActive(true);
                    
                    unitForPlacement.transform.position = ray.origin + ray.direction * (hit.distance - 0.3f);
                    if(unitForPlacement.isCarrier == true)
                    {
                        v3 = unitForPlacement.transform.position;
                        v3.y -= 0.5f;
                        unitForPlacement.transform.position = v3;
                    }
                    v3 = Camera.main.transform.position;
                    v3.y = unitForPlacement.transform.position.y;
                    unitForPlacement.transform.LookAt(v3);
                    
                    tileHlp = hit.transform.gameObject.GetComponent<TileObject>();
                    if(markedNodes.Contains(tileHlp.tileId))
                    {
                        AnimateMarker(Map.Instance.tiles[tileHlp.tileId].marker);
                        if (Input.GetMouseButtonDown(0))
						{
                            ClearMarkers();

                            activePlayer.edon -= unitForPlacement.cost;
                            BattlemassUI.Instance.UpdateEdonNfo();
                            int unitIdent = activePlayer.PlaceUnit(Map.Instance.tiles[tileHlp.tileId], 
                                                                   activePlayer.isBlue ? blueUnitFabs[unitForPlacementId] : redUnitFabs[unitForPlacementId], 
                                                                   unitForPlacement.transform.rotation, 
                                                                   -1);
                            PlayPlacementSound(Map.Instance.tiles[tileHlp.tileId].node.position);
                            if(otherPlayer.type == Player.PlayerType.Remote)
                            {
                                BattlemassNet.Instance.tno.Send((byte)BattlemassNet.RFCs.OnPlaceUnit, BattlemassNet.Instance.otherPlayer, unitIdent, tileHlp.tileId, unitForPlacementId);
                            }
                            CameraController.Instance.SetTarget(Map.Instance.tiles[tileHlp.tileId].go.transform);
                            ClearSelectedBuildUnit();
						}
                    }
                    else
                    {
                        AnimateMarker(null);
                    }
                    tileHlp = null;
                }
                else
                {
                    Screen.showCursor = true;
                    AnimateMarker(null);
                    unitForPlacement.gameObject.SetActive(false);
                }
            }
        }

        public void SetSelectedBuildUnit(int opt)
        {
            this.unitForPlacementId = opt;
            GameObject go = (GameObject)(Instantiate((activePlayer.isBlue == true) ? this.blueUnitFabs[opt] : redUnitFabs[opt]));
            go.layer = 0;
            GameObject.Destroy(go.GetComponent<Collider>());
            this.unitForPlacement = go.GetComponent<Unit>();
            BattlemassUI.Instance.SetBuildActive(true);
            markedNodes.Clear();
            int searchLvl = (unitForPlacement.type == Unit.UnitType.Harvester) ? 5 : 1;
            markedNodes = Map.Instance.mapnav.NodeIndicesAround(activePlayer.mainBuilding.tile.node.idx, searchLvl, false, PlacementValidationCallback);
            if(unitForPlacement.type == Unit.UnitType.Harvester)
            {
                for(int i = 0; i < activePlayer.harvesters.Count; i ++)
                {
                    List<int> l = Map.Instance.mapnav.NodeIndicesAround(activePlayer.harvesters[i].tile.node.idx, searchLvl, false, PlacementValidationCallback);
                    for(int j = 0; j < l.Count; j ++)
                    {
                        if(markedNodes.Contains(l[j]) == false)
                        {
                            markedNodes.Add(l[j]);
                        }
                    }
                }
            }
            ShowMarkers();
        }

        private bool PlacementValidationCallback(MapNavKit.MapNavNode node)
        {
            if(node.IsValid == false)
            {
                return false;
            }
            if(unitForPlacement.isCarrier == true)
            {
                if(Map.Instance.tiles[node.idx].airUnit != null)
                {
                    return false;
                }
                if(Map.Instance.tiles[node.idx].landUnit != null && Map.Instance.tiles[node.idx].landUnit.type == Unit.UnitType.Harvester)
                {
                    return false;
                }
            }
            else
            {
                if(unitForPlacement.type == Unit.UnitType.Harvester && Map.Instance.tiles[node.idx].style <= 1)
                {
                    return false;
                }
                if(Map.Instance.tiles[node.idx].landUnit != null)
                {
                    return false;
                }
                if((Map.Instance.tiles[node.idx].airUnit != null) && (unitForPlacement.type == Unit.UnitType.Harvester))
                {
                    return false;
                }
            }
            return true;
        }

        public void ClearSelectedBuildUnit()
        {
            if(unitForPlacementId >= 0)
            {
                Screen.showCursor = true;
                ClearMarkers();
                markedNodes.Clear();
                unitForPlacementId = -1;
                GameObject.Destroy(unitForPlacement.gameObject);
                BattlemassUI.Instance.SetBuildActive(false);
            }
        }
        #endregion
        #region MARKERS_METHODS
        
        private void AnimateMarker(GameObject marker)
        {
            if(prevAnimatedMarker != null)
            {
                if(prevAnimatedMarker.gameObject == marker)
                {
                    return;
                }
                prevAnimatedMarker.Play(idleNameHash);
            }
            if(marker == null)
            {
                prevAnimatedMarker = null;
                return;
            }
            prevAnimatedMarker = marker.GetComponent<Animator>();
            prevAnimatedMarker.Play(aniNameHash);
        }
        
        private void ShowMarkers()
        {
            if(markedNodes.Count > 0)
            {
                if(phase == Phase.Combat)
                {
                    markerFab.renderer.sharedMaterial.SetColor("_Color", CombatColor1);
                    markerFab.renderer.sharedMaterial.SetColor("_SpecColor", CombatColor2);
                    CameraController.Instance.NoAutoFocus();
                }
                else if(phase == Phase.Harvest)
                {
                    markerFab.renderer.sharedMaterial.SetColor("_Color", HarvestColor1);
                    markerFab.renderer.sharedMaterial.SetColor("_SpecColor", HarvestColor2);
                    CameraController.Instance.AllowOnlyUnits();
                }
                else if(phase == Phase.Build)
                {
                    markerFab.renderer.sharedMaterial.SetColor("_Color", BuildColor1);
                    markerFab.renderer.sharedMaterial.SetColor("_SpecColor", BuildColor2);
                }
                
                markersWhereActivated = true;
                for(int i = 0; i < markedNodes.Count; i ++)
                {
                    if(Map.Instance.tiles[markedNodes[i]].marker == null)
                    {
                        Map.Instance.tiles[markedNodes[i]].marker = (GameObject)(Instantiate(markerFab,
                                                                                             Map.Instance.tiles[markedNodes[i]].node.position + Map.Instance.tileAboveOffs,
                                                                                             Quaternion.identity));
                        Map.Instance.tiles[markedNodes[i]].marker.transform.parent = markersParent.transform;
                        Map.Instance.tiles[markedNodes[i]].marker.GetComponent<Animator>().Play(idleNameHash);
                    }
                    else
                    {
                        Map.Instance.tiles[markedNodes[i]].marker.SetActive(true);
                        Map.Instance.tiles[markedNodes[i]].marker.GetComponent<Animator>().Play(idleNameHash);
                        Map.Instance.tiles[markedNodes[i]].marker.transform.position = Map.Instance.tiles[markedNodes[i]].node.position + Map.Instance.tileAboveOffs;
                    }
                }
            }
            else
            {
                CameraController.Instance.AllowTilesAndUnits();
            }
        }
        
        private void ClearMarkers()
        {
            if(markersWhereActivated == false)
            {
                return;
            }
            markersWhereActivated = false;
            AnimateMarker(null);
            HideMovementLine();
            CameraController.Instance.AllowTilesAndUnits();
            for(int i = 0; i < markedNodes.Count; i ++)
            {
                if(Map.Instance.tiles[markedNodes[i]].marker != null)
                {
                    Map.Instance.tiles[markedNodes[i]].marker.SetActive(false);
                }
            }
            markedNodes.Clear();
        }
        
        private void ShowMovementLine(int to)
        {
            if(to == -1)
            {
                HideMovementLine();
                return;
            }
            if(movementMarkerTo == to)
            {
                return;
            }
            movementMarkerTo = to;
            path = Map.Instance.GetPath(selectedUnit.tile.idx, to, selectedUnit.isCarrier, markedNodes, false, null);
            if(path.Count > 0)
            {
                movementLine.Resize(path.Count + 1);
                movementLine.points3[0] = Map.Instance.tiles[selectedUnit.tile.idx].node.position + (Vector3.up * 0.2f);
                for(int i = 0; i < path.Count; i ++)
                {
                    movementLine.points3[i + 1] = Map.Instance.tiles[path[i]].node.position + (Vector3.up * 0.2f);
                }
                movementLine.Draw3DAuto();
            }
        }
        
        private void HideMovementLine()
        {
            if(movementMarkerTo == -1)
            {
                return;
            }
            movementMarkerTo = -1;
            movementLine.Resize(0);
            movementLine.Draw3D();

        }
        #endregion
        #region GET_HITS_METHODS
        
        private TileObject GetTileFromHits()
        {
            for(int i = 0; i < hits.Length; i ++)
            {
                TileObject tile = hits[i].transform.gameObject.GetComponent<TileObject>();
                if(tile != null)
                {
                    return tile;
                }
            }
            return null;
        }
        private Unit GetUnitFromHits()
        {
            for(int i = 0; i < hits.Length; i ++)
            {
                Unit u = hits[i].transform.gameObject.GetComponent<Unit>();
                if(u != null)
                {
                    return u;
                }
            }
            return null;
        }
        #endregion
        #region GAME_SESSION_END
        private void SessionEnd()
        {
            activity = Activity.SessionEnd;
            string message = string.Empty;
            char icon = BattlemassUI.Icon_Trophy;
            if(GameGlobal.Instance.sessionType == SessionType.Hotseat)
            {
                message = ((winner.isBlue == true) ? "Blue" : "Red") + " Player won this match.";
            }
            else if(winner != localPlayer)
            {
                message = "You've lost this match.";
                icon = BattlemassUI.Icon_Frown;
            }
            else
            {
                message = "Congratulations, you've won this match.";
            }
            if(opponentQuit == true)
            {
                message += " Your opponent has quit.";
            }
            BattlemassUI.Instance.ShowMessage(string.Empty, message, icon, "close", new GeneralCallback(OnSessionEndConfirm), null, null, null, null);
            if(GameGlobal.Instance.sessionType == SessionType.LAN ||
                GameGlobal.Instance.sessionType == SessionType.Internet)
            {
                BattlemassNet.Instance.CloseConnection();
            }
        }
        
        private void OnSessionEndConfirm(params object[] args)
        {
            DestroySession();
        }
        
        #endregion
        #region QUIT_SESSION_CONFIRM
        
        private void OnYesQuitSession(params object[] args)
        {
            if(GameGlobal.Instance.sessionType == SessionType.LAN ||
                GameGlobal.Instance.sessionType == SessionType.Internet)
            {
                BattlemassNet.Instance.state = BattlemassNet.State.None;
                BattlemassNet.Instance.tno.Send((byte)BattlemassNet.RFCs.OnOpponentQuit, BattlemassNet.Instance.otherPlayer);
                OnBaseDestroyed(localPlayer, 0, false);
            }
            else if(GameGlobal.Instance.sessionType == SessionType.Hotseat)
            {
                OnBaseDestroyed(activePlayer, 0, false);
            }
            else
            {
                OnBaseDestroyed(localPlayer, 0, false);
            }
        }
        #endregion
        #region COLOR_CODES
        public static int NextUnitIdent = 0; 
        
        private static Color CombatColor1 = new Color(0.0f, 0.5f, 1.0f, 1.0f);
        private static Color CombatColor2 = new Color(0.0f, 1.0f, 1.0f, 1.0f);
        
        private static Color HarvestColor1 = new Color(0.87f, 0.13f, 0.0f, 1.0f);
        private static Color HarvestColor2 = new Color(1.0f, 0.8f, 0.0f, 1.0f);
        
        private static Color BuildColor1 = new Color(0.0f, 0.5f, 1.0f, 1.0f);
        private static Color BuildColor2 = new Color(0.0f, 1.0f, 1.0f, 1.0f);
        
        private static Color transparentRed = new Color(1.0f, 0f, 0f, 0f);
        private static Color transparentGrey = new Color(0.5f, 0.5f, 0.5f, 0f);
        #endregion
        #region ENUMS
        public enum Activity
        {
            Starting,
            Normal,
            BaseExploding,
            UnitMoving,
            UnitAttacking,
            SessionEnd
        }

        #endregion
    }
}
