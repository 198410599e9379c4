/*
 * Matches played as a player plays them (hotseat, single player, carrier), then the rules those
 * matches rest on: move range and paths, attack reach, build and harvest markers.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Battlemass;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Each test builds its own TestGame, disposed at its end, and reaches GameSession.Instance and
	/// Map.Instance directly to place units, change tiles or set the phase between script runs.
	/// </summary>
	public class MatchTests
	{
		// Runs the lines; returns the screen, unit names without their idents (the ident count
		// runs on from match to match).
		static string Play(TestGame game, params string[] lines)
		{
			// For example, "Blue Slug() 12" becomes "Blue Slug()", so expected unit lines stay the
			// same however many units came before.
			return Regex.Replace(game.Run(lines), @"\(\) \d+", "()");
		}

		static string Start(TestGame game, string mode)
		{
			// Starts a match in the given PlayMenu mode, Hotseat or Single here, with the default
			// session settings and one second to set up.
			return Play(game, "click Lobby/MainMenu/Play", "click Lobby/PlayMenu/" + mode, "click Lobby/SessionSettings/Play", "wait 1");
		}

		static void Place(Battlemass.Player p, int tile, int fab)
		{
			GameSession s = GameSession.Instance;
			// The player's colour picks the blue or the red prefab list, and fab indexes into it.
			p.PlaceUnit(Map.Instance.tiles[tile], (p.isBlue ? s.blueUnitFabs : s.redUnitFabs)[fab], Quaternion.identity);
		}

		static int[] Markers(string screen)
		{
			// First throws when the screen has no markers line. Substring(8) drops "markers:" and
			// empty entries are skipped, so "markers: 167 168" gives [167, 168] and a bare
			// "markers:" gives an empty array.
			string line = screen.Split('\n').First(l => l.StartsWith("markers:"));
			return line.Substring(8).Split(' ', System.StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
		}

		// The tutorial scene's board: flat, every tile at height 1 and style 2, a resource on 69 =
		// (3, -6), bases on 186 = (6, 0) and 174, a blue harvester on 67 = (1, -6), a blue scout on
		// 196 and a red ant on 216; the session leaves the board to the test. T(x, y) names a tile
		// by its axial place.
		static TestGame Board()
		{
			// The caller owns the game and disposes it; the half-second wait lets the tutorial set
			// up its board before the test edits it.
			TestGame game = new TestGame();
			Play(game, "click Lobby/MainMenu/Tutorial", "wait 0.5");
			return game;
		}

		static int T(int x, int y)
		{
			return Map.Instance.mapnav.NodeIdx(x, y);
		}

		static void Height(int tile, int h)
		{
			Map.Instance.tiles[tile].node.tileHeight = h;
		}

		[Fact]
		public void HotseatCombatMovesAlongShownPathAndAttacks()
		{
			using TestGame game = new TestGame();
			Start(game, "Hotseat");
			GameSession s = GameSession.Instance;
			// The ring around the blue base (186) is flat; 168 -> 167 -> 185 goes round the base.
			Place(s.player1, 168, 1);
			Place(s.player2, 204, 1);
			// The phase is set directly, skipping harvest and build.
			s.SetPhase(Phase.Combat);
			string screen = Play(game, "tile 168", "hover 185");
			Assert.Contains("turn: 1 phase Combat active blue Local", screen);
			Assert.Contains("unit: blue Blue Slug() tile 168 health 4/4 moves 2/2 selected highlight Constant", screen);
			// 185 is within the slug's two moves; 204, held by the red slug, is not a move target.
			Assert.Contains(185, Markers(screen));
			Assert.DoesNotContain(204, Markers(screen));
			Assert.Contains("path: 168 167 185\n", screen);
			// The move uses both moves; hovering over the enemy within reach shows it Flashing.
			screen = Play(game, "tile 185", "wait 3", "hover 204");
			Assert.Contains("unit: blue Blue Slug() tile 185 health 4/4 moves 0/2 selected highlight Constant", screen);
			Assert.Contains("unit: red Red Slug() tile 204 health 4/4 moves 2/2 highlight Flashing", screen);
			// The slug's weapon does 1 damage, taking the red slug from 4/4 to 3/4, and the red
			// highlight goes Off.
			screen = Play(game, "tile 204", "wait 3");
			Assert.Contains("unit: red Red Slug() tile 204 health 3/4 moves 2/2 highlight Off", screen);
		}

		[Fact]
		public void EachWeaponsAttackEndsInDamage()
		{
			// Slug, Scout, Ant, Tank and Artillery carry the five weapons (damage 1, 2, 2, 3, 3);
			// 167 is next to 168 and 204 two steps from it, all on the flat ring round the blue base.
			foreach ((int fab, int target, int health) in new[] { (1, 167, 7), (2, 204, 6), (3, 167, 6), (4, 204, 5), (5, 204, 5) })
			{
				using TestGame game = new TestGame();
				Start(game, "Hotseat");
				GameSession s = GameSession.Instance;
				Place(s.player1, 168, fab);
				Place(s.player2, target, 4);
				s.SetPhase(Phase.Combat);
				string screen = Play(game, "tile 168", "tile " + target, "wait 3");
				Assert.Contains("unit: red Red Tank() tile " + target + " health " + health + "/8", screen);
			}
		}

		[Fact]
		public void HotseatHarvestBuildAndNextTurn()
		{
			using TestGame game = new TestGame();
			string screen = Start(game, "Hotseat");
			Assert.Contains("turn: 1 phase Harvest active blue Local", screen);
			Assert.Contains("unit: red Base Player 2 tile 174 health 10/10", screen);
			Assert.Contains("unit: blue Base Player 1 tile 186 health 10/10 moves 0/0 selected", screen);
			Assert.Contains(129, Markers(screen));
			// Harvesting 129 raises edon to 6 and moves the phase on to Build.
			screen = Play(game, "tile 129", "wait 1");
			Assert.Contains("ui: HUD/EdonNfo/Value \"6\"", screen);
			Assert.Contains("turn: 1 phase Build active blue Local", screen);
			screen = Play(game, "click HUD/UnitNfo/ActionButton", "click HUD/BuildMenu/Panel/Units/Button1");
			Assert.Contains("ui: HUD/BuildMenu/Panel/Info/Name \"Blue Slug\"", screen);
			screen = Play(game, "click HUD/BuildMenu/Panel/Info/Button_Build");
			// The six tiles round the blue base on 186, in ascending order.
			Assert.Equal(new[] { 167, 168, 185, 187, 204, 205 }, Markers(screen));
			screen = Play(game, "tile 187");
			// The slug costs 2 edon, taking it from 6 to 4.
			Assert.Contains("ui: HUD/EdonNfo/Value \"4\"", screen);
			Assert.Contains("unit: blue Blue Slug() tile 187 health 4/4 moves 2/2", screen);
			screen = Play(game, "click HUD/TurnNfo/Build/Button");
			// Ending the build phase passes the turn: turn 2 opens in Combat for red.
			Assert.Contains("turn: 2 phase Combat active red Local", screen);
		}

		[Fact]
		public void HotseatVictoryThenBackToLobby()
		{
			using TestGame game = new TestGame();
			Start(game, "Hotseat");
			GameSession s = GameSession.Instance;
			// A tank next to the red base (174), which is down to its last point.
			s.player2.mainBuilding.TakeDamage(9);
			Place(s.player1, 175, 4);
			s.SetPhase(Phase.Combat);
			// The base is gone after the shot; the match ends when its explosion is over, 2 s later.
			string screen = Play(game, "tile 175", "tile 174", "wait 1.5");
			Assert.DoesNotContain("unit: red Base", screen);
			Assert.DoesNotContain("Message/Bar", screen);
			Assert.Contains("ui: Message/Bar/Text \"Blue Player won this match.\"", Play(game, "wait 1.5"));
			screen = Play(game, "click Message/Button_1", "wait 1");
			Assert.Contains("button: Lobby/PlayMenu/Hotseat", screen);
			Assert.DoesNotContain("turn:", screen);
		}

		[Fact]
		public void SinglePlayerAITakesWholeTurn()
		{
			using TestGame game = new TestGame();
			Start(game, "Single");
			// Blue ends harvest and build at once; red is run by the AI and has no units yet
			// beyond its base.
			string screen = Play(game, "click HUD/TurnNfo/Harvest/Button", "click HUD/TurnNfo/Build/Button");
			Assert.Contains("turn: 2 phase Combat active red AI", screen);
			Assert.DoesNotContain("unit: red Red", screen);
			// Ten seconds cover the AI's whole turn: play is back with blue in turn 3 and red has
			// built a harvester.
			screen = Play(game, "wait 10");
			Assert.Contains("turn: 3 phase Harvest active blue Local", screen);
			Assert.Contains("unit: red Red Harvester", screen);
		}

		[Fact]
		public void CarrierPicksUpMovesAndDrops()
		{
			using TestGame game = new TestGame();
			Start(game, "Hotseat");
			GameSession s = GameSession.Instance;
			Place(s.player1, 168, 1);
			// Fab 6, the carrier, shares tile 168 with the slug, one in the air place and one in
			// the land place.
			Place(s.player1, 168, 6);
			s.SetPhase(Phase.Combat);
			// Next unit selects the carrier, and with a unit under it the action button offers
			// Pickup.
			string screen = Play(game, "click HUD/UnitNfo/Button_nextUnit");
			Assert.Contains("unit: blue Blue Carrier() tile 168 health 5/5 moves 4/4 selected highlight Constant cargo -", screen);
			Assert.Contains("ui: HUD/UnitNfo/ActionButton/Text \"Pickup\"", screen);
			// Pickup costs one move (4 to 3) and takes the slug off the board into the cargo.
			screen = Play(game, "click HUD/UnitNfo/ActionButton", "wait 1");
			Assert.Contains("unit: blue Blue Carrier() tile 168 health 5/5 moves 3/4 selected highlight Constant cargo Blue Slug()", screen);
			Assert.DoesNotContain("unit: blue Blue Slug", screen);
			// The trip to 185 costs two more moves, leaving 1/4, and the button turns to Drop.
			screen = Play(game, "tile 185", "wait 3");
			Assert.Contains("unit: blue Blue Carrier() tile 185 health 5/5 moves 1/4 selected", screen);
			Assert.Contains("ui: HUD/UnitNfo/ActionButton/Text \"Drop\"", screen);
			// Dropping puts the slug back with full moves and selected, and it uses the carrier's
			// last move.
			screen = Play(game, "click HUD/UnitNfo/ActionButton", "wait 1");
			Assert.Contains("unit: blue Blue Slug() tile 185 health 4/4 moves 2/2 selected", screen);
			Assert.Contains("unit: blue Blue Carrier() tile 185 health 5/5 moves 0/4 highlight Off cargo -", screen);
		}

		[Fact]
		public void MoveRangeFollowsHeightStepsPropsAndOccupants()
		{
			using TestGame game = Board();
			Map map = Map.Instance;
			// Heights round the centre (0, -3) on a board of height 1: (1, -3) is one step up, (1,
			// -4) two, (0, -4) three and (-1, -3) four.
			int c = T(0, -3);
			Height(T(1, -3), 2);
			Height(T(1, -4), 3);
			Height(T(0, -4), 4);
			Height(T(-1, -3), 5);
			// A red slug holds (-1, -2) on the ground and a red carrier (fab 6) holds (0, -2) in
			// the air.
			Place(GameSession.Instance.player2, T(-1, -2), 1);
			Place(GameSession.Instance.player2, T(0, -2), 6);
			// With the flag false, as for a ground unit, only the one-step climb and the tile
			// under the carrier are reachable among the six neighbours. With the flag true, climbs
			// of up to three steps and the slug's tile are open, but the four-step climb and the
			// carrier's tile are not.
			Assert.Equal(new[] { T(1, -3), T(0, -2) }.OrderBy(i => i), map.GetValidMoveTilesRecursive(c, 1, false).OrderBy(i => i));
			Assert.Equal(new[] { T(1, -3), T(1, -4), T(0, -4), T(-1, -2) }.OrderBy(i => i), map.GetValidMoveTilesRecursive(c, 1, true).OrderBy(i => i));
			// The resource on 69 = (3, -6) costs a ground unit both its moves; (4, -7) lies only beyond it.
			List<int> ground = map.GetValidMoveTilesRecursive(T(2, -5), 2, false);
			Assert.Contains(69, ground);
			Assert.Contains(T(3, -7), ground);
			Assert.DoesNotContain(T(4, -7), ground);
			// With the flag true the resource no longer stops the unit, so (4, -7) is reached.
			Assert.Contains(T(4, -7), map.GetValidMoveTilesRecursive(T(2, -5), 2, true));
		}

		[Fact]
		public void PathGoesAroundPropsAndBlocksAndIsEmptyWhenUnreachable()
		{
			using TestGame game = Board();
			Map map = Map.Instance;
			// From (2, -6) to (4, -7): through the resource on 69 = (3, -6) or the bare (3, -7).
			Assert.Equal(new[] { T(3, -7), T(4, -7) }, map.GetPath(T(2, -6), T(4, -7), false, null, false, null));
			Place(GameSession.Instance.player2, T(1, -3), 1);
			// With a red slug on (1, -3) the ground path detours: it has three tiles, none of them
			// the occupied one, and ends on the target.
			List<int> ground = map.GetPath(T(0, -3), T(2, -3), false, null, false, null);
			Assert.Equal(3, ground.Count);
			Assert.DoesNotContain(T(1, -3), ground);
			Assert.Equal(T(2, -3), ground[2]);
			// With the flag true the occupied tile is passed straight through.
			Assert.Equal(new[] { T(1, -3), T(2, -3) }, map.GetPath(T(0, -3), T(2, -3), true, null, false, null));
			Height(T(0, -1), 3);
			// (0, -1) raised to 3 stands two steps above all its neighbours, so no ground path
			// reaches it; with the flag true the straight path does.
			Assert.Empty(map.GetPath(T(0, -3), T(0, -1), false, null, false, null));
			Assert.Equal(new[] { T(0, -2), T(0, -1) }, map.GetPath(T(0, -3), T(0, -1), true, null, false, null));
		}

		[Fact]
		public void AttackNeedsRangeHeightAndAnOpponent()
		{
			using TestGame game = Board();
			GameSession s = GameSession.Instance;
			Height(T(3, -3), 3);
			Height(T(0, -1), 4);
			// Artillery: range 2-3, height variance 2; carriers: range 1, variance 1.
			Place(s.player1, T(0, -3), 5);
			Place(s.player1, T(-2, -4), 6);
			Place(s.player1, T(-2, -1), 1);
			// Red slugs one, two, three and four tiles away along the row, one two tiles away but
			// raised to 4, and a red carrier on (-2, -3).
			int[] reds = { T(1, -3), T(2, -3), T(3, -3), T(4, -3), T(0, -1), T(-2, -3) };
			foreach (int t in reds)
			{
				Place(s.player2, t, t == T(-2, -3) ? 6 : 1);
			}
			Map.Tile[] tiles = Map.Instance.tiles;
			Unit artillery = tiles[T(0, -3)].landUnit;
			Unit[] targets = reds.Select(t => tiles[t].airUnit ?? tiles[t].landUnit).ToArray();
			// Distance 1 is under the artillery's minimum range and 4 is over its maximum. (3, -3)
			// at height 3 lies within the variance of 2 above height 1, while (0, -1) at height 4
			// does not. The carrier is expected to be out of the artillery's reach.
			Assert.Equal(new[] { false, true, true, false, false, false }, targets.Select(artillery.CanAttackTarget));
			// A unit of its own side is not a target.
			Assert.False(artillery.CanAttackTarget(tiles[T(-2, -1)].landUnit));
			// The blue carrier one tile from the red carrier can hit it.
			Assert.True(tiles[T(-2, -4)].airUnit.CanAttackTarget(targets[5]));
		}

		[Fact]
		public void BuildAndHarvestMarkersFollowTheirRules()
		{
			using TestGame game = Board();
			GameSession s = GameSession.Instance;
			Map map = Map.Instance;
			Place(s.player1, 185, 1);
			map.ChangeTileStyle(map.tiles[205], 1);
			Height(187, 0);
			s.SetSelectedBuildUnit(1);
			// Build markers for unit 1 ring the base but skip 185, where the blue slug stands; 205
			// and 187 stay despite their changed style and height.
			Assert.Equal(new[] { 167, 168, 187, 204, 205 }, Markers(game.Run()));
			s.ClearSelectedBuildUnit();
			// Harvesters: within 5 of the base (6, 0) or of the harvester on 67 = (1, -6).
			s.SetSelectedBuildUnit(0);
			int[] markers = Markers(game.Run());
			// From (6, 0), (1, 0) is five tiles away and (0, 0) six; (1, -1) is six from the base
			// but five from the harvester on 67. The occupied 185 and the style-1 tile 205 get no
			// harvester marker.
			Assert.Contains(T(1, 0), markers);
			Assert.DoesNotContain(T(0, 0), markers);
			Assert.Contains(T(1, -1), markers);
			Assert.DoesNotContain(185, markers);
			Assert.DoesNotContain(205, markers);
			s.ClearSelectedBuildUnit();
			s.SetPhase(Phase.Harvest);
			s.SetSelectedUnit(s.player1.mainBuilding);
			markers = Markers(game.Run());
			// Harvest markers with the base selected: (3, 0), three from the base, is in and (2,
			// 0), at four, is out. 185 stays in despite the slug, while 187 at height 0 and 205 at
			// style 1 are out.
			Assert.Contains(T(3, 0), markers);
			Assert.DoesNotContain(T(2, 0), markers);
			Assert.Contains(185, markers);
			Assert.DoesNotContain(187, markers);
			Assert.DoesNotContain(205, markers);
		}
	}
}
