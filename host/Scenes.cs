/*
 * The start's scenes: what the engine's scene files would hold. Each builder makes its objects
 * inactive, sets the fields a scene would hold, then activates them, so Awake sees them set.
 * Prefabs are blank placeholders kept under an inactive holder.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Battlemass;
using MapNavKit;
using HighlightingSystem;
using TNet;

namespace Host
{
	/// <summary>
	/// The engine calls these builders by scene name, and each creates its scene's objects in code.
	/// </summary>
	public static class Scenes
	{
		/// <summary>
		/// map and tutorial share one builder and differ only in its flag; empty builds nothing.
		/// </summary>
		public static void Register()
		{
			EngineHost.RegisterScene("gui", BuildGui);
			EngineHost.RegisterScene("global", BuildGlobal);
			EngineHost.RegisterScene("map", () => BuildMap(false));
			EngineHost.RegisterScene("tutorial", () => BuildMap(true));
			EngineHost.RegisterScene("empty", () => { });
		}

		/// <summary>
		/// Parent for the prefabs Fab makes. BuildGui and BuildMap each point it at their own
		/// inactive holder before making prefabs, so Fab uses whichever was set last.
		/// </summary>
		static Transform holder;

		// Finds or makes each object along the path; new objects are active.
		static GameObject At(Transform root, string path)
		{
			Transform t = root;
			foreach (string part in path.Split('/'))
			{
				// Looks among direct children only, so repeated calls with overlapping paths reuse
				// the same objects. For example, every control under Lobby/MainMenu shares one
				// Lobby and one MainMenu.
				Transform c = t.Find(part);
				if (c == null)
				{
					c = new GameObject(part).transform;
					// With worldPositionStays false the new child keeps its local values instead
					// of being adjusted to hold a world position.
					c.SetParent(t, false);
				}
				t = c;
			}
			return t.gameObject;
		}

		/// <summary>
		/// Returns the object so deactivation can wrap an expression, as in ui.playMenu =
		/// Off(At(...)).
		/// </summary>
		static GameObject Off(GameObject go)
		{
			go.SetActive(false);
			return go;
		}

		static Text Label(Transform root, string path, string text)
		{
			Text t = At(root, path).AddComponent<Text>();
			t.text = text;
			return t;
		}

		/// <summary>
		/// Each button also gets an Image. A caption, when given, becomes a child named Text, so
		/// show prints it under the button's path plus /Text.
		/// </summary>
		static Button Btn(Transform root, string path, UnityAction action, string caption = null)
		{
			GameObject go = At(root, path);
			go.AddComponent<Image>();
			Button b = go.AddComponent<Button>();
			b.onClick.AddListener(action);
			if (caption != null)
			{
				Label(go.transform, "Text", caption);
			}
			return b;
		}

		static Toggle Tgl(Transform root, string path, UnityAction<bool> action = null)
		{
			Toggle t = At(root, path).AddComponent<Toggle>();
			if (action != null)
			{
				t.onValueChanged.AddListener(action);
			}
			return t;
		}

		static Slider Sld(Transform root, string path, UnityAction<float> action = null)
		{
			Slider s = At(root, path).AddComponent<Slider>();
			if (action != null)
			{
				s.onValueChanged.AddListener(action);
			}
			return s;
		}

		/// <summary>
		/// Prefabs hang under the inactive holder, so they stay inactive in the hierarchy and their
		/// components stay dormant.
		/// </summary>
		static GameObject Fab(string name)
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(holder, false);
			return go;
		}

		/// <summary>
		/// Stereo clip at 44100 samples a second, with length given in samples per channel: 120 s
		/// gives 44100 * 120 = 5,292,000. No sample data is set.
		/// </summary>
		static AudioClip Clip(string name, int seconds)
		{
			return AudioClip.Create(name, 44100 * seconds, 2, 44100, false);
		}

		//----------
		// gui

		static void BuildGui()
		{
			// The root stays inactive until the last line of this method, after the prefab holder
			// and the server row are in place too.
			GameObject root = new GameObject("GUI");
			root.SetActive(false);
			Transform t = root.transform;
			BattlemassUI ui = root.AddComponent<BattlemassUI>();
			// The event system object is made outside the GUI root and is active at once.
			ui.eventSystemObject = new GameObject("EventSystem");
			ui.eventSystemObject.AddComponent<EventSystem>();
			ui.bluePlayer = new Color(0f, 0.7f, 1f);
			ui.redPlayer = new Color(1f, 0.3f, 0f);

			// Label creates Load/Text, and its parent Load is the screen object, hidden before it
			// is stored in the field.
			ui.loadScreen = Off(Label(t, "Load/Text", "Loading ...").transform.parent.gameObject);
			ui.lobbyScreen = At(t, "Lobby");
			ui.mainMenu = At(t, "Lobby/MainMenu");
			Label(t, "Lobby/MainMenu/Build", string.Empty);
			Btn(t, "Lobby/MainMenu/Play", ui.ShowPlayMenu, "Play");
			Btn(t, "Lobby/MainMenu/Tutorial", ui.StartTutorial, "Tutorial");
			Btn(t, "Lobby/MainMenu/Options", () => ui.ShowOptionsPanel(true), "Options");
			Btn(t, "Lobby/MainMenu/Exit", ui.ExitGame, "Exit");

			ui.playMenu = Off(At(t, "Lobby/PlayMenu"));
			Btn(t, "Lobby/PlayMenu/Single", ui.StartSingle, "Single Player");
			Btn(t, "Lobby/PlayMenu/Hotseat", ui.StartHotseat, "Hotseat");
			Btn(t, "Lobby/PlayMenu/LAN", ui.StartLAN, "LAN");
			Btn(t, "Lobby/PlayMenu/Internet", ui.StartInternet, "Internet");
			Btn(t, "Lobby/PlayMenu/Back", ui.ShowMainMenu, "Back");

			ui.sessionSettings = Off(At(t, "Lobby/SessionSettings"));
			Label(t, "Lobby/SessionSettings/PortInfo", "Internet matches need TCP port 5127 open.");
			// Matched to steps by position: option i's Prev and Next call steps[i] with -1 and +1.
			// For example, Panel1/TileHeight at index 2 calls OptMapHeight, so reordering one
			// array without the other wires buttons to the wrong setting.
			string[] opts = { "Panel1/BoardSize", "Panel1/BoardType", "Panel1/TileHeight", "Panel2/LessLandTiles", "Panel2/Obstacles", "Panel2/ExtraResources" };
			Action<int>[] steps = { ui.OptMapSize, ui.OptMapType, ui.OptMapHeight, ui.OptLessLand, ui.OptTrees, ui.OptResources };
			for (int i = 0; i < opts.Length; i++)
			{
				// Copied into a local each pass, so each pair of lambdas captures its own step
				// rather than the shared loop counter i.
				Action<int> step = steps[i];
				string p = "Lobby/SessionSettings/Panel/" + opts[i];
				Label(t, p + "/Label", string.Empty);
				Btn(t, p + "/Prev", () => step(-1), "<");
				Btn(t, p + "/Next", () => step(1), ">");
			}
			Btn(t, "Lobby/SessionSettings/Play", ui.OnPlayButton, "Play");
			Btn(t, "Lobby/SessionSettings/Cancel", () => ui.ShowSessionSettings(false), "Cancel");

			ui.serverList = Off(At(t, "Lobby/ServerList"));
			Btn(t, "Lobby/ServerList/Panel/JoinButton", ui.JoinSelectedServer, "Join");
			Btn(t, "Lobby/ServerList/Panel/RefreshButton", ui.RefreshServerList, "Refresh");
			Label(t, "Lobby/ServerList/Panel/Wait", BattlemassUI.Icon_Wait.ToString()).gameObject.AddComponent<RotateSprite>();
			At(t, "Lobby/ServerList/Panel/ScrollView/Content");
			Off(Label(t, "Lobby/ServerList/Panel/NoServers", "No matches found.").gameObject);
			Btn(t, "Lobby/ServerList/Panel/Back", ui.CancelServerList, "Back");

			ui.optionsScreen = Off(At(t, "Lobby/Options"));
			// The three tab toggles share a ToggleGroup, so turning one on turns the others off.
			// Each listener acts only on true, so the tab being switched off does nothing.
			ToggleGroup tabs = At(t, "Lobby/Options/Panel/Options").AddComponent<ToggleGroup>();
			Tgl(t, "Lobby/Options/Panel/Options/Audio", on => { if (on) { ui.ShowAudioPanel(); } }).group = tabs;
			Tgl(t, "Lobby/Options/Panel/Options/Video", on => { if (on) { ui.ShowVideoPanel(); } }).group = tabs;
			Tgl(t, "Lobby/Options/Panel/Options/Game", on => { if (on) { ui.ShowGamePanel(); } }).group = tabs;
			ui.audioPanel = At(t, "Lobby/Options/Panel/AudioPanel");
			// The volume listeners ignore the value passed in; the FX slider gets no listener.
			Sld(t, "Lobby/Options/Panel/AudioPanel/Global/VolSoundSlider", v => ui.OnGlobalVolumeChanged());
			Sld(t, "Lobby/Options/Panel/AudioPanel/Music/VolMusicSlider", v => ui.OnMusicVolumeChanged());
			Sld(t, "Lobby/Options/Panel/AudioPanel/FX/VolFXSlider");
			// The audio panel is left active while the video and game panels start hidden.
			ui.videoPanel = Off(At(t, "Lobby/Options/Panel/VideoPanel"));
			// Video children are built relative to the panel, so their full paths start with
			// Lobby/Options/Panel/VideoPanel.
			Transform v = ui.videoPanel.transform;
			Label(v, "Resolution/Label", string.Empty);
			Btn(v, "Resolution/Prev", () => ui.OptGFXResolution(false), "<");
			Btn(v, "Resolution/Next", () => ui.OptGFXResolution(true), ">");
			Label(v, "Quality/Label", string.Empty);
			Btn(v, "Quality/Prev", () => ui.OptGFXQuality(false), "<");
			Btn(v, "Quality/Next", () => ui.OptGFXQuality(true), ">");
			// These toggles get no listener, so clicking one changes only its own state.
			foreach (string name in new[] { "Fullscreen", "SSAO", "Blur", "Anti-Aliasing", "Colour", "Shadows" })
			{
				Tgl(v, name + "/Toggle");
			}
			Btn(v, "Apply", ui.ApplyGFXOptions, "Apply");
			ui.gamePanel = Off(At(t, "Lobby/Options/Panel/GamePanel"));
			Tgl(t, "Lobby/Options/Panel/GamePanel/FastMove/Toggle");
			Tgl(t, "Lobby/Options/Panel/GamePanel/FastCombat/Toggle");
			Btn(t, "Lobby/Options/Panel/Close", () => ui.ShowOptionsPanel(false), "Close");

			ui.hudScreen = Off(At(t, "HUD"));
			Btn(t, "HUD/Menu", () => ui.ShowInGameMenu(true), "Menu");
			ui.unitNfo = At(t, "HUD/UnitNfo");
			Transform u = ui.unitNfo.transform;
			Label(u, "Name/Label", string.Empty);
			Label(u, "Description", string.Empty);
			At(u, "Image").AddComponent<Image>();
			foreach (string stat in new[] { "Health", "Moves", "Attack", "Range" })
			{
				Label(u, "Stats/" + stat + "/Value", string.Empty);
				Off(At(u, "Stats/" + stat + "/Flash"));
			}
			// Child names are "0" plus the index, giving 00 to 03 under Stats/Attack/Height.
			for (int i = 0; i < 4; i++)
			{
				At(u, "Stats/Attack/Height/0" + i).AddComponent<Image>();
			}
			Btn(u, "Button_prevUnit", () => ui.OnAutoSelectUnit(false), "<");
			Btn(u, "Button_nextUnit", () => ui.OnAutoSelectUnit(true), ">");
			Btn(u, "Deselect", ui.OnClearSelectedUnit, "x");
			Btn(u, "ActionButton", ui.ActionButton, string.Empty);
			At(u, "ActionButton/CarriedUnit").AddComponent<Image>();
			Off(At(u, "ActionButton/Flash"));
			ui.turnNfo = At(t, "HUD/TurnNfo");
			// Each phase gets an image, a caption such as "Combat Phase" and its own next-phase
			// button, all calling NextPhase.
			foreach (string phase in new[] { "Combat", "Harvest", "Build" })
			{
				At(ui.turnNfo.transform, phase + "/Image").AddComponent<Image>();
				Label(ui.turnNfo.transform, phase + "/Text", phase + " Phase");
				Btn(ui.turnNfo.transform, phase + "/Button", ui.NextPhase, "next phase");
			}
			Off(At(ui.turnNfo.transform, "Flash"));
			ui.edonNfo = At(t, "HUD/EdonNfo");
			Label(ui.edonNfo.transform, "Value", "0");
			Off(At(ui.edonNfo.transform, "Flash"));
			ui.ingameMenu = Off(At(t, "HUD/InGameMenu"));
			Btn(t, "HUD/InGameMenu/Resume", () => ui.ShowInGameMenu(false), "Resume");
			Btn(t, "HUD/InGameMenu/Options", () => ui.ShowOptionsPanel(true), "Options");
			Btn(t, "HUD/InGameMenu/Quit", ui.QuitSession, "Quit");
			ui.buildMenu = Off(At(t, "HUD/BuildMenu"));
			Transform b = ui.buildMenu.transform;
			// Seven buttons, as many as the unit prefabs per side in BuildMap. k is copied each
			// pass so button i selects unit i rather than the loop's final value.
			for (int i = 0; i < 7; i++)
			{
				int k = i;
				Btn(b, "Panel/Units/Button" + i, () => ui.OnBuildUnitSelect(k));
				At(b, "Panel/Units/Button" + i + "/Icon");
			}
			foreach (string info in new[] { "Name", "Description", "Cost/Value", "Health/Value", "Moves/Value", "Attack/Value", "Range/Value" })
			{
				Label(b, "Panel/Info/" + info, string.Empty);
			}
			Btn(b, "Panel/Info/Button_Build", ui.BuildButton, "Build");
			At(b, "Panel/Info/Button_Build/Icon");
			Btn(b, "Panel/Close", () => ui.ShowBuildMenu(false), "Close");
			ui.buildActive = Off(At(t, "HUD/BuildActive"));
			Label(t, "HUD/BuildActive/Text", "Click a marked tile to place the unit.");
			Btn(t, "HUD/BuildActive/Cancel", ui.CancelBuild, "Cancel");
			ui.tutorial = Off(At(t, "HUD/Tutorial"));
			// Message has no graphic component, so it is given a RectTransform explicitly in place
			// of the plain Transform At creates.
			At(t, "HUD/Tutorial/Message").AddComponent<RectTransform>();
			Label(t, "HUD/Tutorial/Message/Text", string.Empty);
			Btn(t, "HUD/Tutorial/Message/Next", ui.TutorialNext, "Next");

			ui.messageScreen = Off(At(t, "Message"));
			Label(t, "Message/Bar/Head", string.Empty);
			Label(t, "Message/Bar/Text", string.Empty);
			Label(t, "Message/Bar/FAIcon", string.Empty).gameObject.AddComponent<RotateSprite>();
			Btn(t, "Message/Button_1", ui.OnMessageButton1, string.Empty);
			Btn(t, "Message/Button_2", ui.OnMessageButton2, string.Empty);
			Btn(t, "Message/Button_3", ui.OnMessageButton3, string.Empty);

			ui.inputScreen = Off(At(t, "Input"));
			Label(t, "Input/Bar/FAIcon", string.Empty);
			Label(t, "Input/Bar/Label1", string.Empty);
			At(t, "Input/Bar/Edit1").AddComponent<InputField>();
			Label(t, "Input/Bar/Label2", string.Empty);
			At(t, "Input/Bar/Edit2").AddComponent<InputField>();
			Btn(t, "Input/OK", ui.OnInputAccept, "OK");
			Btn(t, "Input/Cancel", ui.OnInputCancel, "Cancel");

			// The server row prefab lives as long as the GUI does.
			GameObject fabs = new GameObject("GUI Prefabs");
			// The holder is inactive and kept through later level loads, and holder is pointed at
			// it before Fab makes the row.
			fabs.SetActive(false);
			UnityEngine.Object.DontDestroyOnLoad(fabs);
			holder = fabs.transform;
			GameObject row = Fab("ServerRow");
			row.AddComponent<Image>();
			row.AddComponent<Button>();
			// The PW label holds a single private-use character, which show prints as '*'.
			Label(row.transform, "PW", "\uf023");
			Label(row.transform, "Name", string.Empty);
			Label(row.transform, "Version", string.Empty);
			ui.serverListEntryFab = row;

			// Everything above, including serverListEntryFab, is set before the GUI turns on.
			root.SetActive(true);
		}

		//----------
		// global

		static void BuildGlobal()
		{
			// The listener object is active and separate from GameGlobal; audioListenerTr points
			// to it.
			GameObject listener = new GameObject("AudioListener");
			listener.AddComponent<AudioListener>();
			listener.AddComponent<SimpleFollow>();

			GameObject go = new GameObject("GameGlobal");
			go.SetActive(false);
			GameGlobal global = go.AddComponent<GameGlobal>();
			global.audioListenerTr = listener.transform;
			global.audioSources = new[] { go.AddComponent<AudioSource>(), go.AddComponent<AudioSource>() };
			// Music clips have only a name and a length in seconds.
			global.lobbyMusic = Clip("Lobby Music", 120);
			global.combatMusics = new[] { Clip("Combat Music 1", 90), Clip("Combat Music 2", 100) };
			global.combatLoops = new[] { Clip("Combat Loop 1", 30), Clip("Combat Loop 2", 40) };
			go.AddComponent<TNObject>();
			// The lobby client is added disabled, so its updates do not run until something
			// enables it.
			go.AddComponent<TNTcpLobbyClient>().enabled = false;
			go.AddComponent<BattlemassNet>();
			go.SetActive(true);
		}

		//----------
		// map and tutorial

		static GameObject Renderable(string name)
		{
			GameObject go = Fab(name);
			go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
			return go;
		}

		static GameObject Particles(string name, bool light)
		{
			GameObject go = Renderable(name);
			go.AddComponent<ParticleSystem>();
			if (light)
			{
				// The effect light starts disabled; LightFlicker switches it on only during Play
				// and off again when the flicker ends.
				go.AddComponent<Light>().enabled = false;
				go.AddComponent<LightFlicker>();
			}
			return go;
		}

		/// <summary>
		/// With muzzles 0 the flash object itself gets the renderer and MuzzleFX. Otherwise it gets
		/// that many children, each with its own; Tatata Flash with 2 has Muzzle0 and Muzzle1.
		/// </summary>
		static GameObject Flash(string name, int muzzles)
		{
			GameObject go = Fab(name);
			go.AddComponent<Light>().enabled = false;
			go.AddComponent<LightFlicker>();
			if (muzzles == 0)
			{
				go.AddComponent<MeshRenderer>();
				go.AddComponent<MuzzleFX>();
			}
			for (int i = 0; i < muzzles; i++)
			{
				GameObject m = At(go.transform, "Muzzle" + i);
				m.AddComponent<MeshRenderer>();
				m.AddComponent<MuzzleFX>();
			}
			return go;
		}

		/// <summary>
		/// Carriers get a higher, larger collider (centre 0.35, radius 0.3 against 0.2 and 0.25)
		/// and an empty cargo child.
		/// </summary>
		static GameObject UnitFab(string name, Unit.UnitType type, int cost, int health, int moves, int attack, int minRange, int maxRange, int heightVariance, bool carrier)
		{
			GameObject go = Renderable(name);
			go.layer = LayerMask.NameToLayer("Units");
			Unit u = go.AddComponent<Unit>();
			u.type = type;
			u.screenName = name;
			u.description = "A " + name + ".";
			u.cost = cost;
			u.health = health;
			u.moves = moves;
			u.attack = attack;
			u.minRange = minRange;
			u.maxRange = maxRange;
			u.attackHeightVariance = heightVariance;
			u.isCarrier = carrier;
			SphereCollider c = go.AddComponent<SphereCollider>();
			c.center = new Vector3(0f, carrier ? 0.35f : 0.2f, 0f);
			c.radius = carrier ? 0.3f : 0.25f;
			// Every unit carries a Highlighter, which show reads for each unit.
			go.AddComponent<Highlighter>();
			if (carrier)
			{
				At(go.transform, "cargo");
			}
			return go;
		}

		// Gives the unit a "Weapon" child carrying the weapon, set up by set.
		static void Arm<T>(GameObject unit, Action<T> set) where T : Weapon
		{
			GameObject w = new GameObject("Weapon");
			w.transform.SetParent(unit.transform, false);
			set(w.AddComponent<T>());
		}

		static void BuildMap(bool tutorial)
		{
			// A fresh inactive holder for this scene's prefabs; unlike the GUI holder, it is not
			// marked to survive level loads.
			GameObject fabs = new GameObject("Prefabs");
			fabs.SetActive(false);
			holder = fabs.transform;

			GameObject lightGo = new GameObject("Directional Light");
			lightGo.AddComponent<Light>();
			lightGo.transform.rotation = Quaternion.Euler(50f, -30f, 0f);

			GameObject camGo = new GameObject("Main Camera");
			// Starts inactive with the four effects show reports, and is tagged MainCamera so
			// Camera.main finds it.
			camGo.SetActive(false);
			camGo.tag = "MainCamera";
			camGo.AddComponent<Camera>();
			camGo.AddComponent<CameraController>();
			camGo.AddComponent<SSAOPro>();
			camGo.AddComponent<TiltShiftHdr>();
			camGo.AddComponent<ColorCorrectionCurves>();
			camGo.AddComponent<AntialiasingAsPostEffect>();

			GameObject mapGo = new GameObject("Map");
			mapGo.SetActive(false);
			Map map = mapGo.AddComponent<Map>();
			mapGo.AddComponent<MapNav>();
			map.resourceFab = Renderable("Resource");
			map.resourceFab.AddComponent<Highlighter>();
			map.floorFabs = new[] { Renderable("Floor Small"), Renderable("Floor Medium"), Renderable("Floor Large") };
			// Twelve tile prefabs and twelve ramp prefabs, paired by index as Tile 0..11 and Ramp
			// 0..11.
			map.tileFabs = new GameObject[12];
			map.rampFabs = new GameObject[12];
			for (int i = 0; i < 12; i++)
			{
				map.tileFabs[i] = Renderable("Tile " + i);
				map.rampFabs[i] = Renderable("Ramp " + i);
			}
			map.propFabs = new[] { Renderable("Tree"), Renderable("Rock") };

			GameObject sessionGo = new GameObject("GameSession");
			sessionGo.SetActive(false);
			GameSession session = sessionGo.AddComponent<GameSession>();
			FXHandler fx = sessionGo.AddComponent<FXHandler>();
			session.markerFab = Renderable("Marker");
			session.markerFab.AddComponent<Animator>();
			session.targetMarkerFab = Renderable("Target Marker");
			session.movementLineMat = new Material(Shader.Find("Diffuse"));
			// Each sound gets its own child with a one-second clip and playOnAwake off. The order
			// of sfxNames fixes which session field each source lands in.
			AudioSource[] sfx = new AudioSource[4];
			string[] sfxNames = { "Alert", "Explosion", "Harvest", "Placement" };
			for (int i = 0; i < sfx.Length; i++)
			{
				sfx[i] = At(sessionGo.transform, "Sfx " + sfxNames[i]).AddComponent<AudioSource>();
				sfx[i].playOnAwake = false;
				sfx[i].clip = Clip(sfxNames[i] + " Sound", 1);
			}
			session.sfxAlert = sfx[0];
			session.sfxExplosion = sfx[1];
			session.sfxHarvest = sfx[2];
			session.sfxPlacement = sfx[3];
			fx.propExploFab = Particles("Prop Explosion", false);
			fx.specialExploFab = Particles("Resource Explosion", false);
			fx.harvestFab = Particles("Harvest Effect", false);
			fx.buildingExploFab = Particles("Building Explosion", false);
			fx.unitExploFab = Particles("Unit Explosion", false);
			fx.blueExplosion = new Material(Shader.Find("Diffuse"));
			fx.redExplosion = new Material(Shader.Find("Diffuse"));

			// One hit effect, one missile effect and two flashes are shared by the weapons of both
			// sides.
			GameObject hitFab = Particles("Hit FX", true);
			GameObject missileFab = Particles("Missile FX", false);
			GameObject canonFlash = Flash("Canon Flash", 0);
			GameObject tatataFlash = Flash("Tatata Flash", 2);
			session.mainBuildingFabs = new GameObject[2];
			session.blueUnitFabs = new GameObject[7];
			session.redUnitFabs = new GameObject[7];
			// Side 0 is blue and side 1 red, both in the names and in the arrays; mainBuildingFabs
			// uses the same index.
			for (int side = 0; side < 2; side++)
			{
				string colour = side == 0 ? "Blue " : "Red ";
				GameObject[] units = side == 0 ? session.blueUnitFabs : session.redUnitFabs;
				// Arguments follow UnitFab: cost, health, moves, attack, min range, max range,
				// height variance, carrier. For example, Artillery costs 5, has 4 health and 1
				// move, and attacks for 3 at range 2 to 3.
				session.mainBuildingFabs[side] = UnitFab(colour + "Base", Unit.UnitType.Base, 0, 10, 0, 0, 0, 0, 0, false);
				units[0] = UnitFab(colour + "Harvester", Unit.UnitType.Harvester, 3, 3, 0, 0, 0, 0, 0, false);
				units[1] = UnitFab(colour + "Slug", Unit.UnitType.Unit, 2, 4, 2, 1, 1, 1, 1, false);
				units[2] = UnitFab(colour + "Scout", Unit.UnitType.Unit, 3, 4, 2, 2, 1, 2, 1, false);
				units[3] = UnitFab(colour + "Ant", Unit.UnitType.Unit, 3, 5, 3, 2, 1, 1, 1, false);
				units[4] = UnitFab(colour + "Tank", Unit.UnitType.Unit, 5, 8, 2, 3, 1, 2, 1, false);
				units[5] = UnitFab(colour + "Artillery", Unit.UnitType.Unit, 5, 4, 1, 3, 2, 3, 2, false);
				units[6] = UnitFab(colour + "Carrier", Unit.UnitType.Unit, 4, 5, 4, 1, 1, 1, 1, true);

				// The base and the harvester get no weapon. The carrier reuses the canon setup
				// with a higher start point.
				Arm<Weapon_Tatata>(units[1], w => { w.weaponFXFab = tatataFlash; w.hitFXFab = hitFab; w.localStartPos = new Vector3(0f, 0.2f, 0.2f); });
				Arm<Weapon_Canon>(units[2], w => { w.weaponFXFab = canonFlash; w.hitFXFab = hitFab; w.localStartPos = new Vector3(0f, 0.25f, 0.3f); });
				Arm<Weapon_Missile>(units[3], w => { w.missileFXFab = missileFab; w.hitFXFab = hitFab; w.localStartPos = new Vector3(0f, 0.3f, 0.1f); });
				// Twin and Tweeters weapons take one start point per launcher: two and three
				// offsets.
				Arm<Weapon_TwinMissile>(units[4], w => { w.missileFXFab = missileFab; w.hitFXFab = hitFab; w.localStartPos = new[] { new Vector3(-0.1f, 0.3f, 0.1f), new Vector3(0.1f, 0.3f, 0.1f) }; });
				Arm<Weapon_Tweeters>(units[5], w => { w.missileFXFab = missileFab; w.hitFXFab = hitFab; w.localStartPos = new[] { new Vector3(-0.15f, 0.3f, 0f), new Vector3(0f, 0.35f, 0f), new Vector3(0.15f, 0.3f, 0f) }; });
				Arm<Weapon_Canon>(units[6], w => { w.weaponFXFab = canonFlash; w.hitFXFab = hitFab; w.localStartPos = new Vector3(0f, 0.4f, 0.2f); });
			}
			// Map gets the same array objects as the session, so both index the same prefabs.
			map.blueUnitFabs = session.blueUnitFabs;
			map.redUnitFabs = session.redUnitFabs;

			GameObject tutorialGo = null;
			if (tutorial)
			{
				// CreateMap has to fill map.tiles before Tutorial reads tile 69's special object,
				// and all of it happens while the map and controller are still inactive.
				map.CreateMap(TutorialBoard());
				tutorialGo = new GameObject("TutorialController");
				tutorialGo.SetActive(false);
				tutorialGo.AddComponent<Tutorial>().resource = map.tiles[69].special;
			}

			// Activation order is camera, map, tutorial controller, then session.
			camGo.SetActive(true);
			mapGo.SetActive(true);
			if (tutorialGo != null)
			{
				tutorialGo.SetActive(true);
			}
			sessionGo.SetActive(true);
		}

		// A small flat board: every valid tile at height 1, a resource on tile 69.
		public static string TutorialBoard()
		{
			// The board spans -half..half on both axes; for a size of 9, half is 4 and there are
			// 81 cells.
			int half = Map.MapIntSizes[0][0] / 2;
			// The string opens with "0" and a (char)29 separator before the cells.
			StringBuilder sb = new StringBuilder("0" + (char)29);
			for (int y = -half; y <= half; y++)
			{
				for (int x = -half; x <= half; x++)
				{
					// Row-major cell number from 0 at (-half, -half); with half 4, the cell (0, 0)
					// is (0 + 4) * 9 + 0 + 4 = 40.
					int idx = (y + half) * (2 * half + 1) + x + half;
					// The loops already keep |x| and |y| within half, so this matches
					// MapNav.CreateGrid's hexagon test; cells outside it are written as '*'.
					if (Math.Abs(x + y) > half)
					{
						sb.Append('*');
					}
					else
					{
						// A valid cell is four fields joined by (char)31; the last field is 1 only
						// on cell 69.
						sb.Append("1" + (char)31 + "2" + (char)31 + "0" + (char)31 + (idx == 69 ? "1" : "0"));
					}
					// Every cell, valid or not, ends with (char)30, so the string holds (2 * half
					// + 1) squared cells in row order.
					sb.Append((char)30);
				}
			}
			return sb.ToString();
		}
	}
}
