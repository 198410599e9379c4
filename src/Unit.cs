/*
 * Represents one piece on the board. Its stats are set in the inspector, and its per-turn state is
 * kept in non-serialized fields. Move walks a path one tile per DOTween step, and
 * OnMoveStepCompleted chains the steps until the path ends or moves run out. While a path is set,
 * Update tilts the unit on ramps and shapes the move sound. An attack turns the unit, plays the
 * Weapon effect and applies damage after the delay the weapon reports, then calls the completion
 * callback. Carriers take the land unit below them into a hidden cargo and drop it again.
 * LinkWithTile keeps the link between unit and tile consistent in both directions.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DG.Tweening;

namespace Battlemass
{
	public class Unit : MonoBehaviour
	{
		public const float MoveSpeed = 0.6f;
		public const float RotateSpeed = 0.15f;
		
		public enum UnitType
		{
			Base,
			Harvester,
			Unit
		}
		
		public UnitType type = UnitType.Unit;
		public string screenName = string.Empty;
		public string description = string.Empty;
		public int cost = 0;
		public int health = 0;
		public int moves = 0;
		public int attack = 0;
		public int minRange = 0;
		public int maxRange = 0;
		public int attackHeightVariance = 0;
		public bool isCarrier = false;
		public Sprite image;
		public AudioSource loopSound;
		public AudioSource moveSound;
		public AudioSource actionSound;
		
		[NonSerialized] public Player owner;
		/// <summary>
		/// -1 until PlaceUnit assigns an ident. Player.GetUnit treats -1 as the main building.
		/// </summary>
		[NonSerialized] public int ident = -1;
		[NonSerialized] public Map.Tile tile;
		[NonSerialized] public int currentHealth = 0;
		[NonSerialized] public int movesAvailable = 0;
		[NonSerialized] public bool hasAttackedThisTurn;

		/// <summary>
		/// While carried, the unit is off its tile, out of its owner's combatUnits and deactivated.
		/// </summary>
		[NonSerialized] public Unit carriedUnit;
		
		private Transform _tr;
		private GeneralCallback onActionCompleted;
		private Vector3 orig = Vector3.zero;
		private Vector3 dest = Vector3.zero;
		/// <summary>
		/// Non-null only while a move is running, which is what Update checks to run the tilt and
		/// move sound.
		/// </summary>
		private List<int> path;
		private int pathIdx = -1;
		
		[NonSerialized] public int moveDeadLock = 0;
		private Unit combatTarget;
		private Weapon weapon;
		/// <summary>
		/// Used by attackers: z pulls the hit point toward the attacker and y raises it above this
		/// unit's pivot. The y value also places the explosion when this unit dies.
		/// </summary>
		public Vector3 attackHitOffset = new Vector3(0,0.3f,0.1f);
		private bool attackFXCompleted;
		/// <summary>
		/// Seconds left before a pending hit lands. It counts down in Update, and damage is applied
		/// when it reaches zero.
		/// </summary>
		private float damageTimer;

		private Transform cargo;
		
		private Vector3 endPointToReach = Vector3.zero;
		/// <summary>
		/// 1 means the pitch is rising, 0 means it is held until the unit nears the end of its
		/// path, -1 means it is falling, and -2 means the sound is finished.
		/// </summary>
		private int pitchDirection;
		
		private Vector3 _smoothedNormal = Vector3.up;
		
		
		protected void Awake ()
		{
			_tr = transform;
			// Runtime copies of the inspector stats, which TurnReset later restores to full.
			currentHealth = health;
			movesAvailable = moves;
			hasAttackedThisTurn = false;
			
			weapon = GetComponentInChildren<Weapon>();
			
			if( isCarrier )
			{
				// A carrier needs a child named "cargo". Without one, FindChild returns null and
				// the next line throws.
				cargo = transform.FindChild( "cargo" );
				cargo.gameObject.SetActive( false );
			}
		}
		
		

		protected void Start ()
		{
			UpdateSoundVolume();
		}
		
		protected void Update ()
		{
			if( path != null )
			{
				UpdateUnitTilt();
				UpdateMoveSound();
			}
			
			if( damageTimer > 0 )
			{
				damageTimer -= Time.deltaTime;
				if( damageTimer <= 0 )
				{
					damageTimer = 0;
					ApplyDamageToTarget();
				}
			}
		}
		
		private void UpdateUnitTilt ()
		{
			// Carriers, and steps between tiles of equal height, keep their DOTween height and
			// rotation unchanged.
			if( isCarrier || dest.y == orig.y )
				return;

			Vector3 pos = _tr.position;
			// The ray starts 10 units above the unit and reaches 50 units down, and only ramp
			// colliders are hit, so the unit follows the ramp surface.
			pos.y += 10;

			RaycastHit hit;
			if( Physics.Raycast( pos, -Vector3.up, out hit, 50, 1<<GameSession.rampsLayer ) )
			{
				pos.y -= hit.distance;
				_tr.position = pos + Map.Instance.tileTopOffs;
					
				// Blends toward the surface normal at 10 times deltaTime per frame. At 60 fps that
				// is about one sixth of the remaining gap each frame.
				_smoothedNormal = Vector3.Lerp( _smoothedNormal, hit.normal, 10 * Time.deltaTime );
			}
			else
			{
				// Off a ramp the unit snaps height: before half of the step it stays at orig.y,
				// after that at dest.y (squared ratio 0.25 equals half distance remaining).
				float distDiff = ( dest-_tr.position ).sqrMagnitude / ( dest-orig ).sqrMagnitude;
				pos.y = ( distDiff >= 0.25f ? orig.y : dest.y );
				_tr.position = pos;
				
				_smoothedNormal = Vector3.Lerp( _smoothedNormal, Vector3.up, 10 * Time.deltaTime );
			}

			Quaternion rot = Quaternion.FromToRotation( Vector3.up, _smoothedNormal );
			// Applies the tilt while keeping the current heading about the vertical axis.
			transform.rotation = rot * Quaternion.Euler( 0, transform.rotation.eulerAngles.y, 0 );
		}
		
#region PUBLIC
		
		public void TurnReset ()
		{
			movesAvailable = moves;
			hasAttackedThisTurn = false;
			moveDeadLock = 0;
			// The carried unit is in none of the owner's lists, so Player.ResetUnits cannot reach
			// it and it is reset here instead.
			if( carriedUnit != null )
			{
				carriedUnit.movesAvailable = carriedUnit.moves;
				carriedUnit.hasAttackedThisTurn = false;
				carriedUnit.moveDeadLock = 0;
			}
		}
		
		public bool CanReachTileIgnoringUnits (int idx)
		{
			// Succeeds exactly when GetPath returns a non-empty list.
			List<int> path = Map.Instance.GetPath( tile.idx, idx, isCarrier, null, true, null );
			if( path.Count > 0 )
				return true;
			
			return false;
		}
		
		/// <summary>
		/// Always clears the old tile's slot before taking the new one, and passing null only
		/// detaches the unit. Carriers use airUnit and other units use landUnit, so a carrier and a
		/// land unit can share one tile.
		/// </summary>
		public void LinkWithTile (Map.Tile t)
		{
			if( isCarrier )
			{
				if( tile != null )
				{
					tile.airUnit = null;
					tile = null;
				}
				if( t != null )
				{
					tile = t;
					tile.airUnit = this;
				}
			}
			else
			{
				if( tile != null )
				{
					tile.landUnit = null;
					tile = null;
				}
				if( t != null )
				{
					tile = t;
					tile.landUnit = this;
				}
			}
		}
		
		
		public void UpdateSoundVolume ()
		{
			if( loopSound != null )
			{
				loopSound.volume = GameGlobal.Instance.gameSettings.fxVolume;
				// A volume of zero or less also mutes the source.
				loopSound.mute = ( GameGlobal.Instance.gameSettings.fxVolume <= 0 );
			}
			
			if( moveSound != null )
			{
				moveSound.volume = GameGlobal.Instance.gameSettings.fxVolume;
				moveSound.mute = ( GameGlobal.Instance.gameSettings.fxVolume <= 0 );
			}
			
			if( actionSound != null )
			{
				actionSound.volume = GameGlobal.Instance.gameSettings.fxVolume;
				actionSound.mute = ( GameGlobal.Instance.gameSettings.fxVolume <= 0 );
			}
		}
		
		public void Move (List<int> path, GeneralCallback completionCallback)
		{
			// The unit is detached from every tile for the whole move and relinked at the last
			// tile it reaches.
			LinkWithTile( null );
			
			onActionCompleted = completionCallback;
			this.path = path;
			pathIdx = 0;
			
			orig = _tr.position;
			// path[0] is the first tile stepped onto, and each entry costs at least one move.
			dest = Map.Instance.tiles[path[pathIdx]].node.position + Map.Instance.tileTopOffs;

			_tr.DOLookAt( new Vector3(dest.x, _tr.position.y, dest.z), RotateSpeed, AxisConstraint.None, null );
			// Each tile takes 0.3 s with fastMove and MoveSpeed, 0.6 s, otherwise.
			_tr.DOMove( dest, ( GameGlobal.Instance.gameSettings.fastMove ? 0.3f : MoveSpeed ) ).SetEase( Ease.Unset ).OnComplete( OnMoveStepCompleted );
			
			if( moveSound != null )
			{
				// This is the final path tile even if the moves run out earlier, and the pitch
				// fall waits to get near it.
				endPointToReach = Map.Instance.tiles[path[path.Count-1]].node.position + Map.Instance.tileTopOffs;
				moveSound.pitch = 0;
				moveSound.Play();
				pitchDirection = 1;
			}
		}
		
		private void OnMoveStepCompleted ()
		{
			// A tile with a prop or special costs one extra move if any are left. With 3 moves,
			// stepping onto a tree leaves 1, and one more plain step leaves 0, so the move ends
			// after two tiles.
			movesAvailable--;
			if( !isCarrier )
			{
				if( Map.Instance.tiles[path[pathIdx]].prop != null )
				{
					if( movesAvailable > 0 )
					{
						movesAvailable--;
					}
					Map.Instance.DestroyProp( path[pathIdx] );
					GameSession.fxHandler.StartPropExplosion( Map.Instance.tiles[path[pathIdx]].node.position );
				}
				else if( Map.Instance.tiles[path[pathIdx]].special != null )
				{
					if( movesAvailable > 0 )
					{
						movesAvailable--;
					}
					Map.Instance.DestroyProp( path[pathIdx] );
					GameSession.fxHandler.StartSpecialExplosion( Map.Instance.tiles[path[pathIdx]].node.position );
				}
			}
			
			pathIdx++;
			// Stops when the path is used up or no moves remain.
			if( pathIdx < path.Count && movesAvailable > 0 )
			{
				orig = _tr.position;
				dest = Map.Instance.tiles[path[pathIdx]].node.position + Map.Instance.tileTopOffs;

				_tr.DOLookAt( new Vector3(dest.x, _tr.position.y, dest.z), RotateSpeed, AxisConstraint.None, null );
				_tr.DOMove( dest, ( GameGlobal.Instance.gameSettings.fastMove ? 0.3f : MoveSpeed ) ).SetEase( Ease.Unset ).OnComplete( OnMoveStepCompleted );
			}
			else
			{
				// pathIdx has already been incremented, so pathIdx-1 is the last tile actually
				// reached.
				tile = Map.Instance.tiles[path[pathIdx-1]];
				LinkWithTile( tile );
				
				if( onActionCompleted != null )
				{
					onActionCompleted();
				}
				onActionCompleted = null;
				
				path = null;
				
				if( moveSound != null )
				{
					moveSound.Stop();
				}
			}
		}
		
		private void UpdateMoveSound ()
		{
			if( moveSound == null )
				return;
			
			if( pitchDirection > 0 )
			{
				// Rising by deltaTime/0.25 takes the pitch from 0 to 1 in a quarter second. The
				// fall below uses the same rate.
				moveSound.pitch += Time.deltaTime / 0.25f;
				if( moveSound.pitch >= 1 )
				{
					moveSound.pitch = 1;
					pitchDirection = 0;
				}
			}
			else if( pitchDirection > -2 )
			{
				if( pitchDirection == 0 )
				{
					// A squared distance under 0.3 means the unit is within about 0.55 units of
					// the end point.
					if( (endPointToReach-_tr.position).sqrMagnitude < 0.3f )
					{
						pitchDirection = -1;
					}
				}
				else
				{
					moveSound.pitch -= Time.deltaTime / 0.25f;
					if( moveSound.pitch <= 0 )
					{
						moveSound.pitch = 0;
						pitchDirection = -2;
					}
				}
			}
		}
		
		/// <summary>
		/// Toggles the cargo: a carrier that holds a unit drops it on its tile, and an empty one
		/// picks up the land unit on its tile.
		/// </summary>
		public void CarrierAction (GeneralCallback completionCallback)
		{
			onActionCompleted = completionCallback;
			if( carriedUnit != null )
			{
				DropUnit();
			}
			else
			{
				PickUpUnit();
			}
		}
		
		public void PickUpUnit ()
		{
			// tile.landUnit must not be null here, or the following calls fail. The action costs
			// one move.
			movesAvailable--;
			carriedUnit = tile.landUnit;
			owner.combatUnits.Remove( carriedUnit );
			carriedUnit.LinkWithTile( null );
			carriedUnit.gameObject.SetActive( false );
			// The unit is parked far off the board while it is hidden.
			carriedUnit.transform.position = new Vector3( 100, 100, 100 );
			
			cargo.localPosition = new Vector3( cargo.localPosition.x, 0, cargo.localPosition.z );
			cargo.gameObject.SetActive( true );
			cargo.DOLocalMoveY( 0.7265288f, ( GameGlobal.Instance.gameSettings.fastMove ? 0.3f : MoveSpeed ) ).SetEase( Ease.Unset ).OnComplete( OnPickupCompleted );
			
			if( actionSound != null )
			{
				actionSound.Play();
			}
		}
		
		public void DropUnit ()
		{
			movesAvailable--;
			cargo.localPosition = new Vector3( cargo.localPosition.x, 0.7265288f, cargo.localPosition.z );
			cargo.gameObject.SetActive( true );
			cargo.DOLocalMoveY( 0, ( GameGlobal.Instance.gameSettings.fastMove ? 0.3f : MoveSpeed ) ).SetEase( Ease.Unset ).OnComplete( OnDropCompleted );

			// Dropping destroys any prop or special on the tile, as moving onto it would, but
			// costs no extra move.
			if( tile.prop != null )
			{
				Map.Instance.DestroyProp( tile.idx );
				GameSession.fxHandler.StartPropExplosion( tile.node.position );
			}
			else if( tile.special != null )
			{
				Map.Instance.DestroyProp( tile.idx );
				GameSession.fxHandler.StartSpecialExplosion( tile.node.position );
			}
			
			if( actionSound != null )
			{
				actionSound.Play();
			}
		}
		
		private void OnPickupCompleted ()
		{
			if( actionSound != null )
			{
				actionSound.Stop();
			}
			// No null check is made here, so a completion callback must be supplied.
			onActionCompleted();
		}
		
		private void OnDropCompleted ()
		{
			if( actionSound != null )
			{
				actionSound.Stop();
			}
			
			owner.combatUnits.Add( carriedUnit );
			carriedUnit.LinkWithTile( tile );
			carriedUnit.transform.position = tile.node.position + Map.Instance.tileTopOffs;
			carriedUnit.gameObject.SetActive( true );

			// The dropped unit is passed to the callback, and carriedUnit is cleared only after
			// the callback returns.
			onActionCompleted( carriedUnit );
			carriedUnit = null;
			cargo.gameObject.SetActive( false );
		}
		
		public void TakeDamage (int damage)
		{
			// currentHealth can go below zero, and any value of 0 or less counts as destroyed.
			currentHealth -= damage;
			if( currentHealth <= 0 )
			{
				GameSession.Instance.OnBeforeUnitDestroyed( this );
				if( type == UnitType.Unit )
				{
					owner.combatUnits.Remove( this );
					Destroy( gameObject );
					GameSession.fxHandler.StartUnitExplosion( new Vector3(_tr.position.x,_tr.position.y+attackHitOffset.y+(isCarrier?0.2f:0),_tr.position.z), owner.isBlue );
				}
				else if( type == UnitType.Harvester )
				{
					owner.harvesters.Remove( this );
					if( tile.node.tileHeight > 0 )
					{
						// A height of 1 gives style 3, and heights of 2 and above give style 4
						// because of the clamp.
						Map.Instance.ChangeTileStyle( tile, Mathf.Clamp(tile.node.tileHeight+2,2,4) );
					}
					Destroy( gameObject );
					GameSession.fxHandler.StartBuildingExplosion( new Vector3(_tr.position.x,_tr.position.y+attackHitOffset.y,_tr.position.z), owner.isBlue );
				}
				else if( type == UnitType.Base )
				{
					GameSession.Instance.OnBaseDestroyed( owner, 2f, false );
					Destroy( gameObject );
					GameSession.fxHandler.StartBuildingExplosion( new Vector3(_tr.position.x,_tr.position.y+0.75f,_tr.position.z), owner.isBlue );
				}
				// Unity's Destroy only takes effect at the end of the frame, so the unit can still
				// unlink from its tile and be reported after the call.
				LinkWithTile( null );
				
				GameSession.Instance.OnAfterUnitDestroyed( this );
			}
			else
			{
				owner.UnitTookDamage( this );
			}
		}
		
		/// <summary>
		/// Can this unit attack the target from its current tile.
		/// </summary>
		/// <returns><c>true</c> if this instance can attack the target; otherwise, <c>false</c>.</returns>
		/// <param name="target">Target.</param>
		public bool CanAttackTarget (Unit target)
		{
			if( attack == 0 )
				return false;
			if( maxRange == 0 )
				return false;
			if( hasAttackedThisTurn )
				return false;
			if( target.owner == owner )
				return false;
			
			int dist = Map.Instance.mapnav.Distance( tile.idx, target.tile.idx );
			if( dist < minRange || dist > maxRange )
				return false;
			
			// A carrier target counts as 3 height steps higher, and a carrier attacker gets 3 more
			// steps of allowance. A land unit at height 1 with variance 1 cannot hit a carrier at
			// height 1, since the difference is 3 and the limit is 1. A carrier at height 1 with
			// variance 0 can hit a land unit at height 1, since the difference is 1 and the limit
			// is 3.
			int heightDiff = Mathf.Abs( tile.node.tileHeight - (target.tile.node.tileHeight + ( target.isCarrier ? 3 : 0 )) );
			if( heightDiff > attackHeightVariance + ( isCarrier ? 3 : 0 ) )
				return false;
			
			return true;
		}
		
		public void AttackUnit (Unit target, GeneralCallback completionCallback, bool testattack = false)
		{
			// testattack set to true skips every check in CanAttackTarget.
			if( !CanAttackTarget( target ) && !testattack )
				return;
			
			hasAttackedThisTurn = true;
			onActionCompleted = completionCallback;

			combatTarget = target;
			Vector3  point = target.transform.position;
			// Aims at the target's position, moved toward this unit by attackHitOffset.z and
			// raised by attackHitOffset.y.
			point = Vector3.MoveTowards( point, _tr.position, target.attackHitOffset.z );
			point.y = target.transform.position.y + target.attackHitOffset.y;
			AttackAtPoint( point );
		}
		
		public void AttackAtPoint (Vector3 point)
		{
			_tr.DOLookAt( new Vector3(point.x, _tr.position.y, point.z), RotateSpeed, AxisConstraint.None, null ).OnComplete( delegate
			{
				OnAttackTurnCompleted( point );
			});
		}
		
		private void OnAttackTurnCompleted (Vector3 point)
		{
			attackFXCompleted = false;
			weapon.PlayFX( point, OnWeaponFXHit );
		}
		
		private void OnWeaponFXHit (params object[] args)
		{
			// Only the first hit callback of an attack counts, and any later ones are ignored.
			if( attackFXCompleted )
				return;
			
			attackFXCompleted= true;
			damageTimer = (float) args[0];
			
			// A delay of zero applies damage at once, and a positive delay is counted down in
			// Update.
			if( damageTimer == 0 )
			{
				ApplyDamageToTarget();
			}
		}
		
		private void ApplyDamageToTarget ()
		{
			// If there is no target, the method returns before the completion callback is called.
			if( combatTarget == null )
				return;
			combatTarget.TakeDamage( attack );
			
			if( onActionCompleted != null )
			{
				onActionCompleted();
			}
			onActionCompleted = null;
			combatTarget = null;
		}
		
#endregion
	}
}
