/*
 * Drives whole game sessions through TestGame scripts and checks the text screen each script
 * returns. It covers the lobby at start, options that apply at once or on Apply and come back at
 * the next start, session settings, the tutorial, quitting a match, the camera, combat music and
 * losing focus. Each script line is a command such as click, set, key, axis, hold, tile or wait,
 * and Run returns what is on screen after them. Tests of saved options run a second TestGame on
 * the first one's Folder, so it starts from what the first one wrote.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Battlemass;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class JobTests
	{
		/// <summary>
		/// Path prefixes of the audio and video option panels; widget names are appended to them.
		/// </summary>
		const string Audio = "Lobby/Options/Panel/AudioPanel/";
		const string Video = "Lobby/Options/Panel/VideoPanel/";
		/// <summary>
		/// Starts a hotseat match with the session settings left as they are, then waits one second
		/// before the test goes on.
		/// </summary>
		static readonly string[] Hotseat = { "click Lobby/MainMenu/Play", "click Lobby/PlayMenu/Hotseat", "click Lobby/SessionSettings/Play", "wait 1" };

		// The numbers the pattern's groups catch, in the order shown.
		static float[] Numbers(string screen, string pattern)
		{
			// Group 0 is the whole match, so Skip(1) keeps only the captured groups, and the
			// groups of successive matches are laid end to end. The invariant culture reads the
			// dot in 0.40 whatever the machine's culture. For example, two lines with volume 0.70
			// and 0.05 under a pattern that catches the volume give [0.7, 0.05].
			return Regex.Matches(screen, pattern).SelectMany(m => m.Groups.Cast<Group>().Skip(1))
				.Select(g => float.Parse(g.Value, CultureInfo.InvariantCulture)).ToArray();
		}

		// x, y, z, yaw and fov of the camera: line.
		static float[] Camera(string screen)
		{
			// The second rotation component is taken as yaw, so the result is indexed 0 x, 1 y, 2
			// z, 3 yaw, 4 fov; a screen with no camera line gives an empty array.
			return Numbers(screen, @"camera: position \((\S+), (\S+), (\S+)\) rotation \(\S+, (\S+), \S+\) fov (\S+)");
		}

		[Fact]
		public void StartShowsLobbyWithBuildAndMusic()
		{
			using TestGame game = new TestGame();
			string screen = game.Run("wait 0.1");
			// The build label and the lobby music at its default volume of 0.70 are there a tenth
			// of a second after start.
			Assert.Contains("ui: Lobby/MainMenu/Build \"build 005\"", screen);
			Assert.Contains("audio: Lobby Music volume 0.70", screen);
		}

		[Fact]
		public void AudioAndGameOptionsApplyLiveAndAreLoadedAtTheNextStart()
		{
			string folder;
			// The first game's folder is kept so that the second game below starts from the
			// options it saved.
			using (TestGame first = new TestGame())
			{
				folder = first.Folder;
				// The sliders act without any Apply: the listener volume and the lobby music
				// change to 0.40 and 0.30 at once.
				string screen = first.Run("click Lobby/MainMenu/Options", "set " + Audio + "Global/VolSoundSlider 0.4", "set " + Audio + "Music/VolMusicSlider 0.3");
				Assert.Contains("listener 0.40", screen);
				Assert.Contains("audio: Lobby Music volume 0.30", screen);
				first.Run("click Lobby/Options/Panel/Options/Game", "click Lobby/Options/Panel/GamePanel/FastMove/Toggle", "click Lobby/Options/Panel/Close");
				// The tabs are one group: reopened on Audio, one click reaches Game, a second leaves it on.
				screen = first.Run("click Lobby/MainMenu/Options", "click Lobby/Options/Panel/Options/Game");
				Assert.Contains("toggle: Lobby/Options/Panel/Options/Audio off", screen);
				Assert.Contains("toggle: Lobby/Options/Panel/GamePanel/FastMove/Toggle on", screen);
				Assert.Contains("toggle: Lobby/Options/Panel/Options/Game on", first.Run("click Lobby/Options/Panel/Options/Game"));
			}
			using TestGame second = new TestGame(folder: folder);
			string start = second.Run("wait 0.1");
			Assert.Contains("listener 0.40", start);
			Assert.Contains("audio: Lobby Music volume 0.30", start);
			Assert.Contains("toggle: Lobby/Options/Panel/GamePanel/FastMove/Toggle on", second.Run("click Lobby/MainMenu/Options", "click Lobby/Options/Panel/Options/Game"));
		}

		[Fact]
		public void VideoOptionsStepWithinTheirRangesAndApplySavesAndApplies()
		{
			string folder;
			using (TestGame first = new TestGame())
			{
				folder = first.Folder;
				first.Run(Hotseat);
				// The in-game menu opens the same Lobby options panel. From the current 1024x768,
				// both Prev clicks ask for a smaller size and the label stops at 800x600. Quality
				// starts on Fantastic, the top of its list, so Next leaves it there and two Prev
				// clicks step through Beautiful to Good.
				string screen = first.Run("click HUD/Menu", "click HUD/InGameMenu/Options", "click Lobby/Options/Panel/Options/Video",
					"click " + Video + "Resolution/Prev", "click " + Video + "Resolution/Prev",
					"click " + Video + "Quality/Next", "click " + Video + "Quality/Prev", "click " + Video + "Quality/Prev",
					"click " + Video + "Fullscreen/Toggle", "click " + Video + "SSAO/Toggle", "click " + Video + "Colour/Toggle", "click " + Video + "Shadows/Toggle");
				Assert.Contains("ui: " + Video + "Resolution/Label \"800x600\"", screen);
				Assert.Contains("ui: " + Video + "Quality/Label \"Good\"", screen);
				// Until Apply, the display line still shows the old settings: each toggle and step
				// changes only the panel.
				Assert.Contains("display: 1024x768 fullscreen on quality Fantastic listener 1.00 ssao on blur on colour off aa on shadows Hard", screen);
				screen = first.Run("click " + Video + "Apply");
				// Apply flips each toggled setting (fullscreen, ssao, colour, shadows) and sets
				// the chosen size and quality; blur and aa were not touched and stay on.
				Assert.Contains("display: 800x600 fullscreen off quality Good listener 1.00 ssao off blur on colour on aa on shadows None", screen);
			}
			using TestGame second = new TestGame(folder: folder);
			// The applied size, fullscreen state and quality are read back at the next start.
			Assert.Contains("display: 800x600 fullscreen off quality Good", second.Run("wait 0.1"));
		}

		[Fact]
		public void SessionSettingsStepWithinTheirRanges()
		{
			using TestGame game = new TestGame();
			game.Run("click Lobby/MainMenu/Play", "click Lobby/PlayMenu/Hotseat");
			// Each row holds an option's path under its panel, the label at its low end and the
			// label at its high end.
			string[,] options = { { "Panel1/BoardSize", "Small", "Large" }, { "Panel1/BoardType", "Flat", "Peaks" }, { "Panel1/TileHeight", "Low", "High" },
				{ "Panel2/LessLandTiles", "No", "x2" }, { "Panel2/Obstacles", "None", "High" }, { "Panel2/ExtraResources", "None", "High" } };
			for (int i = 0; i < options.GetLength(0); i++)
			{
				string path = "Lobby/SessionSettings/Panel/" + options[i, 0];
				string prev = "click " + path + "/Prev", next = "click " + path + "/Next";
				// Four presses in one direction are expected to leave the label on the end value,
				// so stepping stops at the ends instead of wrapping round.
				Assert.Contains("ui: " + path + "/Label \"" + options[i, 1] + "\"", game.Run(prev, prev, prev, prev));
				Assert.Contains("ui: " + path + "/Label \"" + options[i, 2] + "\"", game.Run(next, next, next, next));
			}
		}

		[Fact]
		public void TutorialRunsThroughAllStepsBackToTheLobby()
		{
			using TestGame game = new TestGame();
			// The tutorial starts a match on its own; its screens carry a turn line until it hands
			// back to the lobby.
			string screen = game.Run("click Lobby/MainMenu/Tutorial", "wait 1");
			string seen = string.Empty;
			System.Collections.Generic.List<string> marks = new System.Collections.Generic.List<string>();
			// The loop is capped at 40 rounds, so a tutorial that never ends fails the asserts
			// instead of hanging the test.
			for (int i = 0; i < 40 && screen.Contains("turn:"); i++)
			{
				seen += screen;
				string shown = string.Join(", ", screen.Split('\n').Where(l => l.StartsWith("mark:") || l.StartsWith("highlight:")).Select(l => l.Trim()));
				// A mark is recorded only when it differs from the last one recorded, so a step
				// that stays on screen over several rounds counts once.
				if (shown.Length > 0 && (marks.Count == 0 || marks[marks.Count - 1] != shown))
				{
					marks.Add(shown);
				}
				// Next is pressed when the message offers it; otherwise the scripted action is
				// given a second. The extra second lets each step settle.
				screen = game.Run(screen.Contains("button: HUD/Tutorial/Message/Next") ? "click HUD/Tutorial/Message/Next" : "wait 1", "wait 1");
			}
			// The scripted attack hits the red unit and the scripted harvest of tile 69 (a resource) gives 2 edon.
			Assert.Contains("health 3/5", seen);
			Assert.Contains("ui: HUD/EdonNfo/Value \"7\"", seen);
			Assert.Contains("that is the basics of the game", seen);
			// Each step shows the one mark it points at; the next step turns it off.
			Assert.Equal(new[] { "mark: HUD/TurnNfo/Flash", "highlight: Resource 69 tile 69 Flashing", "mark: HUD/EdonNfo/Flash",
				"mark: HUD/UnitNfo/ActionButton/Flash", "mark: HUD/UnitNfo/Stats/Health/Flash", "mark: HUD/UnitNfo/Stats/Moves/Flash",
				"mark: HUD/UnitNfo/Stats/Attack/Flash", "mark: HUD/UnitNfo/Stats/Range/Flash" }, marks);
			// The loop ends once the turn line is gone, and by then the lobby and its music are
			// back.
			Assert.Contains("button: Lobby/MainMenu/Tutorial", screen);
			Assert.Contains("audio: Lobby Music", screen);
		}

		[Fact]
		public void InGameMenuQuitsTheMatchAfterConfirmation()
		{
			using TestGame game = new TestGame();
			game.Run(Hotseat);
			// Deselecting first leaves Escape to open the in-game menu; a second Escape closes it
			// again.
			Assert.Contains("button: HUD/InGameMenu/Quit", game.Run("click HUD/UnitNfo/Deselect", "key Escape"));
			Assert.DoesNotContain("HUD/InGameMenu", game.Run("key Escape"));
			string screen = game.Run("click HUD/Menu", "click HUD/InGameMenu/Quit");
			Assert.Contains("ui: Message/Bar/Text \"Are you sure you want to quit this match?\"", screen);
			// Button_2 turns the question down: the message goes away and the match goes on in
			// turn 1.
			screen = game.Run("click Message/Button_2", "wait 1");
			Assert.DoesNotContain("Message/Bar", screen);
			Assert.Contains("turn: 1", screen);
			// Button_1 confirms and red is named the winner; a further Button_1 returns to the
			// play menu with the lobby music at 0.70.
			screen = game.Run("click HUD/InGameMenu/Quit", "click Message/Button_1", "wait 1");
			Assert.Contains("ui: Message/Bar/Text \"Red Player won this match.\"", screen);
			screen = game.Run("click Message/Button_1", "wait 0.5");
			Assert.Contains("button: Lobby/PlayMenu/Hotseat", screen);
			Assert.DoesNotContain("turn:", screen);
			Assert.Contains("audio: Lobby Music volume 0.70", screen);
		}

		[Fact]
		public void CameraFocusesZoomsRotatesAndPans()
		{
			using TestGame game = new TestGame();
			game.Run(Hotseat);
			Vector3 tile = Map.Instance.tiles[100].node.position;
			// At the start the camera looks down the diagonal from 0.85 * 8 back: 4.81 in x and z.
			// A clicked tile takes over from a point the game looked at.
			game.Run("click HUD/UnitNfo/Deselect");
			// The camera is sent to tile 174 first, so the later click on tile 100 must move it
			// away from a point the game chose.
			CameraController.Instance.LookAt(Map.Instance.tiles[174].node.position);
			float[] focus = Camera(game.Run("tile 100", "wait 2"));
			// 0.85 * 8 = 6.8 along a 45-degree diagonal is 6.8 / sqrt 2, about 4.81 on each of x
			// and z.
			Assert.Equal(tile.x - 4.81, focus[0], 0.05);
			Assert.Equal(tile.z - 4.81, focus[2], 0.05);
			// The horizontal axis pans to the right of the view, which at 45 degrees of yaw raises
			// x and lowers z by more than a unit each.
			float[] right = Camera(game.Run("axis Horizontal 1", "wait 0.5", "axis Horizontal 0", "wait 1"));
			Assert.True(right[0] > focus[0] + 1 && right[2] < focus[2] - 1);
			// Mouse Y with the middle button held drags the camera back, lowering both x and z by
			// more than a unit.
			float[] back = Camera(game.Run("axis Mouse Y 1", "hold Mouse2 0.5", "axis Mouse Y 0", "wait 1"));
			Assert.True(back[0] < right[0] - 1 && back[2] < right[2] - 1);
			// Scrolling up brings the camera down by more than 4 and takes the fov above 59.5;
			// scrolling down lifts it above the earlier height and takes the fov below 45.5.
			float[] near = Camera(game.Run("axis Mouse ScrollWheel 1", "axis Mouse ScrollWheel 0", "wait 2"));
			Assert.True(near[4] > 59.5 && near[1] < back[1] - 4);
			float[] far = Camera(game.Run("axis Mouse ScrollWheel -1", "axis Mouse ScrollWheel 0", "wait 2"));
			Assert.True(far[4] < 45.5 && far[1] > back[1]);
			float[] turned = Camera(game.Run("axis Mouse X 1", "hold Mouse1 0.5", "axis Mouse X 0", "wait 3"));
			// Mouse X with the right button held for half a second is expected to turn the yaw
			// from 45 to 120 degrees, 15 * 5 = 75 more.
			Assert.Equal(45 + 15 * 5, turned[3], 0.05);
		}

		[Fact]
		public void CombatMusicFadesInAndCrossFadesToTheNextTrack()
		{
			using TestGame game = new TestGame();
			string pattern = @"audio: Combat .* volume (\S+)";
			float[] start = Numbers(game.Run(Hotseat), pattern);
			float[] rising = Numbers(game.Run("wait 2"), pattern);
			// Starting the match brings in exactly one combat track, under 0.1 and rising by more
			// than 0.05 within two seconds.
			Assert.True(start.Length == 1 && start[0] < 0.1 && rising[0] > start[0] + 0.05);
			// The next track is due 3 s before this one ends (seed 1 starts a whole track, not a loop).
			AudioSource track = GameGlobal.Instance.audioSources[0];
			// Waits until 4 s remain on the playing track; with a 100 s clip at time 10 that is a
			// wait of 86 s. Only this track sounds then, at 0.7.
			float[] before = Numbers(game.Run("wait " + (track.clip.length - track.time - 4).ToString(CultureInfo.InvariantCulture)), pattern);
			// 1.5 s later, past the 3 s mark, a second track has started below 0.1; one second
			// after that it has risen and the first has fallen, each by more than 0.03.
			float[] volumes = Numbers(game.Run("wait 1.5"), pattern);
			float[] later = Numbers(game.Run("wait 1"), pattern);
			Assert.Equal(new[] { 0.7f }, before);
			Assert.Equal(2, volumes.Length);
			Assert.True(volumes[1] < 0.1 && later[1] > volumes[1] + 0.03 && later[0] < volumes[0] - 0.03);
		}

		[Fact]
		public void ExitEndsTheProgram()
		{
			using TestGame game = new TestGame();
			game.Run("click Lobby/MainMenu/Exit");
			// The Exit button is seen through EngineHost.QuitRequested.
			Assert.True(EngineHost.QuitRequested);
		}

		[Fact]
		public void LosingFocusClearsTheSelectionAndAPendingPlacement()
		{
			using TestGame game = new TestGame();
			game.Run(Hotseat);
			// Harvest is ended, the build menu is opened on the selected unit and unit 1 is
			// chosen, which leaves a placement pending with its Cancel button and markers.
			string screen = game.Run("click HUD/TurnNfo/Harvest/Button", "wait 0.5", "click HUD/UnitNfo/ActionButton",
				"click HUD/BuildMenu/Panel/Units/Button1", "click HUD/BuildMenu/Panel/Info/Button_Build");
			Assert.Contains("button: HUD/BuildActive/Cancel", screen);
			Assert.Contains("selected", screen);
			// The first tile number on the markers line, a tile where the placement could have
			// gone.
			string marked = Regex.Match(screen, @"markers: (\d+)").Groups[1].Value;
			// Focus is lost and regained before the marked tile is clicked, so the click must find
			// neither the placement nor the selection: no unit appears on that tile and the
			// markers line is empty.
			screen = game.Run("focus off", "focus on", "tile " + marked, "wait 0.5");
			Assert.DoesNotContain("BuildActive", screen);
			Assert.DoesNotContain("selected", screen);
			Assert.DoesNotContain("tile " + marked + " ", screen);
			Assert.Contains("markers:" + Environment.NewLine, screen);
		}
	}
}
