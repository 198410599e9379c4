/*
 * Holds one side's state: its main building, its resource count in edon, and its units split into
 * harvesters and combatUnits. At Start it takes the land unit already on its start tile as the
 * main building. PlaceUnit spawns a unit and files it in one of the two lists, and the other
 * methods work from those lists: lookup, counting, turn resets and sound volume. Think and
 * UnitTookDamage are empty virtual hooks for subclasses.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Battlemass
{
	public class Player : MonoBehaviour
	{
		public enum PlayerType
		{
			Local,
			Remote,
			AI
		}
		
		public PlayerType type;
		public Unit mainBuilding;
		public bool isBlue = true;
		public int playerNumber = 1; // 1 or 2
		public int edon = 5;
		public List<Unit> harvesters = new List<Unit>(0);
		public List<Unit> combatUnits = new List<Unit>(0);

		
		protected void Start ()
		{
			// playerNumber 1 uses start index 1 and any other value uses start index 2. If no land
			// unit stands on that tile when Start runs, mainBuilding is null.
			mainBuilding = Map.Instance.tiles[( playerNumber==1 ? Map.Instance.playerStartIdx_1 : Map.Instance.playerStartIdx_2 )].landUnit;
		}
		
#region PUBLIC	
		
		public virtual void Think ()
		{
		}
		
		public virtual void UnitTookDamage (Unit u)
		{
		}
		
		/// <summary>
		/// Only combatUnits is scanned, so harvesters and the main building are never counted. A
		/// unit held by a carrier has been removed from the list and is not counted either.
		/// </summary>
		public int CarriersCount ()
		{
			int count = 0;
			for( int u = 0 ; u < combatUnits.Count ; u++ )	
			{
				if( combatUnits[u].isCarrier )
					count++;
			}
			return count;
		}
		
		/// <summary>
		/// With CarriersCount this always adds up to combatUnits.Count.
		/// </summary>
		public int LandUnitsCount ()
		{
			int count = 0;
			for( int u = 0 ; u < combatUnits.Count ; u++ )	
			{
				if( !combatUnits[u].isCarrier )
					count++;
			}
			return count;
		}
		
		public void UpdateSoundVolume ()
		{
			if( mainBuilding != null )
			{
				mainBuilding.UpdateSoundVolume();
			}
			
			for( int h = 0 ; h < harvesters.Count ; h++ )
			{
				harvesters[h].UpdateSoundVolume();
			}
			
			for( int u = 0 ; u < combatUnits.Count ; u++ )
			{
				combatUnits[u].UpdateSoundVolume();
			}
		}
		
		public int PlaceUnit (Map.Tile tile, GameObject fab, Quaternion rot, int useThisIdent = -1)
		{
			GameObject go = (GameObject) Instantiate( fab );
			go.transform.position = ( tile.node.position+Map.Instance.tileTopOffs );
			go.transform.rotation = rot;
			
			Unit u = go.GetComponent<Unit>();
			// A value of 0 or more is used as the ident as given. Otherwise the shared counter
			// supplies the ident and is then advanced.
			u.ident = ( useThisIdent >-1 ? useThisIdent : GameSession.NextUnitIdent++ );
			u.owner = this;
			u.tile = tile;
			
			// For example, "Tank(Clone)" with ident 5 becomes "Tank() 5".
			go.name = go.name.Replace( "Clone", string.Empty ) + " " + u.ident;
			
			if( u.isCarrier )
			{
				u.tile.airUnit = u;
			}
			else
			{
				u.tile.landUnit = u;
			}
			if( u.type == Unit.UnitType.Harvester )
			{
				harvesters.Add( u );
				Map.Instance.ChangeTileStyle( tile, 1 );
			}
			else
			{
				combatUnits.Add( u );
			}
			
			// If there is props on this tile, destroy them.
			if( u.tile.prop != null )
			{
				Destroy( u.tile.prop );
			}
			if( u.tile.special != null )
			{
				Destroy( u.tile.special );
			}
			
			return u.ident;
		}
		
		/// <summary>
		/// An ident of -1 is the default for Unit.ident, and here it returns the main building.
		/// Harvesters are searched before combatUnits, and null is returned when nothing matches.
		/// </summary>
		public Unit GetUnit (int ident)
		{
			if( ident==-1 )
			{
				return mainBuilding;
			}
			
			for( int i = 0 ; i < harvesters.Count ; i++ )
			{
				if( harvesters[i].ident==ident )
				{
					return harvesters[i];
				}
			}
			
			for( int i = 0 ; i < combatUnits.Count ; i++ )
			{
				if( combatUnits[i].ident==ident )
				{
					return combatUnits[i];
				}
			}
			
			return null;
		}
		
		public void HarvestTile (Unit harvester, Map.Tile tile)
		{
			harvester.hasAttackedThisTurn = true;
			// A tile with a special gives 2 and a plain tile gives 1, so edon 5 becomes 7 or 6.
			edon += ( tile.special != null ? 2 : 1 );
			BattlemassUI.Instance.UpdateEdonNfo();
			
			Map.Instance.HarvestFX( tile );
		}

		public void ResetUnits ()
		{
			// Unlike UpdateSoundVolume, this does not check for null, so the main building must
			// still exist.
			mainBuilding.TurnReset();
			
			for( int i = 0 ; i < harvesters.Count ; i++ )
			{
				harvesters[i].TurnReset();
			}
			
			for( int i = 0 ; i < combatUnits.Count ; i++ )
			{
				combatUnits[i].TurnReset();
			}
		}
		
		#endregion
	}
}
