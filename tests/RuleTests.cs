/*
 * The rules the jobs rest on: board generation and its text form, the hex board's neighbours,
 * rings and distances, saved settings, and the small helpers in plyUtil and plyExtensions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Battlemass;
using MapNavKit;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Each test builds its own TestGame, so the static game state the tests read belongs to that
	/// game alone.
	/// </summary>
	public class RuleTests
	{
		/// <summary>
		/// Commands that start a hotseat match and then let one virtual second pass, so the first
		/// screen is settled.
		/// </summary>
		private static readonly string[] Hotseat = { "click Lobby/MainMenu/Play", "click Lobby/PlayMenu/Hotseat", "click Lobby/SessionSettings/Play", "wait 1" };

		// Tiles a and b touch when their centres lie one hex apart on the ground plane.
		private static bool Touch(MapNav nav, int a, int b)
		{
			// The height difference is zeroed so tiles at different heights still count; for a hex
			// with centre-to-corner size nodeSize, the next centre lies nodeSize·√3 away (about
			// 1.732 for size 1), within 0.01.
			Vector3 d = nav.grid[b].position - nav.grid[a].position;
			d.y = 0f;
			return Mathf.Abs(d.magnitude - nav.nodeSize * Mathf.Sqrt(3)) < 0.01f;
		}

		// Steps from one tile to every tile, walking only between touching tiles.
		private static int[] Steps(MapNav nav, int from)
		{
			// A breadth-first walk: -1 marks tiles not reached, whether invalid or cut off, and
			// each dequeued tile is checked against every tile on the grid.
			int[] steps = Enumerable.Repeat(-1, nav.grid.Length).ToArray();
			steps[from] = 0;
			Queue<int> open = new Queue<int>(new[] { from });
			while (open.Count > 0)
			{
				int a = open.Dequeue();
				for (int b = 0; b < nav.grid.Length; b++)
				{
					if (steps[b] < 0 && nav.grid[b].IsValid && Touch(nav, a, b))
					{
						steps[b] = steps[a] + 1;
						open.Enqueue(b);
					}
				}
			}
			return steps;
		}

		[Fact]
		public void BoardFollowsEverySessionChoice()
		{
			using TestGame game = new TestGame();
			SessionSettings s = GameGlobal.Instance.sessionSettings;
			s.matchOwner = true;
			// Every type with every height, each size three times, each with all three less-land
			// choices from the same seed: less land lowers the same board.
			for (int type = 0; type < 3; type++)
			{
				for (int height = 0; height < 3; height++)
				{
					// Each size comes from the sum of type and height: type 1 with height 2 gives
					// size 0, so over the nine pairs each size is used three times.
					int size = (type + height) % 3;
					int[] full = null;
					for (int less = 0; less < 3; less++)
					{
						s.mapSizeOpt = (Map.MapSize)size;
						s.mapTypeOpt = (Map.MapType)type;
						s.mapHeightOpt = (Map.MapHeight)height;
						s.lessLandOpt = (Map.LessLand)less;
						// The same seed for all three less-land passes makes them build the same
						// board, so the heights can be compared tile by tile.
						UnityEngine.Random.InitState(type * 3 + height);
						Application.LoadLevel("map");
						Map map = Map.Instance;
						int w = Map.MapIntSizes[size][0], r = w / 2;
						Assert.Equal(w * Map.MapIntSizes[size][1], map.tiles.Length);
						// A hex of radius r holds 3r(r+1)+1 tiles: r = 2 gives 19.
						Assert.Equal(3 * r * (r + 1) + 1, map.mapnav.grid.Count(n => n.IsValid));
						List<int> start = new List<int>();
						foreach (int idx in new[] { map.playerStartIdx_1, map.playerStartIdx_2 })
						{
							List<int> area = map.mapnav.NodeIndicesAround(idx, false, true);
							// Each start tile and its six neighbours must share the start tile's
							// height and have style 0.
							Assert.Equal(7, area.Count);
							Assert.All(area, t => Assert.Equal((map.tiles[idx].node.tileHeight, 0), (map.tiles[t].node.tileHeight, map.tiles[t].style)));
							start.AddRange(area);
						}
						int[] heights = map.tiles.Select(t => t.node.tileHeight).ToArray();
						Assert.All(heights, h => Assert.InRange(h, 0, Map.MapIntHeights[height]));
						// The first pass, with less set to 0, supplies the reference heights.
						full = full ?? heights;
						for (int i = 0; i < heights.Length; i++)
						{
							if (!start.Contains(i) && map.tiles[i].node.IsValid)
							{
								// Outside the start areas, less land lowers each valid tile by
								// that amount, never below zero: a tile at 2 with less 3 ends at
								// 0.
								Assert.Equal(Math.Max(0, full[i] - less), heights[i]);
								Assert.True(type != (int)Map.MapType.Flat || heights[i] == Math.Max(0, Map.MapIntHeights[height] - less));
							}
						}
					}
				}
			}
		}

		[Fact]
		public void MapTextRebuildsTheBoardAndRefusesBadData()
		{
			using TestGame game = new TestGame();
			SessionSettings s = GameGlobal.Instance.sessionSettings;
			s.matchOwner = true;
			s.mapSizeOpt = Map.MapSize.Medium;
			s.mapTypeOpt = Map.MapType.Peaks;
			s.mapHeightOpt = Map.MapHeight.High;
			// High prop and resource density make sure the board has props and specials, so the
			// round trip below covers them.
			s.propDensityOpt = Map.DensityOpt.High;
			s.resourceDensityOpt = Map.DensityOpt.High;
			Application.LoadLevel("map");
			var want = Map.Instance.tiles.Select(t => (t.node.IsValid, t.node.tileHeight, t.style, t.prop != null, t.special != null, t.node.localPosition)).ToArray();
			Assert.Contains(want, t => t.Item4);
			Assert.Contains(want, t => t.Item5);
			// At least one valid tile must sit at height 0.
			Assert.Contains(want, t => t.Item2 == 0 && t.Item1);

			// The second load is built from the encoded text in mapData and has to match the
			// generated board on every tile.
			s.matchOwner = false;
			string text = Map.Instance.EncodeMapData();
			s.mapData = text;
			Application.LoadLevel("map");
			Map map = Map.Instance;
			Assert.Equal(want, map.tiles.Select(t => (t.node.IsValid, t.node.tileHeight, t.style, t.prop != null, t.special != null, t.node.localPosition)).ToArray());

			string sep = ((char)31).ToString();
			// The head runs up to and including character 29; records are split by character 30
			// and fields by character 31.
			string head = text.Substring(0, text.IndexOf((char)29) + 1);
			string[] records = text.Substring(head.Length).Split((char)30);
			int first = Array.IndexOf(records, records.First(x => x != "*"));
			// Rebuilds the text with only the first record that is not "*" replaced.
			Func<string, string> withFirst = rec => head + string.Join((char)30, records.Take(first).Append(rec).Concat(records.Skip(first + 1)));
			// Two texts with a different first character and two with a malformed record; each
			// must be refused with FormatException.
			string[] bad = { "3" + text.Substring(1), "2" + text.Substring(1), withFirst("1" + sep + "12" + sep + "0" + sep + "0"), withFirst("1" + sep + "2") };
			foreach (string data in bad)
			{
				Assert.Throws<FormatException>(() => map.CreateMap(data));
			}
		}

		[Fact]
		public void NeighboursRingsAndDistanceFollowTheTiles()
		{
			using TestGame game = new TestGame();
			string screen = game.Run(Hotseat);
			MapNav nav = Map.Instance.mapnav;
			float step = nav.nodeSize * Mathf.Sqrt(3);
			for (int a = 0; a < nav.grid.Length; a++)
			{
				if (!nav.grid[a].IsValid)
				{
					continue;
				}
				// Always six slots, with negative entries for sides that have no tile.
				List<int> slots = nav.NodeIndicesAround(a, true, false);
				Assert.Equal(6, slots.Count);
				Assert.Equal(Enumerable.Range(0, nav.grid.Length).Count(b => nav.grid[b].IsValid && Touch(nav, a, b)), slots.Count(n => n >= 0));
				for (int i = 0; i < 6; i++)
				{
					if (slots[i] >= 0)
					{
						Vector3 d = nav.grid[slots[i]].position - nav.grid[a].position;
						d.y = 0f;
						// Slot i must lie one step away in the direction of TileAngles[i], turned
						// about the vertical axis from forward.
						Assert.True((d - Quaternion.Euler(0f, Map.TileAngles[i], 0f) * Vector3.forward * step).magnitude < 0.01f, "tile " + a + " neighbour " + i);
					}
				}
				// Without the slot gaps, the list is the tile itself followed by its neighbours in
				// slot order.
				Assert.Equal(new[] { a }.Concat(slots.Where(n => n >= 0)), nav.NodeIndicesAround(a, false, true));
			}

			int centre = nav.NodeIdx(0, 0);
			int[] steps = Steps(nav, centre);
			Assert.All(Enumerable.Range(0, nav.grid.Length).Where(b => nav.grid[b].IsValid), b => Assert.Equal(steps[b], nav.Distance(centre, b)));
			List<int> ring = nav.NodeIndicesAround(centre, 3, false, null);
			// Rings 1 to 3 around the centre hold 6, 12 and 18 tiles: 36 in all.
			Assert.Equal(36, ring.Count);
			Assert.Equal(Enumerable.Range(0, steps.Length).Where(b => steps[b] >= 1 && steps[b] <= 3), ring.OrderBy(b => b));

			// The match opens in the harvest phase with the blue base selected: its marked tiles
			// are the harvestable ones up to three steps away.
			int baseIdx = Map.Instance.playerStartIdx_1;
			Assert.Contains("unit: blue Base Player 1 tile " + baseIdx + " ", screen);
			steps = Steps(nav, baseIdx);
			IEnumerable<int> marked = screen.Split('\n').Single(l => l.StartsWith("markers:")).Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1).Select(int.Parse);
			// Harvestable means one to three steps away, above height 0 and of style 2 or more.
			List<int> harvestable = Enumerable.Range(0, steps.Length).Where(b => steps[b] >= 1 && steps[b] <= 3 && nav.grid[b].tileHeight > 0 && Map.Instance.tiles[b].style >= 2).ToList();
			// At least one such tile must lie at the full three steps, so the range's outer edge
			// is checked.
			Assert.Contains(harvestable, b => steps[b] == 3);
			Assert.Equal(harvestable, marked.OrderBy(b => b));
		}

		[Fact]
		public void SavedSettingsComeBackAtTheNextStart()
		{
			string folder;
			using (TestGame first = new TestGame())
			{
				// The folder is kept so later games load the same preferences file.
				folder = first.Folder;
				first.Run("wait 0.1");
				GameSettings g = GameGlobal.Instance.gameSettings;
				g.fastMove = g.fastCombat = g.colour = true;
				g.resFullscreen = g.aa = g.ssao = g.blur = g.shadows = false;
				g.soundGlobal = 0.3f;
				g.musicVolume = 0.2f;
				g.fxVolume = 0.4f;
				g.quality = 2;
				g.resWidth = 1280;
				g.resHeight = 720;
				GameGlobal.Instance.SaveSettings();
			}
			using (TestGame second = new TestGame(2, folder))
			{
				// The display line must reflect the saved resolution, fullscreen off and the
				// listener value of 0.30.
				Assert.Contains("display: 1280x720 fullscreen off quality Simple listener 0.30", second.Run("wait 0.1"));
				GameSettings g = GameGlobal.Instance.gameSettings;
				Assert.Equal((true, true, true, false, false, false, false, false), (g.fastMove, g.fastCombat, g.colour, g.resFullscreen, g.aa, g.ssao, g.blur, g.shadows));
				Assert.Equal((0.3f, 0.2f, 0.4f, 2, 1280, 720), (g.soundGlobal, g.musicVolume, g.fxVolume, g.quality, g.resWidth, g.resHeight));

				foreach (int quality in new[] { 6, -1 })
				{
					g.quality = quality;
					GameGlobal.Instance.SaveSettings();
					// Both 6 and -1 end at quality 5 in the settings and in QualitySettings.
					Assert.Equal((5, 5), (g.quality, QualitySettings.GetQualityLevel()));
					g.quality = 2;
					GameGlobal.Instance.SaveSettings();
					Assert.Equal(2, QualitySettings.GetQualityLevel());
				}
				// Deleting two keys shows, in the third game, which values fall back to defaults
				// and which stay saved.
				PlayerPrefs.DeleteKey("snd.m");
				PlayerPrefs.DeleteKey("gfx.aa");
				PlayerPrefs.Save();
			}
			// A key never saved keeps the default the field starts with.
			using (TestGame third = new TestGame(3, folder))
			{
				third.Run("wait 0.1");
				GameSettings g = GameGlobal.Instance.gameSettings;
				// The two deleted keys return to 0.7 and true; soundGlobal and ssao keep their
				// saved 0.3 and false.
				Assert.Equal((0.7f, true, 0.3f, false), (g.musicVolume, g.aa, g.soundGlobal, g.ssao));
			}
		}

		[Theory]
		[InlineData(370f, -80f, 80f, 10f)]
		[InlineData(-400f, -80f, 80f, -40f)]
		[InlineData(730f, -720f, 720f, 370f)]
		[InlineData(360f, 0f, 720f, 360f)]
		[InlineData(100f, -80f, 80f, 80f)]
		public void ClampAngleWrapsOneTurnThenClamps(float angle, float min, float max, float want)
		{
			// Cases: 370 becomes 10 after one turn; -400 becomes -40; 730 becomes 370 within ±720;
			// 360 stays inside 0..720; 100 is clamped to 80.
			Assert.Equal(want, plyUtil.ClampAngle(angle, min, max));
		}

		[Fact]
		public void ColourHexRoundsEachChannelOnce()
		{
			// 0.5 × 255 = 127.5, which rounds to 128, or 80 in hex.
			Assert.Equal("80FF00", new Color(0.5f, 1f, 0f).RGBToHex());
		}

		[Fact]
		public void HostFileOverridesTheAddressOnlyWithAFirstLine()
		{
			// The path is saved here and restored in finally, so later tests see the original
			// DataPath.
			string dataPath = EngineHost.DataPath;
			EngineHost.DataPath = Directory.CreateTempSubdirectory("battlemass").FullName;
			try
			{
				// With no hosts file, the given fallback comes back.
				Assert.Equal("203.0.113.10", plyUtil.ReadHostFile("203.0.113.10"));
				string hosts = Path.Combine(EngineHost.DataPath, "StreamingAssets", "hosts.txt");
				Directory.CreateDirectory(Path.GetDirectoryName(hosts));
				File.WriteAllText(hosts, "10.0.0.5\n10.0.0.6\n");
				// Only the first line of the file is used.
				Assert.Equal("10.0.0.5", plyUtil.ReadHostFile("203.0.113.10"));
				File.WriteAllText(hosts, "\n10.0.0.6\n");
				// An empty first line falls back to the given address even though a second line
				// follows.
				Assert.Equal("203.0.113.10", plyUtil.ReadHostFile("203.0.113.10"));
			}
			finally
			{
				Directory.Delete(EngineHost.DataPath, true);
				EngineHost.DataPath = dataPath;
			}
		}
	}
}
