/*
 * Drives every screen of the game's single persistent Unity UI canvas: lobby menus, options, match
 * setup, server browser, modal message and input bars, the in-match HUD, the build menu and the
 * tutorial overlay. One instance registers itself as a static singleton in Awake and survives
 * scene loads, loading the "global" scene when GameGlobal is missing. Button handlers and screen
 * toggles write choices into GameGlobal.Instance settings and forward match actions to
 * GameSession.Instance and server-list work to BattlemassNet.Instance. Modal bars keep
 * caller-supplied GeneralCallback delegates in fields until a button fires them. LateUpdate polls
 * the network refresh flag so the server list is rebuilt once a refresh finishes.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Battlemass {
/// <summary>
/// Reached by other code through the static Instance set in Awake, so exactly one copy is expected
/// to exist; a later Awake replaces the reference.
/// </summary>
public class BattlemassUI : MonoBehaviour {
	public static BattlemassUI Instance { get; private set; }
	
	/// <summary>
	/// Marked DontDestroyOnLoad together with this object so UI input keeps working after
	/// Application.LoadLevel replaces the scene.
	/// </summary>
	public GameObject eventSystemObject;
	/// <summary>
	/// Top-level screens. The Show* methods switch them by hand, so the code, not the scene,
	/// decides which ones are visible together.
	/// </summary>
	public GameObject loadScreen, lobbyScreen, hudScreen, messageScreen, inputScreen;
	/// <summary>
	/// Lobby sub-panels. Only the one held in activeLobbyArea is meant to be visible; the options
	/// screen reuses lobbyScreen as its backdrop.
	/// </summary>
	public GameObject mainMenu, playMenu, sessionSettings, serverList, optionsScreen, audioPanel, videoPanel, gamePanel;
	/// <summary>
	/// HUD parts. buildMenu and ingameMenu also pause the session through GameSession.Paused while
	/// open.
	/// </summary>
	public GameObject ingameMenu, unitNfo, turnNfo, edonNfo, buildMenu, buildActive;
	public GameObject tutorial;
	/// <summary>
	/// Tint for the turn banner image and text, chosen by activePlayer.isBlue in UpdateTurnNfo.
	/// </summary>
	public Color bluePlayer, redPlayer;
	/// <summary>
	/// Prefab cloned once per server row. It needs a Button and Image on its root and children
	/// named "PW", "Name" and "Version".
	/// </summary>
	public GameObject serverListEntryFab;

	//private status
	private GameObject activeLobbyArea = null;
	
	/// <summary>
	/// Resolution picked in the video panel as {width, height}. A width of 0 means nothing has been
	/// picked yet, and OptGFXResolution then seeds it from the current screen.
	/// </summary>
	private int[] selectedRes = new int[]{0,0};
	/// <summary>
	/// Index into QualitySettings.names. It is clamped to that array in OptGFXQuality and copied to
	/// gameSettings.quality only by ApplyGFXOptions.
	/// </summary>
	private int selectedQuality;
	/// <summary>
	/// Row index into BattlemassNet.Instance.serverList and into the Content children; -1 means no
	/// row is highlighted.
	/// </summary>
	private int selectedServerIdx = -1;
	/// <summary>
	/// Index 0..6 into the active player's unit prefab array. It starts at 0 and is set on every
	/// ShowBuildMenu(true) through OnBuildUnitSelect(0).
	/// </summary>
	private int selectedBuildUnit;
	
	/// <summary>
	/// True only from the Update that closed the build menu with Escape until this object's
	/// LateUpdate, so the same key press can be seen as already consumed.
	/// </summary>
	private bool cancelBeingHandled;
	/// <summary>
	/// Set by RefreshServerList and cleared by UpdateServerList or CancelServerList; while set,
	/// LateUpdate polls the network refresh state.
	/// </summary>
	private bool waitingForServerList;
	
	// message handling delegates
	private GeneralCallback msgCallback1;
	/// <summary>
	/// Delegates for the three message buttons. Each ShowMessage call overwrites all three, so a
	/// newer message drops the callbacks of an older one.
	/// </summary>
	private GeneralCallback msgCallback2;
	private GeneralCallback msgCallback3;
	/// <summary>
	/// Callbacks for the input bar, replaced by each ShowInput call. A null cancel callback lets
	/// Cancel just close the bar.
	/// </summary>
	private GeneralCallback inputAcceptCallback;
	private GeneralCallback inputCancelCallback;
	/// <summary>
	/// The tutorial's "Message" box, looked up once in Awake and repositioned by TutorialMessage.
	/// </summary>
	private RectTransform rt;
	
	/// <summary>
	/// Found by name when the tutorial is shown and set back to null when it is hidden.
	/// TutorialNext needs it to be non-null.
	/// </summary>
	private Tutorial tutorialController;

	/// <summary>
	/// Cached in Awake so the per-change volume handlers avoid a hierarchy search. InitOptionsPanel
	/// and SaveOptions reach the same sliders again by the same paths.
	/// </summary>
	private Slider globalVolSlider;
	private Slider musicVolSlider;

	// FA
	public static char Icon_Question  = '\uf059';
	/// <summary>
	/// Glyph characters written into the FAIcon text fields of the message and input bars by
	/// ShowMessage and ShowInput.
	/// </summary>
	public static char Icon_Warning 	= '\uf071';
	public static char Icon_Trophy 		= '\uf091';
	public static char Icon_Frown 		= '\uf119';
	public static char Icon_SignIn 		= '\uf090';
	public static char Icon_Wait 		  = '\uf110';
	
	protected void Awake() {
		// Set before anything else so other components can reach the UI from their own Awake or
		// Start.
		Instance = this;
		DontDestroyOnLoad(gameObject);
		DontDestroyOnLoad(eventSystemObject);
		
		// FindChild throws no error on a bad path but returns null, and the GetComponent call on
		// it would then fail. These child names must match the scene hierarchy exactly.
		rt = tutorial.transform.FindChild("Message").GetComponent<RectTransform>();
		globalVolSlider = audioPanel.transform.FindChild("Global/VolSoundSlider").GetComponent<Slider>();
		musicVolSlider = audioPanel.transform.FindChild("Music/VolMusicSlider").GetComponent<Slider>();
		
		// If this scene was opened directly without the global scene, it is added to the current
		// one rather than replacing it, so this UI stays loaded.
		if (GameGlobal.Instance == null) {
			Application.LoadLevelAdditive("global");
		}
	}
	
	protected void Start() {
		activeLobbyArea = mainMenu;
		// Start runs after Awake, so GameGlobal.Instance is used here rather than in Awake.
		mainMenu.transform.FindChild("Build").GetComponent<Text>().text = "build "+GameGlobal.BUILD;
		GameGlobal.Instance.StartLobbyMusic();
	}

	protected void Update() {
		// Escape only matters while the HUD is visible. An open build menu takes priority;
		// otherwise the in-game menu toggles unless GameSession reports it will handle the cancel
		// itself.
		if ((hudScreen.activeSelf) && (Input.GetKeyDown(KeyCode.Escape))) {
			if (buildMenu.activeSelf) {
				// Marks this Escape as consumed for the rest of the frame so other code asking
				// NeedToHandleCancel does not act on it a second time.
				cancelBeingHandled = true;
				ShowBuildMenu(false);
			}
			else if (!GameSession.Instance.NeedToHandleCancel()) {
				ShowInGameMenu(!ingameMenu.activeSelf);
			}
		}
	}

	protected void LateUpdate () {
		// Cleared every frame, so cancelBeingHandled can never stay true past the frame that set
		// it.
		cancelBeingHandled = false;
		// Polling replaces a completion callback: the first LateUpdate after BattlemassNet stops
		// refreshing builds the rows once, because UpdateServerList clears waitingForServerList.
		if ((waitingForServerList) && (!BattlemassNet.Instance.serverListRefreshing)) {
			UpdateServerList();
		}
	}
	
	/// <summary>
	/// Also true while the build menu is open, because the next Escape will go to closing it.
	/// </summary>
	public bool NeedToHandleCancel() { return cancelBeingHandled || buildMenu.activeSelf; }

	//----------
	// Button handlers

	public void ExitGame () {
		Application.Quit();
	}

	//----------
	// Screen control

	public void ShowLoading() {
		// Mutually exclusive with the lobby and HUD; the message and input bars are closed too so
		// no stale modal stays over the load screen.
		lobbyScreen.SetActive(false); hudScreen.SetActive(false);
		loadScreen.SetActive(true);
		messageScreen.SetActive(false); inputScreen.SetActive(false);
	}
	
	public void ShowLobby() {
		// inputScreen is left as it is here, unlike in ShowLoading and ShowHUD.
		lobbyScreen.SetActive(true); hudScreen.SetActive(false);
		messageScreen.SetActive(false); loadScreen.SetActive(false);
		
		GameGlobal.Instance.StartLobbyMusic();
	}
	
	public void ShowHUD() {
		// Every HUD panel is switched on first; the Update* calls below may hide unitNfo or
		// edonNfo again when there is no selected unit or local player.
		lobbyScreen.SetActive(false); hudScreen.SetActive(true);
		loadScreen.SetActive(false);
		messageScreen.SetActive(false); inputScreen.SetActive(false);
		unitNfo.SetActive(true); turnNfo.SetActive(true); edonNfo.SetActive(true);
		ingameMenu.SetActive(false);
		
		UpdateUnitNfo();
		UpdateTurnNfo();
		UpdateEdonNfo();
		// Called with false for non-tutorial sessions as well, which clears tutorial markers left
		// over from an earlier session.
		ShowTutorial(GameGlobal.Instance.sessionType == SessionType.Tutorial);
		
		GameGlobal.Instance.StartCombatMusic();
	}
	
	public void StartTutorial () {
		// Session type is set before loading so ShowHUD in the new scene turns on the tutorial
		// overlay and PauseCameraControl blocks the camera.
		GameGlobal.Instance.sessionType = SessionType.Tutorial;
		ShowLoading();
		Application.LoadLevel("tutorial");
	}
	
	//----------
	// Main Menu
	
	public void ShowMainMenu() {
		// Hides whichever lobby sub-panel was last shown before swapping, so activeLobbyArea must
		// never be null once Start has run.
		activeLobbyArea.SetActive(false);
		mainMenu.SetActive(true); activeLobbyArea = mainMenu;
	}
	
	//----------
	// Play Menu
	
	public void ShowPlayMenu() {
		activeLobbyArea.SetActive(false);
		playMenu.SetActive(true); activeLobbyArea = playMenu;
	}
	
	//----------
	// Options
	
	public void ShowOptionsPanel(bool show) {
		// The options screen can open over the HUD: lobbyScreen is turned on as its backdrop, and
		// the current lobby sub-panel is hidden.
		if (show) {
			if (!lobbyScreen.activeSelf) {
				lobbyScreen.SetActive(true);
			}
			if (activeLobbyArea != null) {
				activeLobbyArea.SetActive(false);
			}
			InitOptionsPanel();
			optionsScreen.SetActive(true);
		} else {
			optionsScreen.SetActive(false);
			// On close, a HUD session hides the backdrop again, while in the lobby the sub-panel
			// that was hidden comes back. Game and audio values are saved on every close.
			if (!hudScreen.activeSelf) {
				if (activeLobbyArea != null) {
					activeLobbyArea.SetActive(true);
				}
			} else {
				lobbyScreen.SetActive(false);
			}
			SaveOptions();
		}
	}
	
	public void ShowAudioPanel() {
		// The three option tabs are exclusive; exactly one panel is left active by each of these
		// handlers.
		audioPanel.SetActive(true); videoPanel.SetActive(false); gamePanel.SetActive(false);
	}
	
	public void ShowVideoPanel() {
		audioPanel.SetActive(false); videoPanel.SetActive(true) ; gamePanel.SetActive(false);
	}
	
	public void ShowGamePanel() {
		audioPanel.SetActive(false); videoPanel.SetActive(false); gamePanel.SetActive(true);
	}
	
	private void InitOptionsPanel() {
		// reset panel
		optionsScreen.transform.FindChild("Panel/Options/Audio").GetComponent<Toggle>().isOn = true;
		// The Audio tab toggle is forced on first so the tab highlight matches the audio panel
		// made visible here.
		audioPanel.SetActive(true); videoPanel.SetActive(false); gamePanel.SetActive(false);
		
		//	Game
		gamePanel.transform.FindChild("FastMove/Toggle").GetComponent<Toggle>().isOn = GameGlobal.Instance.gameSettings.fastMove;
		gamePanel.transform.FindChild("FastCombat/Toggle").GetComponent<Toggle>().isOn = GameGlobal.Instance.gameSettings.fastCombat;
		
		// Audio
		audioPanel.transform.FindChild("Global/VolSoundSlider").GetComponent<Slider>().value = GameGlobal.Instance.gameSettings.soundGlobal;
		audioPanel.transform.FindChild("Music/VolMusicSlider").GetComponent<Slider>().value = GameGlobal.Instance.gameSettings.musicVolume;
		audioPanel.transform.FindChild("FX/VolFXSlider").GetComponent<Slider>().value = GameGlobal.Instance.gameSettings.fxVolume;
		
		// Video
		selectedRes[0] = Screen.width; selectedRes[1] = Screen.height;
		videoPanel.transform.FindChild("Resolution/Label").GetComponent<Text>().text = selectedRes[0]+ "x" +selectedRes[1];
		selectedQuality = QualitySettings.GetQualityLevel();
		videoPanel.transform.FindChild("Quality/Label").GetComponent<Text>().text = QualitySettings.names[selectedQuality];
		// The stored fullscreen flag is refreshed from the real screen state before the toggle
		// shows it.
		GameGlobal.Instance.gameSettings.resFullscreen = Screen.fullScreen;
		videoPanel.transform.FindChild("Fullscreen/Toggle").GetComponent<Toggle>().isOn = GameGlobal.Instance.gameSettings.resFullscreen;
		videoPanel.transform.FindChild("SSAO/Toggle").GetComponent<Toggle>().isOn = GameGlobal.Instance.gameSettings.ssao;
		videoPanel.transform.FindChild("Blur/Toggle").GetComponent<Toggle>().isOn = GameGlobal.Instance.gameSettings.blur;
		videoPanel.transform.FindChild("Anti-Aliasing/Toggle").GetComponent<Toggle>().isOn = GameGlobal.Instance.gameSettings.aa;
		videoPanel.transform.FindChild("Colour/Toggle").GetComponent<Toggle>().isOn = GameGlobal.Instance.gameSettings.colour;
		videoPanel.transform.FindChild("Shadows/Toggle").GetComponent<Toggle>().isOn = GameGlobal.Instance.gameSettings.shadows;
	}

	/// <summary>
	/// Copies the picked video choices and toggle states into gameSettings and saves them. Nothing
	/// in this method changes the screen or quality level.
	/// </summary>
	public void ApplyGFXOptions() {
		GameGlobal.Instance.gameSettings.resWidth = selectedRes[0];
		GameGlobal.Instance.gameSettings.resHeight = selectedRes[1];
		GameGlobal.Instance.gameSettings.quality = selectedQuality;
		GameGlobal.Instance.gameSettings.resFullscreen = videoPanel.transform.FindChild("Fullscreen/Toggle").GetComponent<Toggle>().isOn;
		GameGlobal.Instance.gameSettings.ssao = videoPanel.transform.FindChild("SSAO/Toggle").GetComponent<Toggle>().isOn;
		GameGlobal.Instance.gameSettings.blur = videoPanel.transform.FindChild("Blur/Toggle").GetComponent<Toggle>().isOn;
		GameGlobal.Instance.gameSettings.aa = videoPanel.transform.FindChild("Anti-Aliasing/Toggle").GetComponent<Toggle>().isOn;
		GameGlobal.Instance.gameSettings.colour = videoPanel.transform.FindChild("Colour/Toggle").GetComponent<Toggle>().isOn;
		GameGlobal.Instance.gameSettings.shadows = videoPanel.transform.FindChild("Shadows/Toggle").GetComponent<Toggle>().isOn;
		
		GameGlobal.Instance.SaveSettings();
	}
	
	public void OptGFXResolution(bool increase) {
		// With an empty resolution list, si would point nowhere, so the method leaves the
		// selection alone.
		if (Screen.resolutions.Length == 0) { return; }
		if (selectedRes[0] == 0) { selectedRes[0] = Screen.width; selectedRes[1] = Screen.height; }
		int si = 0;
		for (int i=0; i<Screen.resolutions.Length; i++) {
			// When the picked size is not in the list, si stays 0, so "increase" lands on index 1
			// and "decrease" on index 0.
			if ((Screen.resolutions[i].width == selectedRes[0]) && (Screen.resolutions[i].height == selectedRes[1])) { si = i; break; }
		}
		// Steps one entry and clamps to the list ends. With 5 resolutions and the current one at
		// index 4, increase gives 5, which clamps back to 4.
		if (increase) { si +=1; } else { si -= 1; }
		if (si < 0) { si = 0; }
		if (si >= Screen.resolutions.Length) { si = Screen.resolutions.Length-1; }
		selectedRes[0] = Screen.resolutions[si].width; selectedRes[1] = Screen.resolutions[si].height;
		optionsScreen.transform.FindChild("Panel/VideoPanel/Resolution/Label").GetComponent<Text>().text = selectedRes[0]+ "x" +selectedRes[1];
	}
	
	public void OptGFXQuality (bool increase) {
		// Same stepping as resolution. With 6 quality names and selectedQuality 5, increase gives
		// 6, clamped to 5.
		selectedQuality += (increase ? 1 : -1);
		if (selectedQuality < 0) { selectedQuality = 0; }
		if (selectedQuality >= QualitySettings.names.Length) { selectedQuality = QualitySettings.names.Length - 1; }
		optionsScreen.transform.FindChild("Panel/VideoPanel/Quality/Label").GetComponent<Text>().text = QualitySettings.names[selectedQuality];
	}
	
	/// <summary>
	/// Only game and audio values are saved here; video values are saved only through
	/// ApplyGFXOptions.
	/// </summary>
	private void SaveOptions() {
		GameGlobal.Instance.gameSettings.fastMove = gamePanel.transform.FindChild("FastMove/Toggle").GetComponent<Toggle>().isOn;
		GameGlobal.Instance.gameSettings.fastCombat = gamePanel.transform.FindChild("FastCombat/Toggle").GetComponent<Toggle>().isOn;
		GameGlobal.Instance.gameSettings.soundGlobal = audioPanel.transform.FindChild("Global/VolSoundSlider").GetComponent<Slider>().value;
		GameGlobal.Instance.gameSettings.musicVolume = audioPanel.transform.FindChild("Music/VolMusicSlider").GetComponent<Slider>().value;
		GameGlobal.Instance.gameSettings.fxVolume = audioPanel.transform.FindChild("FX/VolFXSlider").GetComponent<Slider>().value;
		
		GameGlobal.Instance.SaveSettings();
	}
	
	public void OnGlobalVolumeChanged () {
		// Takes effect at once through the global AudioListener volume, before the options are
		// saved on close.
		AudioListener.volume = globalVolSlider.value;
	}

	public void OnMusicVolumeChanged () {
		GameGlobal.Instance.OnMusicVolumeChanged(musicVolSlider.value);
	}
	
	//----------
	// Session settings

	public void StartSingle () {
		GameGlobal.Instance.sessionType = SessionType.SinglePlayer;
		// The player who sets up a local match is always the match owner; the Internet and LAN
		// paths decide this in the create or join callbacks.
		GameGlobal.Instance.sessionSettings.matchOwner = true;
		ShowSessionSettings(true);
	}
	
	public void StartHotseat () {
		GameGlobal.Instance.sessionType = SessionType.Hotseat;
		GameGlobal.Instance.sessionSettings.matchOwner = true; 
		ShowSessionSettings(true);
	}
	
	public void StartInternet () {
		GameGlobal.Instance.sessionType = SessionType.Internet;
		// "cancel" has no callback, so that button only closes the message and the session type
		// set above stays in place.
		ShowMessage("Start Internet Match", "Would you like to create the match or join an existing one?", Icon_Question, "create", OnChooseCreateMatch, "join", OnChooseJoinMatch, "cancel");
	}
	
	public void StartLAN () {
		GameGlobal.Instance.sessionType = SessionType.LAN;
		ShowMessage("Start LAN Match", "Would you like to create the match or join an existing one?", Icon_Question, "create", OnChooseCreateMatch, "join", OnChooseJoinMatch, "cancel");
	}
	
	private void OnChooseCreateMatch (params object[] args) {
		GameGlobal.Instance.sessionSettings.matchOwner = true;
		// Suggested default name is "Match ", a generated name, a space and the first 4 hex digits
		// of a new GUID in "N" format (32 hex digits without hyphens), for example "Match X 3f9a"
		// for a generated name X.
		ShowInput(Icon_SignIn, "Match name", "Match " + NameGen.Instance.NextName+
									" "+Guid.NewGuid().ToString("N").Substring(0,4),
              "Password (to create private match, else anyone may join)", string.Empty,
              OnMatchNamePW);
	}

	private void OnChooseJoinMatch (params object[] args) {
		GameGlobal.Instance.sessionSettings.matchOwner = false;
		activeLobbyArea.SetActive(false);
		// Swaps the lobby area to the server list and starts a refresh at once; the rows are
		// filled later from LateUpdate.
		serverList.SetActive(true); activeLobbyArea = serverList;
		RefreshServerList();
	}
	
	private void UpdateServerList () {
		// Cleared first so LateUpdate does not call this again on the next frame.
		waitingForServerList = false;
		// Join stays disabled until a row is clicked, since selectedServerIdx was reset when the
		// refresh began.
		serverList.transform.FindChild("Panel/JoinButton").GetComponent<Button>().interactable = false;
		serverList.transform.FindChild("Panel/RefreshButton").GetComponent<Button>().interactable = true;
		serverList.transform.FindChild("Panel/Wait").GetComponent<RotateSprite>().Stop();
		serverList.transform.FindChild("Panel/Wait").gameObject.SetActive(false);
		
		if (BattlemassNet.Instance.serverList.Count > 0) {
			Transform t = serverList.transform.FindChild("Panel/ScrollView/Content");
			for (int i=0; i<BattlemassNet.Instance.serverList.Count; i++) {
				// Copied per iteration so each lambda captures its own index; capturing i directly
				// could leave every listener with the loop variable's final value under older C#
				// compilers.
				int k = i;
				
				GameObject go = Instantiate(serverListEntryFab) as GameObject;
				go.transform.SetParent(t,false);

				// The "PW" marker is shown both for password matches and for servers whose build
				// string differs from this game's build.
				go.transform.FindChild("PW").gameObject.SetActive(
					BattlemassNet.Instance.serverList[k].pw || 
					(!BattlemassNet.Instance.serverList[k].build.Equals(GameGlobal.BUILD))
				);
				go.transform.FindChild("Name").GetComponent<Text>().text = BattlemassNet.Instance.serverList[k].name;
				if (!BattlemassNet.Instance.serverList[k].build.Equals(GameGlobal.BUILD)) {
					go.transform.FindChild("Version").gameObject.SetActive(true);
					go.transform.FindChild("Version").GetComponent<Text>().text = "v"+BattlemassNet.Instance.serverList[k].build;
				} else {
					go.transform.FindChild("Version").gameObject.SetActive(false);
				}
				// The rows are added in serverList order, so the k-th child of Content is row k;
				// OnClickServer depends on this to highlight by index.
				go.GetComponent<Button>().onClick.AddListener(()=> {OnClickServer(k);});
			}
		} else {
			serverList.transform.FindChild("Panel/NoServers").gameObject.SetActive(true);
		}
	}
	
	private void OnClickServer (int idx) {
		// Restores the previous row to white before highlighting the new one; with -1 there is
		// nothing to restore.
		if (selectedServerIdx >= 0) {
			serverList.transform.FindChild("Panel/ScrollView/Content").GetChild(selectedServerIdx).GetComponent<Image>().color = Color.white;
		}
		selectedServerIdx = idx;
		serverList.transform.FindChild("Panel/ScrollView/Content").GetChild(selectedServerIdx).GetComponent<Image>().color = new Color(0.5f,0.8f,0.9f);
		
		// A row from another build can be highlighted, but Join then stays disabled.
		serverList.transform.FindChild("Panel/JoinButton").GetComponent<Button>().interactable = (BattlemassNet.Instance.serverList[idx].build.Equals(GameGlobal.BUILD));
	}

	public void CancelServerList () {
		// Stops the network refresh, resets all list state and removes the rows before returning
		// to the play menu. ConnectClientToMatch also uses this path.
		BattlemassNet.Instance.CancelServerList();
		waitingForServerList = false;
		selectedServerIdx = -1;
		serverList.transform.FindChild("Panel/Wait").GetComponent<RotateSprite>().Stop();
		serverList.transform.FindChild("Panel/ScrollView/Content").DestroyChildren();
		ShowPlayMenu();
	}
	
	public void JoinSelectedServer () {
		if (selectedServerIdx >= 0) {
			// Name and password are cleared, so a joining client never sends values left over from
			// creating a match earlier.
			GameGlobal.Instance.sessionSettings.matchName = string.Empty;
			GameGlobal.Instance.sessionSettings.password = string.Empty;
			
			// The selected row is copied into sessionSettings here because ConnectClientToMatch
			// resets selectedServerIdx to -1 through CancelServerList.
			GameGlobal.Instance.sessionSettings.serverInfo.pw = BattlemassNet.Instance.serverList[selectedServerIdx].pw;
			GameGlobal.Instance.sessionSettings.serverInfo.name = BattlemassNet.Instance.serverList[selectedServerIdx].name;
            GameGlobal.Instance.sessionSettings.serverInfo.ip = BattlemassNet.Instance.serverList[selectedServerIdx].ip;
            GameGlobal.Instance.sessionSettings.serverInfo.server = BattlemassNet.Instance.serverList[selectedServerIdx].server;
			
			if (BattlemassNet.Instance.serverList[selectedServerIdx].pw) {
				// Only the first input field is shown; label2 is null, so the second field is
				// hidden. Cancel has no callback and just closes the bar, leaving the list open.
				ShowInput(Icon_SignIn, "Enter password to join match", string.Empty, null, null, OnClientMatchPW);
			} else {
				ConnectClientToMatch();
			}
		}
	}

	public void RefreshServerList () {
		// Set before the refresh starts so LateUpdate picks up the result even if the refresh ends
		// quickly.
		waitingForServerList = true;
		selectedServerIdx = -1;
		BattlemassNet.Instance.RefreshServerList();
		// disable buttons, show spinner and clear listing
		serverList.transform.FindChild("Panel/JoinButton").GetComponent<Button>().interactable = false;
		// Refresh is disabled until UpdateServerList runs, so a second refresh cannot start while
		// one is in flight.
		serverList.transform.FindChild("Panel/RefreshButton").GetComponent<Button>().interactable = false;
		serverList.transform.FindChild("Panel/NoServers").gameObject.SetActive(false);
		serverList.transform.FindChild("Panel/Wait").gameObject.SetActive(true);
		serverList.transform.FindChild("Panel/Wait").GetComponent<RotateSprite>().Play();
		serverList.transform.FindChild("Panel/ScrollView/Content").DestroyChildren();
	}
	
	private void OnMatchNamePW (params object[] args) {
		// Edit1 and Edit2 are the two fields filled by ShowInput in OnChooseCreateMatch: match
		// name, then password. An empty password is allowed.
		GameGlobal.Instance.sessionSettings.matchName = inputScreen.transform.FindChild("Bar/Edit1").GetComponent<InputField>().text;
		GameGlobal.Instance.sessionSettings.password = inputScreen.transform.FindChild("Bar/Edit2").GetComponent<InputField>().text;
		if (string.IsNullOrEmpty(GameGlobal.Instance.sessionSettings.matchName)) {
			// A warning with a single "ok" button and no callback; the player then has to start
			// creation again from the play menu.
			ShowMessage(string.Empty, "The match name is invalid.", Icon_Warning, "ok");
		} else {
			ShowSessionSettings(true);
		}
	}
	
	private void OnClientMatchPW (params object[] args) {
		// In this flow only Edit1 is shown and holds the password.
		GameGlobal.Instance.sessionSettings.password = inputScreen.transform.FindChild("Bar/Edit1").GetComponent<InputField>().text;
		
		ConnectClientToMatch();
	}
	private void ConnectClientToMatch () {
		// Leaves the server list (clearing its state and showing the play menu) before
		// BattlemassNet starts the client connection.
		CancelServerList();
		BattlemassNet.Instance.StartClient();
	}
	
	public void ShowSessionSettings(bool show) {
		sessionSettings.SetActive(show);
		if (show) {
			// Port information is only relevant for Internet matches, so it is hidden for every
			// other session type.
			sessionSettings.transform.FindChild("PortInfo").gameObject.SetActive((GameGlobal.Instance.sessionType == SessionType.Internet));
			// init with current settings
			UpdateSessionSettingPanel();
		}
	}
	
	public void OnPlayButton() {
		ShowSessionSettings(false);
		ShowLoading();
		// Invoke finds LoadMap by its name string, so renaming the method breaks this call. The
		// 0.1 s delay gives the loading screen shown above a chance to render before the scene
		// switch.
		Invoke("LoadMap", 0.1f);
	}
	
	private void LoadMap () {
		Application.LoadLevel("map");
	}

	public void UpdateSessionSettingPanel () {
		// Labels show the enum member names through ToString, so renaming an enum member changes
		// the visible text.
		sessionSettings.transform.FindChild("Panel/Panel1/BoardSize/Label").GetComponent<Text>().text = GameGlobal.Instance.sessionSettings.mapSizeOpt.ToString();
		sessionSettings.transform.FindChild("Panel/Panel1/BoardType/Label").GetComponent<Text>().text = GameGlobal.Instance.sessionSettings.mapTypeOpt.ToString();
		sessionSettings.transform.FindChild("Panel/Panel1/TileHeight/Label").GetComponent<Text>().text = GameGlobal.Instance.sessionSettings.mapHeightOpt.ToString();
		sessionSettings.transform.FindChild("Panel/Panel2/LessLandTiles/Label").GetComponent<Text>().text = GameGlobal.Instance.sessionSettings.lessLandOpt.ToString();
		sessionSettings.transform.FindChild("Panel/Panel2/Obstacles/Label").GetComponent<Text>().text = GameGlobal.Instance.sessionSettings.propDensityOpt.ToString();
		sessionSettings.transform.FindChild("Panel/Panel2/ExtraResources/Label").GetComponent<Text>().text = GameGlobal.Instance.sessionSettings.resourceDensityOpt.ToString();
	}
	
	public void OptMapSize (int i) {
		// Any i above 0 counts as "next" and anything else, 0 included, as "previous".
		if (i > 0) {
			GameGlobal.Instance.sessionSettings.mapSizeOpt += 1;
		} else {
			GameGlobal.Instance.sessionSettings.mapSizeOpt -= 1;
		}
		// The enum is stepped first and then clamped as an int. At 2, "next" gives 3, which clamps
		// back to 2; at 0, "previous" gives -1, which clamps to 0.
		int temp = Mathf.Clamp((int)GameGlobal.Instance.sessionSettings.mapSizeOpt, 0, 2);
		GameGlobal.Instance.sessionSettings.mapSizeOpt = (Map.MapSize)temp;
		UpdateSessionSettingPanel();
	}
	
	public void OptMapType (int i) {
		if (i > 0) {
			GameGlobal.Instance.sessionSettings.mapTypeOpt += 1;
		} else {
			GameGlobal.Instance.sessionSettings.mapTypeOpt -= 1;
		}
		// Same three-step range 0..2 as map size.
		int temp = Mathf.Clamp((int)GameGlobal.Instance.sessionSettings.mapTypeOpt, 0, 2);
		GameGlobal.Instance.sessionSettings.mapTypeOpt = (Map.MapType)temp;
		UpdateSessionSettingPanel();
	}

	public void OptMapHeight (int i) {
		if (i > 0) {
			GameGlobal.Instance.sessionSettings.mapHeightOpt += 1;
		} else {
			GameGlobal.Instance.sessionSettings.mapHeightOpt -= 1;
		}
		// Same 0..2 range.
		int temp = Mathf.Clamp((int)GameGlobal.Instance.sessionSettings.mapHeightOpt, 0, 2);
		GameGlobal.Instance.sessionSettings.mapHeightOpt = (Map.MapHeight)temp;
		UpdateSessionSettingPanel();
	}

	public void OptLessLand (int i) {
		if (i > 0) {
			GameGlobal.Instance.sessionSettings.lessLandOpt += 1;
		} else {
			GameGlobal.Instance.sessionSettings.lessLandOpt -= 1;
		}
		// Same 0..2 range.
		int temp = Mathf.Clamp((int)GameGlobal.Instance.sessionSettings.lessLandOpt, 0, 2);
		GameGlobal.Instance.sessionSettings.lessLandOpt = (Map.LessLand)temp;		
		UpdateSessionSettingPanel();
	}

	public void OptTrees (int i) {
		if (i > 0) {
			GameGlobal.Instance.sessionSettings.propDensityOpt += 1;
		} else {
			GameGlobal.Instance.sessionSettings.propDensityOpt -= 1;
		}
		// Density options allow four steps, 0..3, unlike the map options above.
		int temp = Mathf.Clamp((int)GameGlobal.Instance.sessionSettings.propDensityOpt, 0, 3);	
		GameGlobal.Instance.sessionSettings.propDensityOpt = (Map.DensityOpt)temp;		
		UpdateSessionSettingPanel();
	}

	public void OptResources (int i) {
		if (i > 0) {
			GameGlobal.Instance.sessionSettings.resourceDensityOpt += 1;
		} else {
			GameGlobal.Instance.sessionSettings.resourceDensityOpt -= 1;
		}
		// Shares the DensityOpt enum and the 0..3 range with obstacle density.
		int temp = Mathf.Clamp((int)GameGlobal.Instance.sessionSettings.resourceDensityOpt, 0, 3);
		GameGlobal.Instance.sessionSettings.resourceDensityOpt = (Map.DensityOpt)temp;
		UpdateSessionSettingPanel();
	}
	
	//----------
	// Input

	public void ShowInput(char icon, string label1, string text1, string label2, string text2, GeneralCallback acceptCallback, GeneralCallback cancelCallback = null) {
		// The callbacks are kept until the bar's Accept or Cancel button is pressed and are called
		// with no arguments.
		inputAcceptCallback = acceptCallback; inputCancelCallback = cancelCallback;
		
		inputScreen.SetActive(true);
		inputScreen.transform.FindChild("Bar/FAIcon").GetComponent<Text>().text = icon.ToString();
		// A null or empty label hides both the label and its edit field, so one-field prompts pass
		// null for the second pair.
		if (!string.IsNullOrEmpty(label1)) {
			inputScreen.transform.FindChild("Bar/Label1").gameObject.SetActive(true);
			inputScreen.transform.FindChild("Bar/Edit1").gameObject.SetActive(true);
			inputScreen.transform.FindChild("Bar/Label1").GetComponent<Text>().text = label1;
			inputScreen.transform.FindChild("Bar/Edit1").GetComponent<InputField>().text = text1;
		} else {
			inputScreen.transform.FindChild("Bar/Label1").gameObject.SetActive(false);
			inputScreen.transform.FindChild("Bar/Edit1").gameObject.SetActive(false);
		}
		if (!string.IsNullOrEmpty(label2)) {
			inputScreen.transform.FindChild("Bar/Label2").gameObject.SetActive(true);
			inputScreen.transform.FindChild("Bar/Edit2").gameObject.SetActive(true);
			inputScreen.transform.FindChild("Bar/Label2").GetComponent<Text>().text = label2;
			inputScreen.transform.FindChild("Bar/Edit2").GetComponent<InputField>().text = text2;
		} else {
			inputScreen.transform.FindChild("Bar/Label2").gameObject.SetActive(false);
			inputScreen.transform.FindChild("Bar/Edit2").gameObject.SetActive(false);
		}
	}
	
	public void OnInputAccept () {
		// The bar is hidden before the callback runs, so a callback may open a new message or
		// input bar without it being closed right after.
		inputScreen.SetActive(false);
		if (inputAcceptCallback != null) { inputAcceptCallback(); }
	}

	public void OnInputCancel () {
		inputScreen.SetActive(false);
		if (inputCancelCallback != null) { inputCancelCallback(); }
	}
	
	//----------
	// Message

	public void ShowMessage(string head, string text, char icon, 
							string button1 = null, GeneralCallback callback1 = null, 
							string button2 = null, GeneralCallback callback2 = null, 
							string button3 = null, GeneralCallback callback3 = null) 
	{
		// Convenience overload: same as the full version with a still icon.
		ShowMessage(head, text, icon, false, button1, callback1, button2, callback2, button3, callback3);
	}
	
	public void ShowMessage(string head, string text, char icon, bool rotateIcon,
                            string button1 = null, GeneralCallback callback1 = null,
                            string button2 = null, GeneralCallback callback2 = null, 
                            string button3 = null, GeneralCallback callback3 = null) 
	{
		msgCallback1 = callback1; msgCallback2 = callback2; msgCallback3 = callback3;
		
		messageScreen.SetActive(true);
		messageScreen.transform.FindChild("Bar/Head").GetComponent<Text>().text = head;
		messageScreen.transform.FindChild("Bar/Text").GetComponent<Text>().text = text;
		messageScreen.transform.FindChild("Bar/FAIcon").GetComponent<Text>().text = icon.ToString();
		// All buttons are hidden first and only those with non-empty text come back, so one call
		// can show one, two or three buttons.
		messageScreen.transform.FindChild("Button_1").gameObject.SetActive(false);
		messageScreen.transform.FindChild("Button_2").gameObject.SetActive(false);
		messageScreen.transform.FindChild("Button_3").gameObject.SetActive(false);
		if (!string.IsNullOrEmpty(button1)) {
			messageScreen.transform.FindChild("Button_1").gameObject.SetActive(true);
			messageScreen.transform.FindChild("Button_1").GetChild(0).GetComponent<Text>().text = button1;
		}
		if (!string.IsNullOrEmpty(button2)) {
			messageScreen.transform.FindChild("Button_2").gameObject.SetActive(true);
			messageScreen.transform.FindChild("Button_2").GetChild(0).GetComponent<Text>().text = button2;
		}
		if (!string.IsNullOrEmpty(button3)) {
			messageScreen.transform.FindChild("Button_3").gameObject.SetActive(true);
			messageScreen.transform.FindChild("Button_3").GetChild(0).GetComponent<Text>().text = button3;
		}
		// RotateSprite animates the icon, for example a spinning wait glyph; it is stopped
		// otherwise so a still icon does not keep turning from an earlier message.
		if (rotateIcon) {
			messageScreen.transform.FindChild("Bar/FAIcon").GetComponent<RotateSprite>().Play();
		} else {
			messageScreen.transform.FindChild("Bar/FAIcon").GetComponent<RotateSprite>().Stop();
		}
	}
	
	public void HideMessage() {
		messageScreen.SetActive(false);
	}

	public void OnMessageButton1 () {
		// Each button closes the message before running its callback, which may open another
		// message; a null callback just closes.
		messageScreen.SetActive(false);
		if (msgCallback1 != null) { msgCallback1(); }
	}

	public void OnMessageButton2 () {
		messageScreen.SetActive(false);
		if (msgCallback2 != null) { msgCallback2(); }
	}
	
	public void OnMessageButton3 () {
		messageScreen.SetActive(false);
		if (msgCallback3 != null) { msgCallback3(); }
	}
	
	//----------
	// Match
	
	public void ShowInGameMenu (bool show) {
		ingameMenu.SetActive(show);
		// The in-game menu and the session pause state always change together.
		GameSession.Paused = show;
	}
	
	public void QuitSession () {
		GameSession.Instance.QuitSession();
	}

	public bool PauseCameraControl () {
		// Camera input stays blocked for the whole tutorial, not just while a menu is open.
		return (ingameMenu.activeSelf || buildMenu.activeSelf || GameGlobal.Instance.sessionType == SessionType.Tutorial);
	}
	
	public void ShowHUDPanels (bool show) {
		unitNfo.SetActive(show); turnNfo.SetActive(show); edonNfo.SetActive(show);
	}
	
	public void NextPhase () {
		// Guards against HUD buttons being pressed while no session is set up, before
		// GameSession.Instance is used.
		if (GameGlobal.Instance.sessionType == SessionType.None) { return; }
		GameSession.Instance.NextPhase();
	}
	
	public void UpdateUnitNfo () { // and action button
		// With no selected unit the whole panel is hidden and nothing below runs.
		if (GameSession.Instance.selectedUnit == null) {
			unitNfo.SetActive(false);
			return;
		}
		unitNfo.SetActive(true);
		unitNfo.transform.FindChild("Name/Label").GetComponent<Text>().text = GameSession.Instance.selectedUnit.screenName;
		unitNfo.transform.FindChild("Description").GetComponent<Text>().text = GameSession.Instance.selectedUnit.description;
		unitNfo.transform.FindChild("Image").GetComponent<Image>().sprite = GameSession.Instance.selectedUnit.image;
		unitNfo.transform.FindChild("Stats/Health/Value").GetComponent<Text>().text = GameSession.Instance.selectedUnit.currentHealth.ToString();
		// Stats rows with a zero value are hidden rather than shown as 0; moves show as "available
		// / total", for example "1 / 3".
		if (GameSession.Instance.selectedUnit.moves == 0) {
			unitNfo.transform.FindChild("Stats/Moves").gameObject.SetActive(false);
		} else {
			unitNfo.transform.FindChild("Stats/Moves").gameObject.SetActive(true);
			unitNfo.transform.FindChild("Stats/Moves/Value").GetComponent<Text>().text = GameSession.Instance.selectedUnit.movesAvailable.ToString()+" / " + GameSession.Instance.selectedUnit.moves.ToString();
		}
		if (GameSession.Instance.selectedUnit.attack == 0) {
			unitNfo.transform.FindChild("Stats/Attack").gameObject.SetActive(false);
			unitNfo.transform.FindChild("Stats/Range").gameObject.SetActive(false);
		} else {
			unitNfo.transform.FindChild("Stats/Attack").gameObject.SetActive(true);
			unitNfo.transform.FindChild("Stats/Range").gameObject.SetActive(true);
			unitNfo.transform.FindChild("Stats/Attack/Value").GetComponent<Text>().text = GameSession.Instance.selectedUnit.attack.ToString();
			unitNfo.transform.FindChild("Stats/Range/Value").GetComponent<Text>().text = GameSession.Instance.selectedUnit.minRange.ToString() + " - "+GameSession.Instance.selectedUnit.maxRange.ToString();
			// Exactly one of the four height markers is shown; any variance of 3 or more uses
			// marker 03.
			unitNfo.transform.FindChild("Stats/Attack/Height/00").gameObject.SetActive(GameSession.Instance.selectedUnit.attackHeightVariance == 0);
			unitNfo.transform.FindChild("Stats/Attack/Height/01").gameObject.SetActive(GameSession.Instance.selectedUnit.attackHeightVariance == 1);
			unitNfo.transform.FindChild("Stats/Attack/Height/02").gameObject.SetActive(GameSession.Instance.selectedUnit.attackHeightVariance == 2);
               unitNfo.transform.FindChild("Stats/Attack/Height/03").gameObject.SetActive(GameSession.Instance.selectedUnit.attackHeightVariance >= 3);
		}

		// Allowing next/prev selection buttons to show/hide allows us to see movement/attack ranges easier
		bool showButtons = GameSession.Instance.activePlayer.type == Player.PlayerType.Local; 
		// Next and previous buttons are hidden for non-local turns and when the current phase has
		// no candidate units to cycle through.
		if (showButtons) {
			if ((GameSession.Instance.phase == Phase.Combat) && (GameSession.Instance.activePlayer.combatUnits.Count == 0)) { showButtons = false; }
			if ((GameSession.Instance.phase == Phase.Harvest) && (GameSession.Instance.activePlayer.harvesters.Count == 0)) { showButtons = false; }
		}
		unitNfo.transform.FindChild("Button_prevUnit").gameObject.SetActive(showButtons);
		unitNfo.transform.FindChild("Button_nextUnit").gameObject.SetActive(showButtons);
		
		// The action button and its carried-unit image start hidden, so only the cases below can
		// show them.
		unitNfo.transform.FindChild("ActionButton").gameObject.SetActive(false);
		unitNfo.transform.FindChild("ActionButton/CarriedUnit").gameObject.SetActive(false);
		// Actions are offered only for the local active player's own unit.
		if (GameSession.Instance.activePlayer.type == Player.PlayerType.Local && GameSession.Instance.selectedUnit.owner == GameSession.Instance.activePlayer) {
			if (GameSession.Instance.phase == Phase.Combat) {
				if (GameSession.Instance.selectedUnit.isCarrier) { // only carriers have an actionbutton in the combat phase
					unitNfo.transform.FindChild("ActionButton").gameObject.SetActive(true);
					if (GameSession.Instance.selectedUnit.carriedUnit != null) {
						// Drop needs moves left and an empty land slot on the carrier's tile.
						unitNfo.transform.FindChild("ActionButton").GetComponent<Button>().interactable = (GameSession.Instance.selectedUnit.movesAvailable > 0) && (GameSession.Instance.selectedUnit.tile.landUnit == null);
						unitNfo.transform.FindChild("ActionButton/Text").GetComponent<Text>().text = "Drop";
						unitNfo.transform.FindChild("ActionButton/CarriedUnit").GetComponent<Image>().sprite = GameSession.Instance.selectedUnit.carriedUnit.image;
						unitNfo.transform.FindChild("ActionButton/CarriedUnit").gameObject.SetActive(true);
					} else {
						bool interact = GameSession.Instance.selectedUnit.movesAvailable > 0;
						if (interact) {
							// Pickup needs moves left and a land unit on the same tile owned by
							// the carrier's owner.
							if (GameSession.Instance.selectedUnit.tile.landUnit == null) { interact = false; } 
							else if (GameSession.Instance.selectedUnit.tile.landUnit.owner != GameSession.Instance.selectedUnit.owner) { interact = false; }
						}
						unitNfo.transform.FindChild("ActionButton").GetComponent<Button>().interactable = interact;
						unitNfo.transform.FindChild("ActionButton/Text").GetComponent<Text>().text = "Pickup";
					}
				}
			} else if (GameSession.Instance.phase == Phase.Build) {
				// In the build phase only Base units show the button, always enabled.
				if (GameSession.Instance.selectedUnit.type == Unit.UnitType.Base) {
					unitNfo.transform.FindChild("ActionButton").gameObject.SetActive(true);
					unitNfo.transform.FindChild("ActionButton").GetComponent<Button>().interactable = true;
					unitNfo.transform.FindChild("ActionButton/Text").GetComponent<Text>().text = "Build";
				}
			}
		}
	}
	
	public void UpdateTurnNfo () {
		// All three phase blocks are hidden, then only the current phase's block is shown and
		// tinted with the active player's colour.
		turnNfo.transform.FindChild("Combat").gameObject.SetActive(false);
		turnNfo.transform.FindChild("Harvest").gameObject.SetActive(false);
		turnNfo.transform.FindChild("Build").gameObject.SetActive(false);
		GameObject nfo = null;
		if (GameSession.Instance.phase == Phase.Combat) {
			nfo = turnNfo.transform.FindChild("Combat").gameObject; 
		} else if (GameSession.Instance.phase == Phase.Harvest) {
			nfo = turnNfo.transform.FindChild("Harvest").gameObject;
		} else if (GameSession.Instance.phase == Phase.Build) {
			nfo = turnNfo.transform.FindChild("Build").gameObject; 
		}
		nfo.SetActive(true);
		nfo.transform.FindChild("Image").GetComponent<Image>().color = (GameSession.Instance.activePlayer.isBlue) ? bluePlayer : redPlayer;
		nfo.transform.FindChild("Text").GetComponent<Text>().color = (GameSession.Instance.activePlayer.isBlue) ? bluePlayer : redPlayer;
		// The phase button appears only when the active player is local, so remote and AI turns
		// cannot be advanced from this client.
		nfo.transform.Find("Button").gameObject.SetActive(GameSession.Instance.activePlayer.type == Player.PlayerType.Local);
	}	

	public void UpdateEdonNfo() {
		// Edon shown is always the local player's, not the active player's; with no local player
		// the panel hides.
		if (GameSession.Instance.localPlayer != null) {
			edonNfo.gameObject.SetActive(true);
			edonNfo.transform.FindChild("Value").GetComponent<Text>().text = GameSession.Instance.localPlayer.edon.ToString();
		} else {
			edonNfo.gameObject.SetActive(false);
		}
	}
	
	public void ActionButton() {
		if (GameGlobal.Instance.sessionType == SessionType.None) { return; }
		if (GameSession.Instance.phase == Phase.Build) {
			// The build menu can also be opened for Harvester units here, even though the Build
			// button is only shown for Base units.
			if (GameSession.Instance.selectedUnit.type == Unit.UnitType.Base || GameSession.Instance.selectedUnit.type == Unit.UnitType.Harvester) {
				ShowBuildMenu(true);
			}
		}
		// Carriers in the combat phase pass the action to GameSession; the HUD is refreshed from
		// elsewhere.
		if (GameSession.Instance.phase == Phase.Combat) {
			if (GameSession.Instance.selectedUnit.isCarrier) {
				GameSession.Instance.CarrierAction();
			}
		}
	}
	
	//----------
	// Incremental control - allows users to go through all units

	public void OnAutoSelectUnit (bool next) {
		if (GameGlobal.Instance.sessionType == SessionType.None) { return; }
		// true moves to the next unit and false to the previous one, in whatever order GameSession
		// uses.
		GameSession.Instance.SelectNextUnit(next);
	}

	public void OnClearSelectedUnit() {
		
		if (GameGlobal.Instance.sessionType == SessionType.None) { return; }
		GameSession.Instance.ClearSelectedUnit();
	}
	
	//----------
	// Build menu

	public void ShowBuildMenu (bool show) {
		buildMenu.SetActive(show);
		// Opening the build menu pauses the session; closing it, also through Escape in Update,
		// unpauses it.
		GameSession.Paused = show;
		if (show) {
			// Seven buttons map to indices 0..6 of the active player's colour prefab array; each
			// starts dimmed at alpha 0.58, and its icon marks units the player cannot afford (edon
			// < cost).
			for (int i=0; i<7; i++) {
				GameObject o = GameSession.Instance.activePlayer.isBlue ? GameSession.Instance.blueUnitFabs[i] : GameSession.Instance.redUnitFabs[i];
				Unit u = o.GetComponent<Unit>();
				Image b = buildMenu.transform.FindChild("Panel/Units/Button"+i).GetComponent<Image>();
				b.sprite = u.image;
				b.color = new Color(1f,1f,1f, 0.58f);
				buildMenu.transform.FindChild("Panel/Units/Button"+i+"/Icon").gameObject.SetActive(GameSession.Instance.activePlayer.edon < u.cost);
			}
			// Selecting index 0 highlights the first button and fills the info panel so the menu
			// never opens without a selection.
			OnBuildUnitSelect(0);
		}
	}

	public void OnBuildUnitSelect (int i) {
		// Restores the previously highlighted button to the dimmed colour before highlighting the
		// new one.
		if (selectedBuildUnit >= 0) {
			buildMenu.transform.FindChild("Panel/Units/Button"+selectedBuildUnit).GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.58f);
		}
		buildMenu.transform.FindChild("Panel/Units/Button"+i).GetComponent<Image>().color = Color.white;
		selectedBuildUnit = i;
		GameObject o = GameSession.Instance.activePlayer.isBlue ? GameSession.Instance.blueUnitFabs[i] : GameSession.Instance.redUnitFabs[i];
		Unit u = o.GetComponent<Unit>();
		buildMenu.transform.FindChild("Panel/Info/Name").GetComponent<Text>().text = u.screenName;
		buildMenu.transform.FindChild("Panel/Info/Description").GetComponent<Text>().text = u.description;
		buildMenu.transform.FindChild("Panel/Info/Cost/Value").GetComponent<Text>().text = u.cost.ToString();
		// Figures come from the unit prefab, not a spawned unit, so health is the full value.
		buildMenu.transform.FindChild("Panel/Info/Health/Value").GetComponent<Text>().text = u.health.ToString() + " Health";
		if (u.moves == 0) {
			buildMenu.transform.FindChild("Panel/Info/Moves").gameObject.SetActive(false);
		} else {
			buildMenu.transform.FindChild("Panel/Info/Moves").gameObject.SetActive(true);
			buildMenu.transform.FindChild("Panel/Info/Moves/Value").GetComponent<Text>().text = u.moves.ToString() + " Moves";
		}
		if (u.attack == 0) {
			buildMenu.transform.FindChild("Panel/Info/Attack").gameObject.SetActive(false);
			buildMenu.transform.FindChild("Panel/Info/Range").gameObject.SetActive(false);
		}
		else {
			buildMenu.transform.FindChild("Panel/Info/Attack").gameObject.SetActive(true);
			buildMenu.transform.FindChild("Panel/Info/Range").gameObject.SetActive(true);
			buildMenu.transform.FindChild("Panel/Info/Attack/Value").GetComponent<Text>().text = u.attack.ToString() + " Damage";
			buildMenu.transform.FindChild("Panel/Info/Range/Value").GetComponent<Text>().text = u.minRange.ToString() + "-" + u.maxRange.ToString() + " Range";
		}
		// Build is allowed when edon equals or exceeds the cost; for example 5 edon and cost 5
		// enables it.
		if (GameSession.Instance.activePlayer.edon >= u.cost) {
			buildMenu.transform.FindChild("Panel/Info/Button_Build").GetComponent<Button>().interactable = true;
			buildMenu.transform.FindChild("Panel/Info/Button_Build/Icon").gameObject.SetActive(false);
		} else {
			buildMenu.transform.FindChild("Panel/Info/Button_Build").GetComponent<Button>().interactable = false;
			buildMenu.transform.FindChild("Panel/Info/Button_Build/Icon").gameObject.SetActive(true);
		}
	}

	public void BuildButton() {
		if (GameGlobal.Instance.sessionType == SessionType.None) { return; }
		ShowBuildMenu(false);
		// The chosen index goes to GameSession, and the build-active overlay replaces the HUD
		// panels until SetBuildActive(false).
		GameSession.Instance.SetSelectedBuildUnit(selectedBuildUnit);
		SetBuildActive(true);
	}

	public void CancelBuild() {
		if (GameGlobal.Instance.sessionType == SessionType.None) { return; }
		// Only clears the selection in GameSession; hiding the build-active overlay happens
		// through SetBuildActive.
		GameSession.Instance.ClearSelectedBuildUnit();
	}
	
	public void SetBuildActive (bool show) {
		buildActive.SetActive(show);
		// The build-active overlay and the three HUD info panels are always shown opposite to each
		// other.
		ShowHUDPanels(!show);
	}
	
	//----------
	// Tutorial

	public void ShowTutorial (bool show) {
		// hide any tutorial markings
		turnNfo.transform.FindChild("Flash").gameObject.SetActive(false);
		// Clears the same seven flash markers TutorialMark can turn on, so a new tutorial or a
		// normal match starts unmarked.
		edonNfo.transform.FindChild("Flash").gameObject.SetActive(false);
		unitNfo.transform.FindChild("ActionButton/Flash").gameObject.SetActive(false);
		unitNfo.transform.FindChild("Stats/Health/Flash").gameObject.SetActive(false);
		unitNfo.transform.FindChild("Stats/Moves/Flash").gameObject.SetActive(false);
		unitNfo.transform.FindChild("Stats/Attack/Flash").gameObject.SetActive(false);
		unitNfo.transform.FindChild("Stats/Range/Flash").gameObject.SetActive(false);
		// show/hide tutorial overlay
		if (show) {
			if (tutorialController == null) {
				// The controller is found by GameObject name in the loaded scene and cached until
				// the tutorial is hidden.
				tutorialController = GameObject.Find("TutorialController").GetComponent<Tutorial>();
			}
			tutorial.SetActive(true);
			// Starting the overlay advances the tutorial straight away so its first step shows.
			TutorialNext();
		} else {
			tutorialController = null;
			tutorial.SetActive(false);
		}
	}
	
	public void TutorialNext () {
		// Needs tutorialController, which is only set while ShowTutorial(true) is in effect.
		tutorialController.TutorialNext();
	}

	public void TutorialMessage(float pos, string msg) {
		rt.gameObject.SetActive(true);
		// pos is a 0..1 fraction of the parent height used for both the anchor and the pivot. With
		// 0.8 the box point at 80% of its own height sits at 80% of the parent height, keeping the
		// box inside the screen at either end.
		rt.anchorMin = new Vector2(0.5f, pos);
		rt.anchorMax = new Vector2(0.5f, pos);
		rt.pivot = new Vector2(0.5f, pos);
		rt.FindChild("Text").GetComponent<Text>().text = msg;
	}
	
	public void HideTutorialMessage () {
		rt.gameObject.SetActive(false);
	}

	public void TutorialMark(int i, bool show = true) {
		// Indices 0..6 match the markers cleared in ShowTutorial: turn banner, edon, action
		// button, then health, moves, attack and range. Any other index does nothing.
		switch (i) {
		case 0:			
			turnNfo.transform.FindChild("Flash").gameObject.SetActive(show);
       	break;
       	case 1:
			edonNfo.transform.FindChild("Flash").gameObject.SetActive(show);
       	break;
       	case 2:
			unitNfo.transform.FindChild("ActionButton/Flash").gameObject.SetActive(show);
       	break;
        case 3:
			unitNfo.transform.FindChild("Stats/Health/Flash").gameObject.SetActive(show);
		break;
        case 4:
			unitNfo.transform.FindChild("Stats/Moves/Flash").gameObject.SetActive(show);
		break;
        case 5:
			unitNfo.transform.FindChild("Stats/Attack/Flash").gameObject.SetActive(show);
		break;
        case 6:
			unitNfo.transform.FindChild("Stats/Range/Flash").gameObject.SetActive(show);
       	break;
       	}
	}
}
}
