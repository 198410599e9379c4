/*
 * Builds a hex-tile battle map on a MapNav grid and answers movement and path queries over it.
 * Awake picks the source: a non-owning session player decodes the string stored in the session
 * settings, the match owner copies the session's options and generates a fresh map, and an object
 * that already has children keeps its serialized tiles. Generation runs CreateGrid, optional
 * smoothing and lowering, then PlaceTiles, PlaceProps and PlaceExtraResources; EncodeMapData
 * writes the format that CreateMap(string) reads back. The tiles array parallels mapnav.grid index
 * for index. Ramps depend on neighbour heights, so they are rebuilt whenever a height changes.
 * NeighbourMoveTileValid is the single step rule shared by GetValidMoveTilesRecursive,
 * NeighbourMoveTiles and GetPath.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MapNavKit;

using DG.Tweening;

namespace Battlemass 
{
	public class Map : MonoBehaviour {
		/// <summary>
		/// Prefab instantiated for every resource ("special") a tile carries, both when generating
		/// and when decoding.
		/// </summary>
		public GameObject resourceFab;

		public enum MapSize {
			Small,
			Medium,
			Large
		};
		/// <summary>
		/// Cast to int to index MapIntSizes and floorFabs, so Small is 19x19, Medium 29x29 and
		/// Large 39x39.
		/// </summary>
		public MapSize mapSizeOpt;

		public enum MapType
		{
			Flat,
			Smooth,
			Peaks
		}
		/// <summary>
		/// Flat gives MapNav flat node heights and the others give Round; only Smooth also runs
		/// SmoothOut.
		/// </summary>
		public MapType mapTypeOpt = MapType.Smooth;

		public enum MapHeight
		{
			Low,
			Medium,
			High
		}
		/// <summary>
		/// Indexes MapIntHeights to set maxNodeHeight (3, 5 or 7); decoded maps ignore it and
		/// always use the High value.
		/// </summary>
		public MapHeight mapHeightOpt = MapHeight.Medium;

		public enum DensityOpt
		{
			None,
			Some,
			Normal,
			High
		}
		/// <summary>
		/// Divides the tile count into a number of placement attempts, not placed props: High /2,
		/// Normal /3, Some /4.
		/// </summary>
		public DensityOpt propDensityOpt = DensityOpt.Normal;
		/// <summary>
		/// Attempts for resources: High /7, Normal /16, Some /23 of the tile count.
		/// </summary>
		public DensityOpt resourceDensityOpt = DensityOpt.Normal;
		
		public enum LessLand
		{
			No,
			x1,
			x2
		}
		/// <summary>
		/// x1 and x2 lower the whole generated grid by one or two height steps after any smoothing.
		/// </summary>
		public LessLand lessLandOpt;

		[HideInInspector]
		public MapNav mapnav; 

		public GameObject[] blueUnitFabs = new GameObject[0];
		public GameObject[] redUnitFabs = new GameObject[0];

		/// <summary>
		/// Indexed by the map size, one floor prefab per size.
		/// </summary>
		public GameObject[] floorFabs = new GameObject[3];
		/// <summary>
		/// Indexed by Tile.style; CreateTileRamps takes the ramp from rampFabs at the same style
		/// index.
		/// </summary>
		public GameObject[] tileFabs = new GameObject[0];
		public GameObject[] rampFabs = new GameObject[0];
		public GameObject[] propFabs = new GameObject[0];

		/// <summary>
		/// Six yaw angles 60 degrees apart; CreateTileGO picks one at random and ramp i uses
		/// TileAngles[i], keeping meshes aligned to the hex.
		/// </summary>
		public static float[] TileAngles = new float[] { 0, 300, 240, 180, 120, 60 };
		public static int[][] MapIntSizes = new int[][] { new int[] { 19, 19 }, new int[] { 29, 29 }, new int[] { 39, 39 } };
		public static int[] MapIntHeights = new int[] { 3, 5, 7 };

		/// <summary>
		/// Small lift that places props, resources and units on the tile surface instead of at the
		/// node centre.
		/// </summary>
		public Vector3 tileTopOffs = new Vector3(0, 0.031f, 0);
		public Vector3 tileAboveOffs = new Vector3(0, 0.07f, 0);

		[System.Serializable]
		public class Tile {
			public int idx = -1;
			public int style = -1;
			public GameObject go;
			public GameObject prop;
			public GameObject special;
			[NonSerialized]
			public MapNavNode node;
			[NonSerialized]
			public TileObject obj; 
			[NonSerialized]
			public Unit landUnit;
			[NonSerialized]
			public Unit airUnit;
			[NonSerialized]
			public GameObject marker;

			/// <summary>
			/// Entering a tile with a prop or resource costs 2, otherwise 1; GetPath applies this
			/// to flyers too, while GetValidMoveTilesRecursive charges the 2 only to ground units.
			/// </summary>
			public int MoveCost() {
				return (prop != null || special != null ? 2 : 1);
			}
		}

		public Tile[] tiles = new Tile[0];

		[HideInInspector]
		public int playerStartIdx_1 = -1;
		[HideInInspector]
		public int playerStartIdx_2 = -1;

		public static Map Instance { get; private set; }

		/// <summary>
		/// Instance is set before building so other components can reach the map during
		/// construction.
		/// </summary>
		protected void Awake() {
			Instance = this;

			// Building happens only with a session present and no child tiles under this object;
			// otherwise the serialized tiles are used as they are.
			if(GameGlobal.Instance != null && gameObject.transform.childCount == 0) {
				if(!GameGlobal.Instance.sessionSettings.matchOwner) {
					CreateMap(GameGlobal.Instance.sessionSettings.mapData);
					// The string is cleared once decoded so it is not applied again.
					GameGlobal.Instance.sessionSettings.mapData = null;
				} else {
					mapSizeOpt = GameGlobal.Instance.sessionSettings.mapSizeOpt;
					mapHeightOpt = GameGlobal.Instance.sessionSettings.mapHeightOpt;
					mapTypeOpt = GameGlobal.Instance.sessionSettings.mapTypeOpt;
					lessLandOpt = GameGlobal.Instance.sessionSettings.lessLandOpt;
					propDensityOpt = GameGlobal.Instance.sessionSettings.propDensityOpt;
					resourceDensityOpt = GameGlobal.Instance.sessionSettings.resourceDensityOpt;
					CreateMap();
				}
			}

			// Runs for every build path because node and obj are not serialized; mapnav.grid must
			// hold at least tiles.Length nodes.
			for(int i = 0; i < tiles.Length; i++) {
				tiles[i].node = mapnav.grid[i];
				tiles[i].obj = (tiles[i].go == null ? null : tiles[i].go.GetComponent<TileObject>());
			}
		}

		protected void Start () {
			if(CameraController.Instance != null) {
				// Camera bounds are half the map dimensions, e.g. Medium gives 29 / 2 = 14.5 on
				// each axis.
				CameraController.Instance.xLimit = MapIntSizes[(int)mapSizeOpt][0] / 2f;
				CameraController.Instance.zLimit = MapIntSizes[(int)mapSizeOpt][1] / 2f;
			}
		}

		// Update
		protected void Update () {
		}

		/// <summary>
		/// The fields are not cleared here; they rely on Unity's destroyed objects comparing equal
		/// to null afterwards.
		/// </summary>
		public void DestroyProp(int tileId) {
			if(tiles[tileId].prop != null) {
				Destroy(tiles[tileId].prop);
			}
			if(tiles[tileId].special != null) {
				Destroy(tiles[tileId].special);
			}
		}

		public void HarvestFX(Tile tile) {
			// Lowering runs first so the resource is repositioned before being destroyed, and the
			// effects play at the new node position.
			LowerTile(tile);
			GameSession.fxHandler.StartHarvestEffect(tile.node.position);
			if(tile.special != null) {
				Destroy(tile.special);
				GameSession.fxHandler.StartSpecialExplosion(tile.node.position);
			}
		}

		/// <summary>
		/// Ground-level tiles are skipped because CreateTileGO would force their style back to -1
		/// anyway.
		/// </summary>
		public void ChangeTileStyle(Tile tile, int styleId) {
			if(tile.style == styleId) {
				return;
			}
			if(tile.node.tileHeight == 0) {
				return;
			}
			
			// Destroying the old object also removes its ramps, which are its children, so ramps
			// are rebuilt after the new object.
			Destroy(tile.go);
			tile.style = styleId;
			CreateTileGO(tile.node.idx);
			
			CreateTileRamps(tile.node.idx);
		}

		/// <summary>
		/// Drops the tile one height step and rebuilds it and its neighbours' ramps, then moves
		/// everything standing on it down.
		/// </summary>
		private void LowerTile(Tile tile) {
			tile.node.tileHeight --;
			tile.node.localPosition.y = mapnav.nodeHeightStep * tile.node.tileHeight;
			
			Destroy(tile.go);
			// Styles follow PlaceTiles' base + height − 1 pattern: above 5 drop by one (7 becomes
			// 6), 3 and 4 drop by one, while 0–2 and 5 are family bases and stay.
			if(tile.style > 5) {
				tile.style --;
			} else if(tile.style > 2 && tile.style < 5) {
				tile.style --;
			}
			CreateTileGO(tile.node.idx);
			
			CreateTileRamps(tile.node.idx);
			// Neighbour ramps depend on this tile's height: a neighbour formerly one step higher
			// loses its ramp and one formerly two higher gains one, so all are cleared and
			// rebuilt.
			List<int> adjTiles = mapnav.NodeIndicesAround(tile.idx, false, false);
			for(int x = 0; x < adjTiles.Count; x ++) {
				if(tiles[adjTiles[x]].go != null) {
					// Only ramps are children of tile objects (props and resources live under
					// "Props"), so this clears just the ramps.
					tiles[adjTiles[x]].go.transform.DestroyChildren();
				}
				CreateTileRamps(adjTiles[x]);
			}
			
			if(tile.prop != null) {
				// The prop is tweened down over 0.1 s with DOTween; resources and units snap
				// straight to the new surface.
				tile.prop.transform.DOMoveY(tile.node.position.y + tileTopOffs.y, 0.1f);
			}
			if(tile.special != null) {
				tile.special.transform.position = tile.node.position + tileTopOffs;
			}
			if(tile.landUnit != null) {
				tile.landUnit.transform.position = tile.node.position + tileTopOffs;
			}
			if(tile.airUnit != null) {
				tile.airUnit.transform.position = tile.node.position + tileTopOffs;
			}
		}

		/// <summary>
		/// Depth-first flood from aroundId sharing one result list; a neighbour is added whenever
		/// movesLeft is at least 1, even if entering it costs 2, and the cost only limits further
		/// expansion. Example: movesLeft 2, prop neighbour: added, then recursion with 0 returns at
		/// once.
		/// </summary>
		public List<int> GetValidMoveTilesRecursive(int aroundId, int movesLeft, bool isFlyer, List<int> list = null) {
			if(list == null) {
				list = new List<int>();
			}
			if(movesLeft < 1) {
				return list;
			}

			List<int> neis = mapnav.NodeIndicesAround(aroundId, false, false);
			for(int i = 0; i < neis.Count; i ++) {
				if(NeighbourMoveTileValid(aroundId, neis[i], isFlyer, false, null)) {
					// Duplicates are kept out of the result, but a tile already present is still
					// expanded again, since a later route may arrive with more moves left.
					if(!list.Contains(neis[i])) {
						list.Add(neis[i]);
					}
					list = GetValidMoveTilesRecursive(neis[i], !isFlyer && (tiles[neis[i]].prop != null || tiles[neis[i]].special != null) ? movesLeft - 2 : movesLeft - 1, isFlyer, list);
				}
			}
			return list;
		}

		/// <summary>
		/// Returns neighbours passing NeighbourMoveTileValid and, when markedNodes is given, also
		/// present in it.
		/// </summary>
		public List<int> NeighbourMoveTiles(int aroundId, bool isFlyer, List<int> markedNodes, bool ignoreOpponentUnits, Unit unit) {
			List<int> allowedTiles = mapnav.NodeIndicesAround(aroundId, false, false);
			// Iterates backwards so RemoveAt does not shift unvisited entries.
			for(int i = allowedTiles.Count - 1; i >= 0; i --) {
				if(!NeighbourMoveTileValid(aroundId, allowedTiles[i], isFlyer, ignoreOpponentUnits, unit)) {
					allowedTiles.RemoveAt(i);
					continue;
				}
				if(markedNodes != null && !markedNodes.Contains(allowedTiles[i])) {
					allowedTiles.RemoveAt(i);
					continue;
				}
			}
			return allowedTiles;
		}

		/// <summary>
		/// Occupancy is checked only on the destination. Flyers climb height gaps up to 3, ground
		/// units up to 1; heights 1 and 3 (gap 2) pass for a flyer only.
		/// </summary>
		public bool NeighbourMoveTileValid(int from, int to, bool isFlyer, bool ignoreOpponentUnits, Unit unit) {
			if(isFlyer) {
				// With ignoreOpponentUnits only the moving unit's own side blocks: an own air
				// unit, or an own land occupant of a type other than UnitType.Unit; a null unit
				// blocks nothing.
				if(ignoreOpponentUnits) {
					if(unit != null) {
						if(tiles[to].airUnit != null && tiles[to].airUnit.owner == unit.owner) {
							return false;
						}
						if(tiles[to].landUnit != null && tiles[to].landUnit.type != Unit.UnitType.Unit && tiles[to].landUnit.owner == unit.owner) {
							return false;
						}
					}
				} else {
					// Without ignoring, any air unit blocks a flyer, and so does any land occupant
					// that is not a plain Unit.
					if(tiles[to].airUnit != null) {
						return false;
					}
					if(tiles[to].landUnit != null && tiles[to].landUnit.type != Unit.UnitType.Unit) {
						return false;
					}
				}
				if(Mathf.Abs(tiles[from].node.tileHeight - tiles[to].node.tileHeight) > 3) {
					return false;
				}
			} else {
				// Ground units are blocked by any land unit, or, when ignoring opponents, only by
				// one of the same owner.
				if(ignoreOpponentUnits) {
					if(unit != null && tiles[to].landUnit != null && tiles[to].landUnit.owner == unit.owner) {
						return false;
					}
				} else if(tiles[to].landUnit != null) {
					return false;
				}
				if(Mathf.Abs(tiles[from].node.tileHeight - tiles[to].node.tileHeight) > 1) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// A*-style search: pathData maps a node to {parent, cost so far, distance estimate}, and
		/// each round the open node with the lowest cost + estimate is closed by a linear scan.
		/// </summary>
		public List<int> GetPath(int from, int to, bool isFlyer, List<int> markedNodes, bool ignoreOpponentUnits, Unit unit) {
			Dictionary<int,int[]> pathData = new Dictionary<int, int[]>();
			List<int> open = new List<int>();
			List<int> closed = new List<int>();

			int cNode = from;
			open.Add(cNode);
			
			while(open.Count > 0) {
				cNode = -1;
				foreach(int idx in open) {
					if(!pathData.ContainsKey(idx)) {
						pathData.Add(idx, new int[] { -1, 0, 0 } );
					}
					if(!pathData.ContainsKey(cNode)) {
						pathData.Add(cNode, new int[] { -1, 0, 0 } );
					}
					if(cNode == -1) {
						cNode = idx;
					} else if(pathData[idx][1] + pathData[idx][2] < pathData[cNode][1] + pathData[cNode][2]) {
						cNode = idx;
					}
				}
				closed.Add(cNode);
				open.Remove(cNode);
				// Stopping when the target is closed rather than first seen keeps its recorded
				// cost the cheapest found.
				if(cNode == to) {
					break;
				}
				foreach(int x in NeighbourMoveTiles(cNode, isFlyer, markedNodes, ignoreOpponentUnits, unit)) {
					if(closed.Contains(x)) {
						continue;
					}
					if(!pathData.ContainsKey(cNode)) {
						pathData.Add(cNode, new int[] { -1, 0, 0 } );
					}
					if(!pathData.ContainsKey(x)) {
						pathData.Add(x, new int[] { -1, 0, 0 } );
					}
					// Cost adds the entry cost of x, e.g. parent cost 3 plus a prop tile gives 5;
					// the estimate is MapNav's distance from x to the target.
					int cost = pathData[cNode][1] + tiles[x].MoveCost();
					int value = mapnav.Distance(x, to);
					if(open.Contains(x)) {
						// An open node is re-parented only on a strictly cheaper cost; closed
						// nodes were skipped above.
						if(cost < pathData[x][1]) {
							pathData[x] = new int[] { cNode, cost, value };
						}
					} else {
						pathData[x] = new int[] { cNode, cost, value };
						open.Add(x);
					}
				}
			}

			List<int> path = new List<int>();
			if(pathData.Count > 0) {
				try {
					// Walks parents back from the target until parent −1, so the start is
					// excluded; from == to yields an empty path.
					cNode = to;
					while(pathData[cNode][0] != -1) {
						path.Add(cNode);
						cNode = pathData[cNode][0];
					}
				} catch {
					// An unreached target has no pathData entry; the resulting lookup failure
					// returns an empty path.
					return new List<int>();
				}
				
				path.Reverse();
			}
			return path;
		}

		public string EncodeMapData() {
			// Format: size index, char 29, then per tile either "*" or height, style, prop flag
			// and resource flag joined by char 31, each record ending in char 30. Medium with
			// height 2, style 6, no prop, a resource starts "1", char 29, "2", 31, "6", 31, "0",
			// 31, "1", 30.
			string mapData = ((int)mapSizeOpt).ToString() + (char)29;
			for(int i = 0; i < tiles.Length; i ++) {
				if(!tiles[i].node.IsValid) {
					mapData += "*";
				} else {
					mapData += tiles[i].node.tileHeight.ToString();
					mapData += (char)31 + tiles[i].style.ToString();
					// Only presence is stored; the decoder picks a random prop prefab and
					// rotation, so props may look different on each side.
					mapData += (char)31 + (tiles[i].prop == null ? "0" : "1");
					mapData += (char)31 + (tiles[i].special == null ? "0" : "1");
				}
				mapData += (char)30;
			}
			return mapData;
		}

		/// <summary>
		/// Rebuilds a map from EncodeMapData output, validating the size and every tile record
		/// before creating any tile, and throws FormatException on bad input.
		/// </summary>
		public void CreateMap(string mapData) {
			GameSession.tilesLayer = LayerMask.NameToLayer("Tiles");
			GameSession.rampsLayer = LayerMask.NameToLayer("Ramps");
			GameSession.propsLayer = LayerMask.NameToLayer("Props");
			GameSession.unitsLayer = LayerMask.NameToLayer("Units");

			GameObject propOutliner = GameObject.Find("Props");
			if(propOutliner == null) {
				propOutliner = new GameObject("Props");
			}
			
			string[] data = mapData.Split((char)29);
			int sizeIdx;
			// The size index must be usable for both MapIntSizes and floorFabs.
			if(data.Length < 2 || !int.TryParse(data[0], out sizeIdx) || sizeIdx < 0 || sizeIdx >= MapIntSizes.Length || sizeIdx >= floorFabs.Length) {
				throw new FormatException("Invalid map size in map data");
			}
			mapSizeOpt = (MapSize)sizeIdx;
			
			string[] mapStrs = data[1].Split((char)30);
			int tileCount = MapIntSizes[sizeIdx][0] * MapIntSizes[sizeIdx][1];
			// Each record ends with a separator, so Split yields one trailing empty entry and only
			// a shortfall is rejected.
			if(mapStrs.Length < tileCount) {
				throw new FormatException("Map data has too few tiles");
			}
			for(int t = 0; t < tileCount; t ++) {
				if(!IsValidTileData(mapStrs[t])) {
					throw new FormatException("Invalid tile " + t + " in map data");
				}
			}
			
			mapnav = gameObject.GetComponent<MapNav>();
			mapnav.gridOrientation = MapNav.GridOrientations.FlatTop;
			mapnav.coordSystem = MapNav.CoordinateSystem.Axial;
			mapnav.mapHorizontalSize = MapIntSizes[(int)mapSizeOpt][0];
			mapnav.mapVerticalSize = MapIntSizes[(int)mapSizeOpt][1];
			mapnav.minNodeHeight = 0;
			// Heights come from the data, so the height cap is fixed at the largest option and
			// nodes use flat heights.
			mapnav.maxNodeHeight = MapIntHeights[(int)MapHeight.High];
			mapnav.nodeHeightOpt = MapNav.NodeHeightOpt.Flat;
			
			GameObject floorGO = (GameObject)Instantiate(floorFabs[(int)mapSizeOpt]);
			floorGO.name = "Floor";
			
			mapnav.grid = new MapNavNode[mapnav.mapHorizontalSize * mapnav.mapVerticalSize];
			tiles = new Tile[mapnav.grid.Length];
			
			int cElm = -1;
			float x,z;
			// Centres the axial coordinates: width 19 gives i from −9 to 9.
			int iStart = -(mapnav.mapHorizontalSize / 2);
			int iLimit = mapnav.mapHorizontalSize + iStart;
			
			int jStart = -(mapnav.mapVerticalSize / 2);
			int jLimit = mapnav.mapVerticalSize + jStart;
			// Tiles must be filled in the same row-major order that EncodeMapData writes them, so
			// that record cElm belongs to tile cElm.
			for(int j = jStart; j < jLimit; j ++) {
				for(int i = iStart; i < iLimit; i ++) {
					cElm ++;
					string[] strs = mapStrs[cElm].Split((char)31);
					
					mapnav.grid[cElm] = new MapNavNode();
					tiles[cElm] = new Tile() {idx = cElm, node = mapnav.grid[cElm]};
					// "*" records get idx −1 and no parent; their Tile keeps style −1 and no
					// object.
					if(strs[0] == "*") {
						mapnav.grid[cElm].idx = -1;
						mapnav.grid[cElm].parent = null;
					} else {
						mapnav.grid[cElm].idx = cElm;
						mapnav.grid[cElm].gridX = i;
						mapnav.grid[cElm].gridY = j;
						mapnav.grid[cElm].parent = mapnav.transform;
						
						mapnav.grid[cElm].tileHeight = int.Parse(strs[0]);
						
						// Flat-top axial to world: x = 1.5·size·j, z = √3·size·(i + j/2); with
						// size 1, i = 0 and j = 2 gives x = 3, z ≈ 1.73.
						x = mapnav.nodeSize * 1.5f * j;
						z = mapnav.nodeSize * Mathf.Sqrt(3) * (i + j*0.5f);
						mapnav.grid[cElm].localPosition = new Vector3(x, mapnav.nodeHeightStep * mapnav.grid[cElm].tileHeight, z);

						tiles[cElm].style = int.Parse(strs[1]);
						CreateTileGO(cElm);
						
						if(strs[2] == "1") {
							GameObject go = (GameObject)Instantiate(propFabs[UnityEngine.Random.Range(0, propFabs.Length)]);
							go.name = "Prop " + cElm;
							go.transform.position = mapnav.grid[cElm].position + tileTopOffs;
							go.transform.parent = propOutliner.transform;
							go.transform.localRotation = Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0);
							go.layer = GameSession.propsLayer;
							tiles[cElm].prop = go;
						}
						
						if(strs[3] == "1") {
							GameObject go = (GameObject)Instantiate(resourceFab);
							go.name = "Resource " + cElm;
							go.transform.position = mapnav.grid[cElm].position + tileTopOffs;
							go.transform.parent = propOutliner.transform;
							go.transform.localRotation = Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0);
							go.layer = GameSession.propsLayer;
							tiles[cElm].special = go;
						}
					}
				}
			}

			playerStartIdx_1 = mapnav.NodeIdx(mapnav.mapHorizontalSize / 2 - 3, 0);
			playerStartIdx_2 = mapnav.NodeIdx(- mapnav.mapHorizontalSize / 2 + 3, 0);

			// Ramps come last because they read neighbour heights and attach to tile objects that
			// must already exist.
			for(int i = 0; i < mapnav.grid.Length; i ++) {
				if(!mapnav.grid[i].IsValid) {
					continue;
				}
				CreateTileRamps(i);
			}
		}

		/// <summary>
		/// "*" passes; otherwise four fields with integer height and style are required, and above
		/// height 0 the style must index both tileFabs and rampFabs.
		/// </summary>
		private bool IsValidTileData(string tileStr) {
			string[] strs = tileStr.Split((char)31);
			if(strs[0] == "*") {
				return true;
			}
			int height, style;
			if(strs.Length < 4 || !int.TryParse(strs[0], out height) || !int.TryParse(strs[1], out style)) {
				return false;
			}
			return height == 0 || (style >= 0 && style < tileFabs.Length && style < rampFabs.Length);
		}

		/// <summary>
		/// Start indices are set before PlaceTiles, which flattens them, and tiles come before
		/// props and resources, which read tile styles.
		/// </summary>
		public void CreateMap() {
			GameSession.tilesLayer = LayerMask.NameToLayer("Tiles");
			GameSession.rampsLayer = LayerMask.NameToLayer("Ramps");
			GameSession.propsLayer = LayerMask.NameToLayer("Props");
			GameSession.unitsLayer = LayerMask.NameToLayer("Units");
			
			mapnav = gameObject.GetComponent<MapNav>();
			mapnav.gridOrientation = MapNav.GridOrientations.FlatTop;
			mapnav.coordSystem = MapNav.CoordinateSystem.Axial;
			mapnav.mapHorizontalSize = MapIntSizes[(int)mapSizeOpt][0];
			mapnav.mapVerticalSize = MapIntSizes[(int)mapSizeOpt][1];
			mapnav.minNodeHeight = 0;
			mapnav.maxNodeHeight = MapIntHeights[(int)mapHeightOpt];
			mapnav.nodeHeightOpt = mapTypeOpt == MapType.Flat ? MapNav.NodeHeightOpt.Flat : MapNav.NodeHeightOpt.Round;
			mapnav.CreateGrid();
			if(mapTypeOpt == MapType.Smooth) {
				mapnav.SmoothOut();
			}
			if(lessLandOpt == LessLand.x1) {
				mapnav.ChangeGridHeight(-1);
			} else if(lessLandOpt == LessLand.x2) {
				mapnav.ChangeGridHeight(-2);
			}
			
			GameObject floorGO = (GameObject)Instantiate(floorFabs[(int)mapSizeOpt]);
			floorGO.name = "Floor";
			
			playerStartIdx_1 = mapnav.NodeIdx(mapnav.mapHorizontalSize / 2 - 3, 0);
			playerStartIdx_2 = mapnav.NodeIdx(- mapnav.mapHorizontalSize / 2 + 3, 0);
			
			PlaceTiles();
			PlaceProps();
			PlaceExtraResources();
		}

		/// <summary>
		/// Creates one Tile per grid node, flattens each start area to height 1 with style 0, gives
		/// other raised tiles a random style family, then builds every ramp.
		/// </summary>
		public void PlaceTiles() {
			if(mapnav.grid.Length == 0) {
				return;
			}
			
			tiles = new Tile[mapnav.grid.Length];
			
			int hLimit = (int)(mapnav.mapHorizontalSize * 0.5f);
			int hLimit2 = (mapnav.mapHorizontalSize - hLimit);
			int vLimit = (int)(mapnav.mapVerticalSize * 0.5f);
			int vLimit2 = (mapnav.mapVerticalSize - vLimit);
			
			int idx = -1;
			bool playerStart = false;
			
			mapnav.grid[playerStartIdx_1].tileHeight = 1;
			mapnav.grid[playerStartIdx_2].tileHeight = 1;
			List<int> playerIdx_1_adjTiles = mapnav.NodeIndicesAround(playerStartIdx_1, true, true);
			List<int> playerIdx_2_adjTiles = mapnav.NodeIndicesAround(playerStartIdx_2, true, true);
			
			// These loops only advance idx; the grid is filled in the same row order.
			for(int j = -vLimit; j < vLimit2; j ++) {
				for(int i = -hLimit; i < hLimit2; i ++) {
					idx ++;
					tiles[idx] = new Tile() {idx = idx, node = mapnav.grid[idx]};
					if(!mapnav.grid[idx].IsValid) {
						continue;
					}
					
					playerStart = false;
					if(playerIdx_1_adjTiles.Contains(idx)) {
						playerStart = true;
						mapnav.grid[idx].tileHeight = mapnav.grid[playerStartIdx_1].tileHeight;
					} else if(playerIdx_2_adjTiles.Contains(idx)) {
						playerStart = true;
						mapnav.grid[idx].tileHeight = mapnav.grid[playerStartIdx_2].tileHeight;
					}
					
					if(mapnav.grid[idx].tileHeight > 0) {
						if(playerStart) {
							tiles[idx].style = 0;
							mapnav.grid[idx].localPosition.y = mapnav.nodeHeightStep * mapnav.grid[idx].tileHeight;
						} else {
							// Base 2 or 5 at even odds plus height − 1: height 3 gives 4 or 7,
							// while height 5 gives 6, capped to 4 in the base-2 family, and any
							// style is capped to the last tileFabs entry.
							int rnd = UnityEngine.Random.Range(0, 2);
							rnd = (rnd == 0 ? 2 : 5);
							tiles[idx].style = rnd + (mapnav.grid[idx].tileHeight - 1);
							if(rnd == 2 && tiles[idx].style > 4) {
								tiles[idx].style = 4;
							}
							if(tiles[idx].style >= tileFabs.Length) {
								tiles[idx].style = tileFabs.Length - 1;
							}
						}
					}
					CreateTileGO(idx);
				}
			}
			
			for(int i = 0; i < mapnav.grid.Length; i ++) {
				if(!mapnav.grid[i].IsValid) {
					continue;
				}
				CreateTileRamps(i);
			}
		}

		/// <summary>
		/// Ground-level tiles get an empty GameObject in place of a prefab, yet still receive the
		/// collider and TileObject like raised tiles.
		/// </summary>
		void CreateTileGO(int tileId) {
			if(mapnav.grid[tileId].tileHeight == 0) {
				tiles[tileId].style = -1;
			}
			
			GameObject go = (tiles[tileId].style < 0 ? new GameObject() : (GameObject)Instantiate(tileFabs[tiles[tileId].style]));
			go.name = tileId.ToString();
			go.transform.position = mapnav.grid[tileId].position;
			go.transform.rotation = Quaternion.Euler(0, TileAngles[UnityEngine.Random.Range(0, TileAngles.Length)], 0);
			// Parenting under the map is what makes Awake's child count see an existing map.
			go.transform.parent = gameObject.transform;
			go.layer = GameSession.tilesLayer;
			
			SphereCollider collider = go.AddComponent<SphereCollider>();
			// A sphere of radius 0.5 sitting 0.3 below the node centre.
			collider.center = new Vector3(0, -0.3f, 0);
			collider.radius = 0.5f;
			
			tiles[tileId].go = go;
			tiles[tileId].obj = go.AddComponent<TileObject>();
			tiles[tileId].obj.tileId = tileId;
		}

		/// <summary>
		/// Adds a ramp toward each neighbour exactly one step lower, using the tile's own style and
		/// parented to its object: a height-3 tile with neighbours at 2, 3 and 1 gets one ramp.
		/// </summary>
		void CreateTileRamps(int tileId) {
			if(mapnav.grid[tileId].tileHeight == 0) {
				return;
			}
			
			List<MapNavNode> neis = mapnav.NodesAround(tileId, true, false, null);
			for(int i = 0; i < neis.Count; i ++) {
				// Null entries are skipped but still use an index, so neighbour i stays paired
				// with TileAngles[i].
				if(neis[i] != null && mapnav.grid[tileId].tileHeight == neis[i].tileHeight + 1) {
					GameObject go = (GameObject)Instantiate(rampFabs[tiles[tileId].style]);
					go.transform.position = mapnav.grid[tileId].position;
					go.transform.rotation = Quaternion.Euler(0, TileAngles[i], 0);
					go.transform.parent = tiles[tileId].go.transform;
					go.layer = GameSession.rampsLayer;
				}
			}
		}

		/// <summary>
		/// Random picks with replacement, so repeats, invalid nodes, tiles with props and styles
		/// below 2 (ground level and start areas) are skipped, and fewer props than attempts
		/// result. Medium Normal makes 841 / 3 = 280 attempts.
		/// </summary>
		void PlaceProps() {
			GameObject propOutliner = GameObject.Find("Props");
			if(propOutliner == null) {
				propOutliner = new GameObject("Props");
			}
			
			if(propDensityOpt == DensityOpt.None) {
				return;
			}
			
			int count = mapnav.mapVerticalSize * mapnav.mapHorizontalSize;
			int ceiling = count;
			if(propDensityOpt == DensityOpt.High) {
				ceiling /= 2;
			} else if(propDensityOpt == DensityOpt.Normal) {
				ceiling /= 3;
			} else if(propDensityOpt == DensityOpt.Some) {
				ceiling /= 4;
			}
			for(int i = 0; i < ceiling; i ++) {
				int rnd = UnityEngine.Random.Range(0, count);
				
				if(!mapnav.grid[rnd].IsValid) {
					continue;
				}
				
				if(tiles[rnd].prop != null) {
					continue;
				}
				
				if(tiles[rnd].style < 2) {
					continue;
				}
				
				GameObject go = (GameObject)Instantiate(propFabs[UnityEngine.Random.Range(0, propFabs.Length)]);
				go.name = "Prop " + rnd;
				go.transform.position = mapnav.grid[rnd].position + tileTopOffs;
				go.transform.parent = propOutliner.transform;
				go.transform.localRotation = Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0);
				go.layer = GameSession.propsLayer;
				tiles[rnd].prop = go;
			}
		}
		
		/// <summary>
		/// Same sampling as PlaceProps, also skipping prop tiles, so generated resources never
		/// share a tile with a prop. Medium Normal makes 841 / 16 = 52 attempts.
		/// </summary>
		void PlaceExtraResources() {
			GameObject propOutliner = GameObject.Find("Props");
			if(propOutliner == null) {
				propOutliner = new GameObject("Props");
			}
			
			if(resourceDensityOpt == DensityOpt.None) {
				return;
			}
			
			int count = mapnav.mapVerticalSize * mapnav.mapHorizontalSize;
			int ceiling = count;
			if(resourceDensityOpt == DensityOpt.High) {
				ceiling /= 7;
			} else if(resourceDensityOpt == DensityOpt.Normal) {
				ceiling /= 16;
			} else if(resourceDensityOpt == DensityOpt.Some) {
				ceiling /= 23;
			}
			for(int i = 0; i < ceiling; i ++) {
				int rnd = UnityEngine.Random.Range(0, count);
				
				if(!mapnav.grid[rnd].IsValid) {
					continue;
				}
				
				if(tiles[rnd].prop != null) {
					continue;
				}

				if(tiles[rnd].special != null) {
					continue;
				}
				
				if(tiles[rnd].style < 2) {
					continue;
				}
				
				GameObject go = (GameObject)Instantiate(resourceFab);
				go.name = "Resource " + rnd;
				go.transform.position = mapnav.grid[rnd].position + tileTopOffs;
				go.transform.parent = propOutliner.transform;
				go.transform.localRotation = Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0);
				go.layer = GameSession.propsLayer;
				tiles[rnd].special = go;
			}
		}
	}
}
