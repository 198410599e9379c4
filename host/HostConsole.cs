/*
 * The start's console: runs frames and carries out a player's typed commands (show, click, set,
 * type, tile, hover, key, hold, axis, wait, focus, quit). `show` prints the screen as text.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Battlemass;
using HighlightingSystem;
using Vectrosity;

namespace Host
{
	/// <summary>
	/// Runs the engine one fixed step at a time and turns each command line into UI or input calls.
	/// After a command that changes state it steps one extra frame, so the next command sees the
	/// effects.
	/// </summary>
	public class HostConsole
	{
		/// <summary>
		/// Every frame advances the engine by this fixed step, 30 to the second, whether or not
		/// real-time pacing is on. Wait turns seconds into a count of these steps.
		/// </summary>
		public const float FrameStep = 1f / 30f;

		private TextWriter output;
		private bool realTime;
		/// <summary>
		/// Wall-clock time the next frame is due when pacing in real time; it starts at
		/// construction time.
		/// </summary>
		private DateTime nextFrame = DateTime.UtcNow;

		/// <summary>
		/// Scene builders are registered before "gui" is loaded by the name it was registered
		/// under. One frame is then stepped before any command is taken.
		/// </summary>
		public HostConsole(TextWriter output, bool realTime)
		{
			this.output = output;
			this.realTime = realTime;
			Scenes.Register();
			Application.LoadLevel("gui");
			Frames(1);
		}

		/// <summary>
		/// Steps up to count frames and stops early once the engine asks to quit. In real time each
		/// frame first sleeps until nextFrame comes round.
		/// </summary>
		public void Frames(int count)
		{
			for (int i = 0; i < count && !EngineHost.QuitRequested; i++)
			{
				if (realTime)
				{
					TimeSpan ahead = nextFrame - DateTime.UtcNow;
					if (ahead > TimeSpan.Zero)
					{
						Thread.Sleep(ahead);
					}
					// If the loop is more than a second late, the schedule restarts from now
					// rather than running a burst to catch up. For example, 3 s late sets the next
					// due time to now + 1/30 s, not a run of 90 frames. A smaller lateness just
					// adds one step, so the following frames skip their sleep until they are back
					// on time.
					nextFrame = (ahead < -TimeSpan.FromSeconds(1) ? DateTime.UtcNow : nextFrame) + TimeSpan.FromSeconds(FrameStep);
				}
				EngineHost.Step(FrameStep);
			}
		}

		/// <summary>
		/// Rounds to whole frames, with at least one: 0.5 s gives 15 frames, and 0.01 s rounds to 0
		/// and is raised to 1.
		/// </summary>
		public void Wait(float seconds)
		{
			Frames(Math.Max(1, (int)Math.Round(seconds / FrameStep)));
		}

		/// <summary>
		/// Carries out one command line; false when the program should end.
		/// </summary>
		public bool Execute(string line)
		{
			// Splits on spaces only, so a tab stays inside a word. Blank lines and lines starting
			// with # are skipped without stepping a frame.
			string[] w = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0 || w[0].StartsWith("#"))
			{
				return true;
			}
			try
			{
				// Commands that break out of the switch get one frame afterwards. show, wait,
				// quit, unknown commands and errors return directly, and wait has already stepped
				// its own frames.
				switch (w[0])
				{
					case "quit":
						return false;
					case "show":
						Show();
						return true;
					case "click":
						Click(Find(w[1]));
						break;
					case "set":
						Set(Find(w[1]), w[2]);
						break;
					case "type":
						// The text is cut from the original line, starting where the third word
						// begins after the path, so inner runs of spaces survive. Only trailing
						// whitespace is trimmed, and with no third word the field is cleared.
						Find(w[1]).GetComponent<InputField>().text = w.Length > 2 ? line.Substring(line.IndexOf(w[2], line.IndexOf(w[1]) + w[1].Length)).TrimEnd() : string.Empty;
						break;
					case "tile":
						// tile moves the mouse onto the tile's centre and then clicks the left
						// button; hover only moves it.
						Aim(int.Parse(w[1]));
						EngineHost.ClickMouse(0);
						break;
					case "hover":
						Aim(int.Parse(w[1]));
						break;
					case "key":
						EngineHost.PressKey(Key(w[1]));
						break;
					case "hold":
						Hold(Key(w[1]), true);
						// Presses the key or mouse button, lets the given seconds of frames pass,
						// then releases it. For example, "hold W 0.5" keeps W down for 15 frames.
						Wait(Num(w[2]));
						Hold(Key(w[1]), false);
						break;
					case "axis":
						// Every word between the command and the last is the axis name, rejoined
						// with single spaces, so names with spaces work; the last word is the
						// value.
						EngineHost.SetAxis(string.Join(" ", w, 1, w.Length - 2), Num(w[w.Length - 1]));
						break;
					case "wait":
						Wait(Num(w[1]));
						return true;
					case "focus":
						EngineHost.SendFocus(w[1] == "on");
						break;
					default:
						output.WriteLine("error: unknown command " + w[0]);
						return true;
				}
			}
			catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException || e is NullReferenceException)
			{
				// A missing word, an unparsable number or key, an unknown path or a missing
				// component is reported, and the program goes on. Other exceptions are not caught
				// here.
				output.WriteLine("error: " + line.Trim() + ": " + e.Message);
				return true;
			}
			Frames(1);
			return true;
		}

		/// <summary>
		/// Uses the invariant culture, so the decimal mark is '.' whatever the machine's locale.
		/// </summary>
		static float Num(string s)
		{
			return float.Parse(s, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Names match KeyCode members, ignoring case, for example "space" or "mouse0". An unknown
		/// name throws ArgumentException, which Execute reports.
		/// </summary>
		static KeyCode Key(string name)
		{
			return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
		}

		static void Hold(KeyCode key, bool held)
		{
			// Mouse0 to Mouse2 become button numbers 0 to 2 by their distance from Mouse0; every
			// other code goes to the keyboard.
			if (key >= KeyCode.Mouse0 && key <= KeyCode.Mouse2)
			{
				EngineHost.HoldMouse(key - KeyCode.Mouse0, held);
			}
			else
			{
				EngineHost.HoldKey(key, held);
			}
		}

		/// <summary>
		/// Paths are relative to the GUI root, with '/' between child names: the same form show
		/// prints, for example "Lobby/MainMenu/Play".
		/// </summary>
		static Transform Find(string path)
		{
			Transform t = BattlemassUI.Instance.transform.Find(path);
			if (t == null)
			{
				throw new ArgumentException("no such path");
			}
			return t;
		}

		/// <summary>
		/// A hidden object is refused first, and a button wins over a toggle. A toggle is flipped
		/// through isOn, so its value-changed listeners run.
		/// </summary>
		static void Click(Transform t)
		{
			Button b = t.GetComponent<Button>();
			Toggle g = t.GetComponent<Toggle>();
			if (!t.gameObject.activeInHierarchy)
			{
				throw new ArgumentException("not visible");
			}
			if (b != null && b.interactable)
			{
				b.onClick.Invoke();
			}
			else if (g != null && g.interactable)
			{
				g.isOn = !g.isOn;
			}
			else
			{
				throw new ArgumentException("not clickable");
			}
		}

		/// <summary>
		/// A slider takes a number. Anything else is treated as a toggle, where on, true or 1
		/// switch it on and every other word switches it off. An object with neither component
		/// throws NullReferenceException, which Execute reports.
		/// </summary>
		static void Set(Transform t, string value)
		{
			Slider s = t.GetComponent<Slider>();
			if (s != null)
			{
				s.value = Num(value);
			}
			else
			{
				t.GetComponent<Toggle>().isOn = value == "on" || value == "true" || value == "1";
			}
		}

		// The mouse goes where the tile's centre shows on screen.
		static void Aim(int tile)
		{
			EngineHost.MousePosition = Camera.main.WorldToScreenPoint(Map.Instance.tiles[tile].node.position);
		}

		static string F(float v)
		{
			return v.ToString("0.00", CultureInfo.InvariantCulture);
		}

		static string V(Vector3 v)
		{
			return "(" + F(v.x) + ", " + F(v.y) + ", " + F(v.z) + ")";
		}

		/// <summary>
		/// Characters from U+E000 to U+F8FF print as '*', and a newline prints as the two
		/// characters \n, so each text stays on one output line.
		/// </summary>
		static string Shown(string text)
		{
			return new string(text.Select(c => c >= '\ue000' && c <= '\uf8ff' ? '*' : c).ToArray()).Replace("\n", "\\n");
		}

		static string OnOff(bool on)
		{
			return on ? "on" : "off";
		}

		/// <summary>
		/// Output order is fixed: the visible UI tree first. The turn, units, highlights, markers
		/// and path follow only while a session with an active player and a map exist. Then come
		/// playing audio, effects, display settings and the camera.
		/// </summary>
		public void Show()
		{
			if (BattlemassUI.Instance != null)
			{
				ShowUI(BattlemassUI.Instance.transform, string.Empty);
			}
			GameSession s = GameSession.Instance;
			if (s != null && s.activePlayer != null && Map.Instance != null)
			{
				output.WriteLine("turn: " + s.turnNumber + " phase " + s.phase + " active " + Side(s.activePlayer) + " " + s.activePlayer.type);
				foreach (Map.Tile tile in Map.Instance.tiles)
				{
					// A tile can hold a land unit and an air unit; both are listed, land first.
					foreach (Unit u in new[] { tile.landUnit, tile.airUnit })
					{
						if (u != null)
						{
							ShowUnit(s, u, tile.idx);
						}
					}
				}
				foreach (Highlighter h in UnityEngine.Object.FindObjectsOfType<Highlighter>())
				{
					// Units print their highlight on their own line, so only other highlighted
					// objects are listed here, placed at their nearest tile.
					if (h.mode != HighlightMode.Off && h.GetComponent<Unit>() == null)
					{
						output.WriteLine("highlight: " + h.name + " tile " + NearestTile(h.transform.position) + " " + h.mode);
					}
				}
				output.WriteLine("markers:" + string.Concat(Map.Instance.tiles.Where(t => t.marker != null && t.marker.activeSelf).Select(t => " " + t.idx)));
				// The movement line is a private field of GameSession, read by reflection; each of
				// its points is mapped back to a tile index.
				VectorLine line = (VectorLine)typeof(GameSession).GetField("movementLine", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(s);
				output.WriteLine("path:" + (line == null ? string.Empty : string.Concat(line.points3.Select(p => " " + NearestTile(p)))));
			}
			foreach (AudioSource a in UnityEngine.Object.FindObjectsOfType<AudioSource>())
			{
				if (a.isPlaying)
				{
					output.WriteLine("audio: " + a.clip.name + " volume " + F(a.volume) + " mute " + OnOff(a.mute));
				}
			}
			foreach (ParticleSystem p in UnityEngine.Object.FindObjectsOfType<ParticleSystem>())
			{
				if (p.isPlaying)
				{
					output.WriteLine("fx: " + p.name + " at " + V(p.transform.position));
				}
			}
			Camera cam = Camera.main;
			Light light = UnityEngine.Object.FindObjectOfType<Light>();
			// Expects the main camera to carry the four effect components that BuildMap adds to
			// it.
			string effects = cam == null ? string.Empty :
				" ssao " + OnOff(cam.GetComponent<SSAOPro>().enabled) + " blur " + OnOff(cam.GetComponent<TiltShiftHdr>().enabled) +
				" colour " + OnOff(cam.GetComponent<ColorCorrectionCurves>().enabled) + " aa " + OnOff(cam.GetComponent<AntialiasingAsPostEffect>().enabled);
			output.WriteLine("display: " + Screen.width + "x" + Screen.height + " fullscreen " + OnOff(Screen.fullScreen) +
				" quality " + QualitySettings.names[QualitySettings.GetQualityLevel()] + " listener " + F(AudioListener.volume) +
				effects + (light == null ? string.Empty : " shadows " + light.shadows));
			if (cam != null)
			{
				output.WriteLine("camera: position " + V(cam.transform.position) + " rotation " + V(cam.transform.eulerAngles) + " fov " + F(cam.fieldOfView));
			}
			output.Flush();
		}

		/// <summary>
		/// Walks depth-first and skips an inactive object together with all its children. The root
		/// gets an empty path, so printed paths start at its children and can be passed back to
		/// click, set and type. One object can print several lines, one per UI component it has.
		/// </summary>
		void ShowUI(Transform t, string path)
		{
			if (!t.gameObject.activeInHierarchy)
			{
				return;
			}
			Text text = t.GetComponent<Text>();
			Button button = t.GetComponent<Button>();
			Toggle toggle = t.GetComponent<Toggle>();
			Slider slider = t.GetComponent<Slider>();
			InputField input = t.GetComponent<InputField>();
			if (text != null)
			{
				output.WriteLine("ui: " + path + " \"" + Shown(text.text) + "\"");
			}
			if (button != null)
			{
				output.WriteLine("button: " + path + (button.interactable ? string.Empty : " disabled"));
			}
			if (toggle != null)
			{
				output.WriteLine("toggle: " + path + " " + OnOff(toggle.isOn));
			}
			if (slider != null)
			{
				output.WriteLine("slider: " + path + " " + F(slider.value));
			}
			if (input != null)
			{
				output.WriteLine("input: " + path + " \"" + input.text + "\"");
			}
			// The scenes build every Flash object inactive, so a mark line appears only after the
			// game switches one on.
			if (t.name == "Flash")
			{
				output.WriteLine("mark: " + path);
			}
			for (int i = 0; i < t.childCount; i++)
			{
				Transform c = t.GetChild(i);
				ShowUI(c, path.Length == 0 ? c.name : path + "/" + c.name);
			}
		}

		void ShowUnit(GameSession s, Unit u, int tile)
		{
			// Health and moves print as current over full, for example 3/5. The Highlighter read
			// here is the one UnitFab adds to every unit.
			output.WriteLine("unit: " + Side(u.owner) + " " + u.name + " tile " + tile + " health " + u.currentHealth + "/" + u.health +
				" moves " + u.movesAvailable + "/" + u.moves + (s.selectedUnit == u ? " selected" : string.Empty) +
				" highlight " + u.GetComponent<Highlighter>().mode + " cargo " + (u.carriedUnit == null ? "-" : u.carriedUnit.name));
		}

		static string Side(Battlemass.Player p)
		{
			return p == null ? "none" : (p.isBlue ? "blue" : "red");
		}

		/// <summary>
		/// Compares squared horizontal distance only, ignoring height, and skips missing or invalid
		/// nodes. On a tie the earlier tile is kept, and the result is -1 when no tile qualifies.
		/// </summary>
		static int NearestTile(Vector3 p)
		{
			int best = -1;
			float d = float.MaxValue;
			foreach (Map.Tile t in Map.Instance.tiles)
			{
				if (t.node != null && t.node.IsValid)
				{
					Vector3 n = t.node.position;
					float e = (n.x - p.x) * (n.x - p.x) + (n.z - p.z) * (n.z - p.z);
					if (e < d)
					{
						d = e;
						best = t.idx;
					}
				}
			}
			return best;
		}
	}
}
