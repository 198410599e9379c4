/*
 * Flies one particle-system missile from an offset on the unit to the target along a curve raised
 * one unit at its midpoint. When the tween ends the missile is stopped and, if onHit is still set,
 * a hit effect plays at the target and onHit is called with 0.2 and cleared.
 */
using UnityEngine;
using DG.Tweening;

namespace Battlemass
{
	public class Weapon_Missile : Weapon
	{
		public GameObject missileFXFab;
		public GameObject hitFXFab;
		public Vector3 localStartPos;

		public override void StartFX(Vector3 targetPoint)
		{
			//missileFX
			var missileFX = GameSession.fxHandler.GetWeaponFXParticleSystem(missileFXFab, 0f);
			missileFX.transform.rotation = _tr.rotation;
			missileFX.transform.position = _tr.position + _tr.TransformDirection(localStartPos);
			
			float dist = Vector3.Distance(missileFX.transform.position, targetPoint);
			Vector3[] path =
				new Vector3[] {
					missileFX.transform.position,
					Vector3.MoveTowards(missileFX.transform.position, targetPoint, dist * 0.5f) + Vector3.up,
					targetPoint
				};

			// DOPath begins at the missile's current position, so the waypoints start at 0.1 and
			// end exactly on the target at 1.
			Vector3[] interpolated =
				new Vector3[]
				{
                    Spline.Interp( path, 0.1f),
					Spline.Interp( path, 0.4f),
					Spline.Interp( path, 0.7f),
					Spline.Interp( path, 1f)
				};

			// The DOPath duration in seconds, proportional to distance: a 10-unit shot
			// takes 2 s, or 1 s with fast combat.
			var duration = GameGlobal.Instance.gameSettings.fastCombat ? dist * 0.1f : dist * 0.2f;
			missileFX.transform
				.DOPath(interpolated, duration, PathType.CatmullRom)
				.SetEase(Ease.Linear)
				.OnComplete(() => OnAttackFXMoveCompleted(missileFX, new Vector3(targetPoint.x, targetPoint.y, targetPoint.z)));

			missileFX.gameObject.SetActive(true);
			missileFX.Play();
		}

		void OnAttackFXMoveCompleted(ParticleSystem ps, Vector3 targetPoint)
		{
			GameSession.fxHandler.StopWeaponFX(ps);

			if (onHit != null)
			{
				//hitFX
				var hitFX = GameSession.fxHandler.GetWeaponFXParticleSystem(hitFXFab, 2f);
				hitFX.transform.position = targetPoint;
				hitFX.gameObject.SetActive(true);
				hitFX.Play();

				hitFX.gameObject.GetComponent<LightFlicker>().Play();

				onHit(.2f);
				onHit = null;
			}
		}
	}
}
