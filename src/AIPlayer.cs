/*
 * Drives a computer-controlled player through the combat, harvest and build phases, one action per
 * call of Think. Think sets endingPhase, and the phase handler clears it as soon as it starts an
 * action, so each call either starts one unit move, attack, carrier action, harvest or placement,
 * or lets the phase end. Starting an action sets waiting, which blocks Think until the unit's
 * completion callback or the Update countdown clears it. When nothing was started, Think arms a
 * 0.75 second timer and Update then asks GameSession for the next phase.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Battlemass
{
	public class AIPlayer : Player
	{
		/// <summary>
		/// Built by Init in step with unitFabs, so the same index gives a prefab and its Unit data;
		/// index 0 is the harvester prefab used by BuildHarvester.
		/// </summary>
		private Unit[] unitTypes;		
		
		/// <summary>
		/// True while the current phase is set to end; Think sets it before each handler runs, and
		/// Update calls NextPhase once timer runs out.
		/// </summary>
		private bool endingPhase;
		/// <summary>
		/// Blocks Think while an action plays out; with timer at 0 only OnUnitActionComplete clears
		/// it, with timer above 0 the Update countdown does.
		/// </summary>
		private bool waiting;		
		/// <summary>
		/// Seconds left on the current wait; Update counts it down only while it is above 0.
		/// </summary>
		private float timer;
		/// <summary>
		/// Flips on every BuildHarvester call that gets past the cost check, so the candidate scan
		/// runs forwards and backwards in turn and tied tiles resolve to different ends.
		/// </summary>
		private bool prevHarvesterWasReverseOrder;
		
		// refs
		private Player opponent;
		/// <summary>
		/// Prefabs indexed by the unit-type constants below and by BuildUpdate's random pick.
		/// </summary>
		private GameObject[] unitFabs;
		
		// consts
		private int carrierUnitType = 6;
		/// <summary>
		/// Indices into unitFabs and unitTypes; carrierUnitType 6 needs at least seven prefabs.
		/// </summary>
		private int slugUnitType = 1;
		private int antUnitType = 3;
		private int tankUnitType = 4;
	
		public AIPlayer()
		{
		}
	
		/// <summary>
		/// Must run before any build phase, because the build methods read costs from unitTypes;
		/// every prefab needs a Unit component.
		/// </summary>
		public void Init(Player opp, GameObject[] fabs)
		{
			this.opponent = opp;
			this.unitFabs = fabs;
			this.unitTypes = new Unit[this.unitFabs.Length];
			for (int i = 0; i < this.unitFabs.Length; i++)
			{
				this.unitTypes[i] = this.unitFabs[i].GetComponent<Unit>();
			}
		}
		
		protected void Update()
		{
			// No countdown runs once the session is ending, so a pending NextPhase is never
			// issued.
			if (GameSession.Instance.activity == GameSession.Activity.BaseExploding || GameSession.Instance.activity == GameSession.Activity.SessionEnd)
			{
				// game not ongoing
				return;
			}
		
			if (GameSession.Instance.activePlayer == this)
			{
				if (this.endingPhase || this.waiting)
				{
					// A wait with timer at 0 is skipped here and lasts until the unit callback
					// clears waiting.
					if (this.timer > 0)
					{
						this.timer -= Time.deltaTime;
						if (this.timer <= 0)
						{
							this.timer = 0;
							if (this.endingPhase)
							{
								this.endingPhase = false;
								GameSession.Instance.NextPhase();							
							}
							else if (this.waiting)
							{
								this.waiting = false;
							}
						}
					}
				}
			}
		}
		
		public override void Think()
		{
			// A call during a running action or a pending phase end does nothing, so repeated
			// calls cannot start two actions at once.
			if (this.endingPhase || this.waiting) return;
			
			this.endingPhase = true;
			
			switch (GameSession.Instance.phase)
			{
				case Phase.Combat: CombatUpdate(); break;
				case Phase.Harvest: HarvestUpdate(); break;
				case Phase.Build: BuildUpdate(); break;
			}
			
			if (this.endingPhase)
			{
				// Only reached when the handler started nothing, including a build that spent the
				// last edon and so left endingPhase set.
				this.timer = 0.75f;
			}
		}
		
		public override void UnitTookDamage(Unit u)
		{
		}
		
		
		
		/// <summary>
		/// Tries units in list order and stops at the first that starts an action; the next Think
		/// resumes from the list start, where spent units return false quickly.
		/// </summary>
		private void CombatUpdate()
		{
			if (this.combatUnits.Count > 0)
			{
				for (int i = 0; i < this.combatUnits.Count; i++)
				{
					if (CombatUpdateUnit(this.combatUnits[i]))
					{
						this.endingPhase = false;
						return;
					}
				}
			}
		}
		
		/// <summary>
		/// Returns true when an action was started. Priorities: attack anything in range, handle
		/// stuck or exhausted units, wander randomly after one failed advance, run carrier logic,
		/// defend the main building, sometimes defend harvesters, sometimes hunt enemy harvesters,
		/// and finally march on the enemy base.
		/// </summary>
		private bool CombatUpdateUnit(Unit u)
		{
			if (u.movesAvailable == 0 && u.hasAttackedThisTurn) return false;
		
			if (AttemptToAttackAnyAround(u)) return true;
			
			// Two failed advances, or no moves left, mean the unit will not move again this phase;
			// a loaded carrier may still drop its cargo.
			if (u.moveDeadLock >= 2 || u.movesAvailable == 0)
			{
				if (u.isCarrier && u.carriedUnit != null && u.movesAvailable > 0)
				{
					if (CarrierDropUnit(u)) return true;
				}
				return false;
			}
			
			if (u.moveDeadLock >= 1)
			{
				if (u.isCarrier && u.carriedUnit != null && u.movesAvailable > 0)
				{
					if (CarrierDropUnit(u)) return true;
				}
				int idx = -1;
				// Draws tiles until one whose node index is not -1 is found, which the path
				// request needs.
				while (idx == -1)
				{
					idx = Map.Instance.tiles[Random.Range(0, Map.Instance.tiles.Length)].node.idx;
				}
				
				if (MoveUnit(u, Map.Instance.GetPath(u.tile.idx, idx, u.isCarrier, null, false, null))) return true;
			}
			
			if (CombatUpdateCarrier(u)) return true;
			
			int d = Map.Instance.mapnav.Distance(u.tile.idx, this.mainBuilding.tile.idx);
			// Only units within their move range plus one of home try to defend it.
			if (d <= u.moves + 1)
			{
				List<Unit> us = UnitsCloseTo(this.mainBuilding.tile.idx, 4, false, false);
				if (us.Count > 0)
				{
					if (TryToReachClosest(u, us))
					{
						return true;
					}
				}
			}
			
			// Random.Range with ints excludes the upper bound, so r runs 0 to 99 and r > 50 passes
			// 49 times in 100.
			int r = Random.Range(0, 100);
			if (r > 50)
			{
				List<Unit> closestUnits = null;
				d = 9999;
				for (int i = 0; i < this.harvesters.Count; i++)
				{
					// Keeps the enemy group near the harvester closest to this unit, but only
					// harvesters within moves plus two are considered.
					List<Unit> us = UnitsCloseTo(this.harvesters[i].tile.idx, 4, false, false);
					if (us.Count > 0)
					{
						int cd = Map.Instance.mapnav.Distance(u.tile.idx, this.harvesters[i].tile.idx);
						if (cd < d && cd <= u.moves + 2)
						{
							d = cd;
							closestUnits = us;
						}
					}
				}
				
				if (closestUnits != null)
				{
					if (TryToReachClosest(u, closestUnits))
					{
						return true;
					}
				}
			}
			
			r = Random.Range(0, 100);
			// Passes 29 times in 100, and only when the opponent has harvesters to chase.
			if (r > 70 && this.opponent.harvesters.Count > 0)
			{
				if (TryToReachClosest(u, this.opponent.harvesters))
				{
					return true;
				}
			}
			
			if (MoveUnit(u, Map.Instance.GetPath(u.tile.idx, this.opponent.mainBuilding.tile.idx, u.isCarrier, null, true, u))) return true;
			
			// Every fall-through adds one, which leads to the random wander at 1 and to giving up
			// at 2.
			u.moveDeadLock += 1;
			
			return false;
		}
		
		/// <summary>
		/// A loaded carrier drops its unit once one move is left, and otherwise heads for the enemy
		/// base keeping one move in reserve for that drop. An empty carrier goes home when within 4
		/// tiles of the enemy base or short on moves, loads a friendly unit it is standing on, or
		/// flies to the nearest own ground unit within 4 tiles.
		/// </summary>
		private bool CombatUpdateCarrier(Unit u)
		{
			if (!u.isCarrier) return false;
			
			if (u.carriedUnit != null)
			{
				if (u.movesAvailable == 1 && CarrierDropUnit(u)) return true;
				if (MoveUnit(u, Map.Instance.GetPath(u.tile.idx, this.opponent.mainBuilding.tile.idx, true, null, true, u), 1)) return true;
			}
			else
			{
				int d = Map.Instance.mapnav.Distance(u.tile.idx, this.opponent.mainBuilding.tile.idx);
				if (d <= 4 && MoveUnit(u, Map.Instance.GetPath(u.tile.idx, this.mainBuilding.tile.idx, true, null, true, null))) return true;
		
				if (u.movesAvailable < 3)
				{
					if (MoveUnit(u, Map.Instance.GetPath(u.tile.idx, this.mainBuilding.tile.idx, true, null, true, null))) return true;
					// Zeroing the moves stops the combat loop from trying this carrier again this
					// phase.
					u.movesAvailable = 0;
					return false;
				}
			
				if (u.tile.landUnit != null && u.tile.landUnit.type == Unit.UnitType.Unit && u.tile.landUnit.owner == this)
				{
					CarrierPickUnit(u);
					return true;
				}
			
				List<Unit> us = UnitsCloseTo(u.tile.idx, 4, true, false);
				if (us.Count > 0)
				{
					Unit cu = null;
					d = 9999;
					for (int i = 0; i < us.Count; i++)
					{
						// Only ground units whose tile has no air unit can be reached and loaded.
						if (!us[i].isCarrier && us[i].type == Unit.UnitType.Unit && us[i].tile.airUnit == null)
						{
							int nd = Map.Instance.mapnav.Distance(u.tile.idx, us[i].tile.idx);
							if (nd < d)
							{
								d = nd;
								cu = us[i];
							}
						}
					}
					if (cu != null)
					{
						if (MoveUnit(u, Map.Instance.GetPath(u.tile.idx, cu.tile.idx, true, null, false, null))) return true;
					}
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Dropping needs an empty land slot on the carrier's tile; otherwise it returns false and
		/// the caller goes on to other options.
		/// </summary>
		private bool CarrierDropUnit(Unit u)
		{
			if (u.tile.landUnit == null)
			{
				this.timer = 0;
				this.waiting = true;
				// Timer stays 0, so the wait ends only through the callback.
				u.CarrierAction(OnUnitActionComplete);
				CameraController.Instance.SetTarget(u.transform);
				return true;
			}
			return false;
		}
		
		private void CarrierPickUnit(Unit u)
		{
			this.timer = 0;
			this.waiting = true;
			u.CarrierAction(OnUnitActionComplete);
			CameraController.Instance.SetTarget(u.transform);
		}
		
		/// <summary>
		/// Scores every enemy unit or building in maxRange. A base wins at once and also zeroes the
		/// unit's moves; otherwise the lowest current health wins, and on a tie the first one found
		/// is kept.
		/// </summary>
		private bool AttemptToAttackAnyAround(Unit u)
		{
			if (u.hasAttackedThisTurn) return false;
			List<Unit> fus = UnitsCloseTo(u.tile.idx, u.maxRange, false, true);
			
			Unit attackUnit = null;
			for (int i = 0; i < fus.Count; i++)
			{
				if (u.CanAttackTarget(fus[i]))
				{
					if (fus[i].type == Unit.UnitType.Base)
					{
						attackUnit = fus[i];
						u.movesAvailable = 0;
						break;
					}
					else if (attackUnit == null)
					{
						attackUnit = fus[i];
					}
					else if (attackUnit.currentHealth > fus[i].currentHealth)
					{ 
						attackUnit = fus[i];
					}
				}
			}
			
			if (attackUnit != null)
			{
				this.timer = 0;
				this.waiting = true;
				u.AttackUnit(attackUnit, OnUnitActionComplete, false);
				CameraController.Instance.SetTarget(u.transform);
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Paths go to a tile beside the target, because the target's own tile is occupied. Targets
		/// are ranked by map distance, not path length. For each target closer than the best so
		/// far, the first neighbour with a path is taken. A target whose neighbours all lack a path
		/// does not lower d, so farther targets can still win.
		/// </summary>
		private bool TryToReachClosest(Unit u, List<Unit> targets)
		{
			if (targets.Count > 0)
			{
				List<int> pnodes = null;
				int d = 9999;
				for (int i = 0; i < targets.Count; i++)
				{
					int cd = Map.Instance.mapnav.Distance(u.tile.idx, targets[i].tile.idx);
					if (cd < d)
					{
						List<int> nis = Map.Instance.mapnav.NodeIndicesAround(targets[i].tile.idx, false, true, null);
						for (int j = 0; j < nis.Count; j++)
						{
							List<int> pns = Map.Instance.GetPath(u.tile.idx, nis[j], u.isCarrier, null, true, u);
							if (pns != null)
							{
								pnodes = pns;
								d = cd;
								break;
							}
						}
					}
				}				
				
				if (pnodes != null)
				{
					if (MoveUnit(u, pnodes)) return true;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Collects units within range: air units by ownership alone, land units by ownership and,
		/// unless inclBuildings, only those of type Unit. findOwnUnits picks own units, otherwise
		/// every unit not owned by this player.
		/// </summary>
		private List<Unit> UnitsCloseTo(int tileId, int range, bool findOwnUnits, bool inclBuildings)
		{
			List<int> ns = Map.Instance.mapnav.NodeIndicesAround(tileId, range, false, null);
			
			List<Unit> fus = new List<Unit>();
			for (int i = 0; i < ns.Count; i++)
			{
				if (Map.Instance.tiles[ns[i]].airUnit != null)
				{
					if (findOwnUnits)
					{
						if (Map.Instance.tiles[ns[i]].airUnit.owner == this)
						{
							fus.Add(Map.Instance.tiles[ns[i]].airUnit);
						}
					}
					else
					{
						if (Map.Instance.tiles[ns[i]].airUnit.owner != this)
						{
							fus.Add(Map.Instance.tiles[ns[i]].airUnit);
						}
					}
				}
				if (Map.Instance.tiles[ns[i]].landUnit != null)
				{
					if (inclBuildings)
					{
						if (findOwnUnits)
						{
							if (Map.Instance.tiles[ns[i]].landUnit.owner == this)
							{
								fus.Add(Map.Instance.tiles[ns[i]].landUnit);
							}
						}
						else
						{
							if (Map.Instance.tiles[ns[i]].landUnit.owner != this)
							{
								fus.Add(Map.Instance.tiles[ns[i]].landUnit);
							}
						}
					}
					else
					{
						if (findOwnUnits)
						{
							if (Map.Instance.tiles[ns[i]].landUnit.type == Unit.UnitType.Unit)
							{
								if (Map.Instance.tiles[ns[i]].landUnit.owner == this)
								{
									fus.Add(Map.Instance.tiles[ns[i]].landUnit);
								}
							}
						}
						else
						{
							if (Map.Instance.tiles[ns[i]].landUnit.type == Unit.UnitType.Unit)
							{
								if (Map.Instance.tiles[ns[i]].landUnit.owner != this)
								{
									fus.Add(Map.Instance.tiles[ns[i]].landUnit);
								}
							}
						}
					}
				}
			}
			
			return fus;
		}
		
		/// <summary>
		/// Follows the path from the unit's tile step by step and trims it to movesAvailable minus
		/// lessMoves. Example: 3 moves with lessMoves 1 gives at most 2 steps. Stops at the first
		/// step that is not a valid neighbour move. Unless the unit has already attacked, it also
		/// stops on the first step from which an enemy is attackable. Returns false if no step
		/// could be taken.
		/// </summary>
		private bool MoveUnit(Unit u, List<int> nodes, int lessMoves=0)
		{
			if (nodes == null) return false;
		
			List<int> move = new List<int>();
			int l = u.tile.idx;
			int c = u.movesAvailable - lessMoves;
			
			if (c <= 0)
			{
				return false;
			}
			
			for (int i = 0; i < nodes.Count; i++)
			{
				if (!Map.Instance.NeighbourMoveTileValid(l, nodes[i], u.isCarrier, false, null))
				{
					break;
				}
				move.Add(nodes[i]);
				l = nodes[i];
				c--;
				// The last allowed step skips the enemy scan; the walk ends here anyway.
				if (c == 0) break;
				
				if (!u.hasAttackedThisTurn)
				{
					List<Unit> fus = UnitsCloseTo(nodes[i], u.maxRange, false, true);
					for (int j = 0; j < fus.Count; j++)
					{
						if (u.CanAttackTarget(fus[j]))
						{
							// An enemy is in reach from here: the walk ends on this step.
							i = nodes.Count;
							break;
						}
					}
				}
			}
			
			if (move.Count > 0)
			{
				this.timer = 0;
				this.waiting = true;
				u.Move(move, OnUnitActionComplete);
				CameraController.Instance.SetTarget(u.transform);
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Passed to unit actions as their completion callback; clearing waiting lets the next
		/// Think run.
		/// </summary>
		private void OnUnitActionComplete(params object[] args)
		{
			this.waiting = false;
		}
		
		
		
		private void HarvestUpdate()
		{
			// The main building harvests first; harvesters are tried only if it could not.
			this.endingPhase = !AttemptHarvestWith(this.mainBuilding);
			
			if (this.endingPhase && this.harvesters.Count > 0)
			{
				for (int i = 0; i < this.harvesters.Count; i++)
				{
					if (AttemptHarvestWith(this.harvesters[i]))
					{
						this.endingPhase = false;
						return;
					}
				}
			}
		}
		
		/// <summary>
		/// Looks at valid tiles within 3 of the unit and takes the first with a special, waiting
		/// 1.5 seconds, or else a random one, waiting 1.2 seconds. A unit marked
		/// hasAttackedThisTurn is skipped.
		/// </summary>
		private bool AttemptHarvestWith(Unit unit)
		{
			if (unit.hasAttackedThisTurn) return false;
			
			List<int> nis = Map.Instance.mapnav.NodeIndicesAround(unit.tile.idx, 3, false, ValidateHarvestNode);
			
			if (nis.Count > 0)
			{
				for (int i = 0; i < nis.Count; i++)
				{
					if (Map.Instance.tiles[nis[i]].special != null)
					{
						HarvestTile(unit, Map.Instance.tiles[nis[i]]);
						CameraController.Instance.LookAt(Map.Instance.tiles[nis[i]].go.transform.position);
						GameSession.Instance.PlayHarvestSound(Map.Instance.tiles[nis[i]].go.transform.position);
						this.waiting = true;
						this.timer = 1.5f;
						return true;
					}
				}
				
				int pick = Random.Range(0, nis.Count);
					
				HarvestTile(unit, Map.Instance.tiles[nis[pick]]);
				CameraController.Instance.LookAt(Map.Instance.tiles[nis[pick]].go.transform.position);
				GameSession.Instance.PlayHarvestSound(Map.Instance.tiles[nis[pick]].go.transform.position);
				this.waiting = true;
				this.timer = 1.2f;
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Harvestable tiles have height above 0 and style 2 or more.
		/// </summary>
		private bool ValidateHarvestNode(MapNavKit.MapNavNode node)
		{
			if (!node.IsValid) return false;
		
			if (node.tileHeight <= 0) return false;
			if (Map.Instance.tiles[node.idx].style < 2) return false;
			return true;
		}
		
		
		
		/// <summary>
		/// Decision order: answer ground threats near home, add carriers when units cannot reach
		/// the enemy base or are outnumbered, keep harvesters at least two and not behind the
		/// opponent, then build a random type. A build that fails its cost or placement check
		/// leaves endingPhase set, so the phase ends.
		/// </summary>
		private void BuildUpdate()
		{
			if (this.edon == 0) return;
			
			int r = 0;
			List<Unit> cus = UnitsCloseTo(this.mainBuilding.tile.idx, 4, false, false);
			if (cus.Count > 0)
			{
				// 0 to 4, so in 3 of 5 cases a slug, tank or ant is built, and otherwise the later
				// checks run.
				r = Random.Range(0, 5);
				if (r == 0)
				{
					BuildLandUnit(this.slugUnitType);
					return;
				}
				else if (r == 1)
				{
					BuildLandUnit(this.tankUnitType);
					return;
				}
				else if (r == 2)
				{
					BuildLandUnit(this.antUnitType);
					return;
				}
			}
			
			int lu = LandUnitsCount();		
			int sh = CarriersCount();
			// Integer division: 9 land units and 2 carriers gives 3 > 2, while 8 gives 2 > 2,
			// which fails.
			if (sh == 0 || lu / 3 > sh)
			{
				for (int i = 0; i < this.combatUnits.Count; i++)
				{
					if (!this.combatUnits[i].isCarrier)
					{
						// One non-carrier that cannot reach the enemy base even with all units
						// ignored is enough to order a carrier.
						if (!this.combatUnits[i].CanReachTileIgnoringUnits(this.opponent.mainBuilding.tile.idx))
						{
							BuildCarrier();
							return;
						}
					}
				}
			}
			
			if (opponent.CarriersCount() / 2 > sh)
			{
				BuildCarrier();
				return;
			}
			
			if (harvesters.Count < 2 || this.opponent.harvesters.Count > this.harvesters.Count)
			{
				BuildHarvester();
				return;
			}
			
			// Starts at 1, so the harvester at index 0 is never chosen here.
			r = Random.Range(1, unitTypes.Length);
			
			if (r == this.carrierUnitType)
			{
				BuildCarrier();
			}
			else
			{
				BuildLandUnit(r);
			}
		}

		/// <summary>
		/// Places the unit on the first free tile that NodeIndicesAround returns around the main
		/// building and pays its cost.
		/// </summary>
		private void BuildLandUnit(int unitId)
		{
			if (unitTypes[unitId].cost > this.edon) return;
			
			List<int> lnis = Map.Instance.mapnav.NodeIndicesAround(this.mainBuilding.tile.idx, false, false, LandUnitPlacementValidation);
			if (lnis.Count > 0)
			{
				edon -= unitTypes[unitId].cost;
				GameSession.Instance.PlayPlacementSound(Map.Instance.tiles[lnis[0]].go.transform.position);
				CameraController.Instance.LookAt(Map.Instance.tiles[lnis[0]].go.transform.position);
				PlaceUnit(Map.Instance.tiles[lnis[0]], unitFabs[unitId], Quaternion.Euler(0, Random.Range(0f, 360f), 0), -1);
			}
			else
			{
				return;
			}
			// With edon left, the phase stays open and Think runs again after 0.35 seconds for
			// another purchase; at 0 edon, endingPhase stays set and the phase ends.
			if (this.edon > 0)
			{
				this.endingPhase = false;
				this.waiting = true;
				this.timer = 0.35f;
			}
		}
		
		private void BuildCarrier()
		{
			if (unitTypes[this.carrierUnitType].cost > this.edon) return;
			
			List<int> lnis = Map.Instance.mapnav.NodeIndicesAround(this.mainBuilding.tile.idx, false, false, CarrierPlacementValidation);
			if (lnis.Count > 0)
			{
				edon -= unitTypes[this.carrierUnitType].cost;
				GameSession.Instance.PlayPlacementSound(Map.Instance.tiles[lnis[0]].go.transform.position);
				CameraController.Instance.LookAt(Map.Instance.tiles[lnis[0]].go.transform.position);
				PlaceUnit(Map.Instance.tiles[lnis[0]], unitFabs[this.carrierUnitType], Quaternion.Euler(0, Random.Range(0f, 360f), 0), -1);
			}
			else
			{
				return;
			}
			if (this.edon > 0)
			{
				this.endingPhase = false;
				this.waiting = true;
				this.timer = 0.35f;
			}
		}
		
		private void BuildHarvester()
		{
			if (unitTypes[0].cost > this.edon) return;
			
			// Candidates are free tiles within 5 of the main building or of any own harvester,
			// with duplicates removed.
			List<int> nis = Map.Instance.mapnav.NodeIndicesAround(this.mainBuilding.tile.idx, 5, false, HarvesterPlacementValidation);
			
			for (int i = 0; i < this.harvesters.Count; i++)
			{
				List<int> hnis = Map.Instance.mapnav.NodeIndicesAround(this.harvesters[i].tile.node.idx, 5, false, HarvesterPlacementValidation);
				for (int j = 0; j < hnis.Count; j++)
				{
					if (!nis.Contains(hnis[j])) nis.Add(hnis[j]);
				}
			}
			
			int idx = -1;			
			
			// Both branches score each tile by its smallest distance to the main building or any
			// harvester and keep the highest score. Example: 4 from the base and 2 from a
			// harvester scores 2. An equal score replaces the pick only when the roll is 91 to 99,
			// 9 times in 100.
			if (prevHarvesterWasReverseOrder)
			{
				this.prevHarvesterWasReverseOrder = false;
				// Starting at 0 means a tile must score above 0 to win outright.
				int maxn = 0;
				for (int i = 0; i < nis.Count; i++)
				{
					int maxd = Map.Instance.mapnav.Distance(this.mainBuilding.tile.idx, nis[i]);
					for (int j = 0; j < harvesters.Count; j++)
					{
						int d = Map.Instance.mapnav.Distance(this.harvesters[j].tile.idx, nis[i]);
						if (d < maxd)
						{
							maxd = d;
						}
					}
					if (maxd > maxn)
					{
						maxn = maxd;
						idx = nis[i];
					}
					else if (maxd == maxn)
					{
						if (Random.Range(0, 100) > 90)
						{
							maxn = maxd;
							idx = nis[i];
						}
					}
				}
			}
			else
			{
				this.prevHarvesterWasReverseOrder = true;
				int maxn = 0;
				for (int i = nis.Count-1; i >= 0; i--)
				{
					int maxd = Map.Instance.mapnav.Distance(this.mainBuilding.tile.idx, nis[i]);
					for (int j = 0; j < harvesters.Count; j++)
					{
						int d = Map.Instance.mapnav.Distance(this.harvesters[j].tile.idx, nis[i]);
						if (d < maxd)
						{
							maxd = d;
						}
					}
					if (maxd > maxn)
					{
						maxn = maxd;
						idx = nis[i];
					}
					else if (maxd == maxn)
					{
						if (Random.Range(0, 100) > 90)
						{
							maxn = maxd;
							idx = nis[i];
						}
					}
				}
			}
				
			if (idx >= 0)
			{
				edon -= unitTypes[0].cost;
				GameSession.Instance.PlayPlacementSound(Map.Instance.tiles[idx].go.transform.position);
				CameraController.Instance.LookAt(Map.Instance.tiles[idx].go.transform.position);
				PlaceUnit(Map.Instance.tiles[idx], unitFabs[0], Quaternion.Euler(0, Random.Range(0f, 360f), 0), -1);
			}
			else
			{
				return;
			}
			
			if (edon > 0)
			{
				this.endingPhase = false;
				this.waiting = true;
				this.timer = 0.35f;
			}
		}
		
		/// <summary>
		/// Harvesters need style above 1 and a tile with no land or air unit.
		/// </summary>
		private bool HarvesterPlacementValidation(MapNavKit.MapNavNode node)
		{
			if (!node.IsValid) return false;
			if (Map.Instance.tiles[node.idx].style <= 1) return false;
			if (Map.Instance.tiles[node.idx].landUnit != null) return false;
			if (Map.Instance.tiles[node.idx].airUnit != null) return false;
			return true;
		}
		
		/// <summary>
		/// Carriers may sit over a land unit, but not over a harvester or where an air unit already
		/// is.
		/// </summary>
		private bool CarrierPlacementValidation(MapNavKit.MapNavNode node)
		{
			if (!node.IsValid) return false;
			if (Map.Instance.tiles[node.idx].airUnit != null) return false;
			if (Map.Instance.tiles[node.idx].landUnit != null)
			{
				if (Map.Instance.tiles[node.idx].landUnit.type == Unit.UnitType.Harvester)
				{
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Land units only need the tile's land slot to be free.
		/// </summary>
		private bool LandUnitPlacementValidation(MapNavKit.MapNavNode node)
		{
			if (!node.IsValid) return false;
			if (Map.Instance.tiles[node.idx].landUnit != null) return false;
			return true;
		}
		
	}
}
