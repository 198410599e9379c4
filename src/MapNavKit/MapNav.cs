/*
 * Hexagonal board of MapNavNodes (flat-top, axial coordinates): builds the grid with its heights
 * and answers neighbour, area and distance questions by node index.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MapNavKit
{
	public class MapNav : MonoBehaviour {
		public enum GridOrientations {
			FlatTop
		}

		public enum CoordinateSystem {
			Axial
		}

		public enum NodeHeightOpt {
			Flat,
			Round
		}

		public delegate bool ValidationCallback(MapNavNode node);

		public MapNavNode[] grid = new MapNavNode[0];
		public GridOrientations gridOrientation = GridOrientations.FlatTop;
		public CoordinateSystem coordSystem = CoordinateSystem.Axial;
		public int mapHorizontalSize = 19;
		public int mapVerticalSize = 19;
		public int minNodeHeight = 0;
		public int maxNodeHeight = 3;
		public NodeHeightOpt nodeHeightOpt = NodeHeightOpt.Flat;
		public float nodeSize = 0.5f;
		public float nodeHeightStep = 0.25f;

		// Axial steps to the six neighbours, in the order of Map.TileAngles.
		private static readonly int[] NeighbourX = new int[] { 1, 1, 0, -1, -1, 0 };
		private static readonly int[] NeighbourY = new int[] { 0, -1, -1, 0, 1, 1 };

		/// <summary>
		/// Builds mapHorizontalSize x mapVerticalSize nodes, rows of gridY each running through
		/// gridX. Only the hexagon |x|, |y|, |x+y| <= mapHorizontalSize/2 is valid; the corners
		/// keep idx -1 and no parent.
		/// </summary>
		public void CreateGrid() {
			grid = new MapNavNode[mapHorizontalSize * mapVerticalSize];
			int radius = mapHorizontalSize / 2;
			int xStart = -(mapHorizontalSize / 2);
			int yStart = -(mapVerticalSize / 2);
			int idx = -1;
			for(int y = yStart; y < yStart + mapVerticalSize; y ++) {
				for(int x = xStart; x < xStart + mapHorizontalSize; x ++) {
					idx ++;
					MapNavNode node = new MapNavNode();
					grid[idx] = node;
					if(Mathf.Abs(x) > radius || Mathf.Abs(y) > radius || Mathf.Abs(x + y) > radius) {
						continue;
					}
					node.idx = idx;
					node.gridX = x;
					node.gridY = y;
					node.parent = transform;
					node.localPosition = new Vector3(nodeSize * 1.5f * y, 0, nodeSize * Mathf.Sqrt(3) * (x + y * 0.5f));
					SetHeight(node, nodeHeightOpt == NodeHeightOpt.Flat ? maxNodeHeight : UnityEngine.Random.Range(minNodeHeight, maxNodeHeight + 1));
				}
			}
		}

		/// <summary>
		/// Each valid node takes the rounded mean of its own and its valid neighbours' heights,
		/// all read before any is changed.
		/// </summary>
		public void SmoothOut() {
			int[] heights = new int[grid.Length];
			for(int i = 0; i < grid.Length; i ++) {
				if(!grid[i].IsValid) {
					continue;
				}
				List<MapNavNode> nodes = NodesAround(i, false, true, null);
				int sum = 0;
				for(int n = 0; n < nodes.Count; n ++) {
					sum += nodes[n].tileHeight;
				}
				heights[i] = Mathf.RoundToInt((float)sum / nodes.Count);
			}
			for(int i = 0; i < grid.Length; i ++) {
				if(grid[i].IsValid) {
					SetHeight(grid[i], heights[i]);
				}
			}
		}

		public void ChangeGridHeight(int change) {
			for(int i = 0; i < grid.Length; i ++) {
				if(grid[i].IsValid) {
					SetHeight(grid[i], Mathf.Clamp(grid[i].tileHeight + change, minNodeHeight, maxNodeHeight));
				}
			}
		}

		/// <summary>
		/// Index of the node at axial (x, y), or -1 when that lies off the grid.
		/// </summary>
		public int NodeIdx(int x, int y) {
			int col = x + mapHorizontalSize / 2;
			int row = y + mapVerticalSize / 2;
			if(col < 0 || col >= mapHorizontalSize || row < 0 || row >= mapVerticalSize) {
				return -1;
			}
			return row * mapHorizontalSize + col;
		}

		public List<int> NodeIndicesAround(int idx, bool includeInvalid, bool includeCentre, ValidationCallback callback = null) {
			List<int> indices = new List<int>();
			foreach(MapNavNode node in NodesAround(idx, includeInvalid, includeCentre, callback)) {
				indices.Add(node == null ? -1 : node.idx);
			}
			return indices;
		}

		/// <summary>
		/// Every valid node 1 to radius steps away that passes the callback, nearest ring first
		/// (the centre first when includeCentre is set and it passes).
		/// </summary>
		public List<int> NodeIndicesAround(int idx, int radius, bool includeCentre, ValidationCallback callback) {
			List<int> indices = new List<int>();
			if(!IsValidIdx(idx)) {
				return indices;
			}
			if(includeCentre && Passes(grid[idx], callback)) {
				indices.Add(idx);
			}
			for(int d = 1; d <= radius; d ++) {
				// Walks the ring at distance d: start d steps in direction 4, then d steps along
				// each of the six directions.
				int x = grid[idx].gridX + NeighbourX[4] * d;
				int y = grid[idx].gridY + NeighbourY[4] * d;
				for(int side = 0; side < 6; side ++) {
					for(int step = 0; step < d; step ++) {
						int n = NodeIdx(x, y);
						if(IsValidIdx(n) && Passes(grid[n], callback)) {
							indices.Add(n);
						}
						x += NeighbourX[side];
						y += NeighbourY[side];
					}
				}
			}
			return indices;
		}

		/// <summary>
		/// The centre (when asked for) and then the six neighbours in the order of Map.TileAngles.
		/// With includeInvalid each slot stays, as null where there is no valid node or the
		/// callback refuses it; otherwise such slots are left out. An invalid centre gives an
		/// empty list.
		/// </summary>
		public List<MapNavNode> NodesAround(int idx, bool includeInvalid, bool includeCentre, ValidationCallback callback) {
			List<MapNavNode> nodes = new List<MapNavNode>();
			if(!IsValidIdx(idx)) {
				return nodes;
			}
			if(includeCentre) {
				AddSlot(nodes, grid[idx], includeInvalid, callback);
			}
			for(int i = 0; i < 6; i ++) {
				int n = NodeIdx(grid[idx].gridX + NeighbourX[i], grid[idx].gridY + NeighbourY[i]);
				AddSlot(nodes, IsValidIdx(n) ? grid[n] : null, includeInvalid, callback);
			}
			return nodes;
		}

		/// <summary>
		/// Hex steps between two nodes.
		/// </summary>
		public int Distance(int a, int b) {
			int dx = grid[b].gridX - grid[a].gridX;
			int dy = grid[b].gridY - grid[a].gridY;
			return (Mathf.Abs(dx) + Mathf.Abs(dy) + Mathf.Abs(dx + dy)) / 2;
		}

		private bool IsValidIdx(int idx) {
			return idx >= 0 && idx < grid.Length && grid[idx] != null && grid[idx].IsValid;
		}

		private static bool Passes(MapNavNode node, ValidationCallback callback) {
			return callback == null || callback(node);
		}

		private static void AddSlot(List<MapNavNode> nodes, MapNavNode node, bool includeInvalid, ValidationCallback callback) {
			if(node != null && Passes(node, callback)) {
				nodes.Add(node);
			} else if(includeInvalid) {
				nodes.Add(null);
			}
		}

		private void SetHeight(MapNavNode node, int height) {
			node.tileHeight = height;
			node.localPosition.y = nodeHeightStep * height;
		}
	}
}
