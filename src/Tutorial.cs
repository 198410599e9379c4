/*
 * Runs a scripted tutorial as a small state machine. Each TutorialNext call advances tutorialStep
 * and runs the matching case. Init must run first, because later steps read
 * player1.combatUnits[0], player1.harvesters[0] and player2.combatUnits[0]. Most steps show a
 * message and wait for TutorialNext to be called again from outside. Steps 5 and 7 advance by
 * themselves through TutorialWaitedNext once the unit's action completes, and step 10 advances
 * through a timed Invoke. The final step, 18, ends the session.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Battlemass
{
	public class Tutorial : MonoBehaviour
	{
		public GameObject resource;
		/// <summary>
		/// Starts at -1 so that the first TutorialNext increments it to 0.
		/// </summary>
		private int tutorialStep = -1;


		public void Init ()
		{
			// Resetting here lets a second Init restart the script from case 0.
			tutorialStep = -1;
			
			// Later steps expect player1 to hold exactly one harvester and one combat unit, so of
			// these two prefabs one must build a harvester and the other must not.
			GameSession.Instance.player1.PlaceUnit( Map.Instance.tiles[196], GameSession.Instance.blueUnitFabs[2], Quaternion.identity );
			GameSession.Instance.player1.PlaceUnit( Map.Instance.tiles[67], GameSession.Instance.blueUnitFabs[0], Quaternion.identity );
			
			// Steps 3 and 5 use this as player2.combatUnits[0], so it must not be a harvester.
			GameSession.Instance.player2.PlaceUnit( Map.Instance.tiles[216], GameSession.Instance.redUnitFabs[3], Quaternion.identity );
		}
		
		public void TutorialNext ()
		{
			tutorialStep++;
			// Any value above 18 matches no case and does nothing.
			switch( tutorialStep )
			{
				case 0:
					GameSession.Instance.ClearSelectedUnit();
					BattlemassUI.Instance.TutorialMessage( 0.5f, "This tutorial will teach you about the interface and game mechanics of the game.\n\nYou can exit the tutorial at any time by pressing the Esc key and choosing to quit." );
					break;
	
				case 1:
					// Selects the opponent's base, which Player.Start took from player2's start
					// tile.
					GameSession.Instance.SetSelectedUnit( GameSession.Instance.player2.mainBuilding );
					BattlemassUI.Instance.TutorialMessage( 0, "The goal is simple, destroy your opponent's <color=red>Base</color> before he destroys yours." );
					break;
					
				case 2:
					GameSession.Instance.ClearSelectedUnit();
					BattlemassUI.Instance.TutorialMessage( 0.5f, "The game is played in turns. Each player gets a turn that consists of three phases.\n\n<b>Combat</b>: Move and attack units\n<b>Harvest</b>: Gather resources\n<b>Build</b>: Place new Units or Harvesters" );
					break;
					
				case 3:
					GameSession.Instance.SetSelectedUnit( GameSession.Instance.player1.combatUnits[0] );
					// Highlights the target that step 5 then attacks.
					GameSession.Instance.ShowTargetHighlighting( GameSession.Instance.player2.combatUnits[0] );
					CameraController.Instance.SetZoomDistance( 0.3f );
					BattlemassUI.Instance.TutorialMessage( 0, "During the <b>Combat Phase</b> you will move your Units and use them to attack the opponent's Units, Harvesters and Base.\n\nRemember, the goal is to destroy his Base." );
					break;
					
				case 4:
					BattlemassUI.Instance.TutorialMessage( 0, "Units that are in range to be attacked will glow <color=red>Red</color> when you move focus over them. Units that can't be attacked will have a grey shade.\n\nNot only distance between Units, but also the height between the Units, will determine if one Unit can attack another." );
					break;
					
				case 5:
					BattlemassUI.Instance.HideTutorialMessage();
					GameSession.Instance.ClearTargetHighlighting();
					// The last argument is false, so CanAttackTarget must allow this attack from
					// the unit's starting tile. If it does not, AttackUnit returns without calling
					// back and nothing moves the tutorial on.
					GameSession.Instance.player1.combatUnits[0].AttackUnit( GameSession.Instance.player2.combatUnits[0], TutorialWaitedNext, false );
					break;
					
				case 6:
					BattlemassUI.Instance.TutorialMessage( 0, "Units can only move a certain amount of tiles per turn and only attack once per turn. You may move and attack interchangeably.\n\nMoving over a tile with a tree or resource on it will reduce the amount of moves the Unit has by one and destroy that object." );
					break;
					
				case 7:
					BattlemassUI.Instance.HideTutorialMessage();

					// The unit walks onto tiles 178 and then 160. The callback fires when the path
					// ends or the unit runs out of moves, whichever comes first.
					GameSession.Instance.player1.combatUnits[0].Move( new List<int>( new int[]{178, 160} ), TutorialWaitedNext );
					break;
					
				case 8:
					GameSession.Instance.SetPhase( Phase.Harvest );
					GameSession.Instance.SetSelectedUnit( GameSession.Instance.player1.harvesters[0] );
					// TutorialMark is called with an index to show a mark and with false to clear
					// it. Each mark set here is cleared at the start of a later step, for example
					// mark 2 is set in step 12 and cleared in step 13.
					BattlemassUI.Instance.TutorialMark( 0 );
					BattlemassUI.Instance.TutorialMessage( 0, "When done, click on the <b>next phase</b> button to move on to the <b>Harvest</b> phase. During this phase you can choose to harvest one tile for each of your Harvesters and your Base. You may only harvest the tiles marked around the building that is selected." );
					break;
					
				case 9:
					// Flashes the resource object the player must assign in the inspector. Step 10
					// switches this highlight off again.
					resource.GetComponent<HighlightingSystem.Highlighter>().FlashingOn( Color.yellow, new Color(0f,1f,1f,0f) );
					CameraController.Instance.SetTarget( resource.transform );
					BattlemassUI.Instance.TutorialMark( 0, false );
					BattlemassUI.Instance.TutorialMessage( 0, "Harvesting a Tile will lower that tile but not destroy any Unit on that tile. The tiles under a Harvester and the Base can't be harvested.\n\nEach tile will provide 1 resource while a tile with an extra resource indicated on it will result in 2 resources." );
					break;
					
				case 10:
					GameSession.Instance.ClearSelectedUnit();
					resource.GetComponent<HighlightingSystem.Highlighter>().Off();
					BattlemassUI.Instance.HideTutorialMessage();
					// Harvests tile 69 for the player, which adds 1 or 2 edon depending on whether
					// the tile has a special.
					GameSession.Instance.player1.HarvestTile( GameSession.Instance.player1.harvesters[0], Map.Instance.tiles[69] );
					// Invoke looks the method up by its string name, so renaming TutorialNext
					// stops this from working.
					Invoke( "TutorialNext", 1f );
					break;
					
				case 11:
					BattlemassUI.Instance.TutorialMark( 1 );
					BattlemassUI.Instance.TutorialMessage( 0.5f, "The amount of resources you have are indicated to the left-hand side of the screen.\n\nThese resources are used in the <b>Build Phase</b> to place new Units or Harvesters." );
					break;
					
				case 12:
					BattlemassUI.Instance.TutorialMark( 1, false );
					GameSession.Instance.SetPhase( Phase.Build );
					GameSession.Instance.SetSelectedUnit( GameSession.Instance.player1.mainBuilding );
					BattlemassUI.Instance.TutorialMark( 2 );
					BattlemassUI.Instance.TutorialMessage( 0, "During the <b>Build Phase</b> you will use resources to place new Units around your Base or new Harvesters on a tile in range of your Base and other Harvesters belonging to you.\n\nWith the Base selected, click on the <b>Build</b> button in the Unit's info panel." );
					break;
					
				case 13:
					BattlemassUI.Instance.TutorialMark( 2, false );
					BattlemassUI.Instance.TutorialMark( 3 );
					GameSession.Instance.SetSelectedUnit( GameSession.Instance.player1.combatUnits[0] );
					BattlemassUI.Instance.TutorialMessage( 0.5f, "Each Unit has a certain amount of <b>Health Points</b>. The Unit is destroyed when this reaches zero." );
					break;
					
				case 14:
					BattlemassUI.Instance.TutorialMark( 3, false );
					BattlemassUI.Instance.TutorialMark( 4 );
					BattlemassUI.Instance.TutorialMessage( 0.5f, "A Unit can move a certain number of tiles per turn, as indicated by this number. Note that moving onto a tile with a tree or extra resource will consume an additional move.\n\nSome units, like the carrier, uses moves for other tasks too." );
					break;
					
				case 15:
					BattlemassUI.Instance.TutorialMark( 4, false );
					BattlemassUI.Instance.TutorialMark( 5 );
					BattlemassUI.Instance.TutorialMessage( 0.5f, "Here you can see how much damage the Unit will do when it attacks another. The yellow bar next to it indicates how far up or down from its own position, in tile height steps, a Unit may attack. If this bar is grey it means the Unit can only attack another Unit that is on the same height as it." );
					break;
					
				case 16:
					BattlemassUI.Instance.TutorialMark( 5, false );
					BattlemassUI.Instance.TutorialMark( 6 );
					BattlemassUI.Instance.TutorialMessage( 0.5f, "Finally you see the range at which this Unit may attack. This is the minimum and maximum tile distance from the Unit and its target. There is a minimum distance since some Units can't attack Units directly next to it. Note that flying units, like the carrier, can't attack Units under it and can't be attacked by that unit." );
					break;
					
				case 17:
					BattlemassUI.Instance.TutorialMark( 6, false );
					GameSession.Instance.ClearSelectedUnit();
					BattlemassUI.Instance.TutorialMessage( 0.5f, "… and that is the basics of the game, now go win some matches." );
					break;

				case 18:
					GameSession.Instance.QuitSession();
					break;
			}
		}
		
		/// <summary>
		/// The arguments are ignored. The signature only exists so this method fits the
		/// GeneralCallback that both Move and AttackUnit expect.
		/// </summary>
		private void TutorialWaitedNext (params object[] args)
		{
			Invoke( "TutorialNext", 1f );
		}
	}
}
