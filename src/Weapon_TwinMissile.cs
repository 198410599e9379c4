/*
 * Repeats a single missile shot for every offset in localStartPos: each missile follows a curve
 * lifted one unit at its midpoint and is stopped when its tween finishes. Only the first missile
 * to finish while onHit is set spawns the hit effect and calls onHit with 0.2, because the
 * callback is cleared afterwards.
 */
using UnityEngine;
using DG.Tweening;

namespace Battlemass
{
	public class Weapon_TwinMissile : Weapon
	{
		public GameObject missileFXFab;
		public GameObject hitFXFab;
		public Vector3[] localStartPos;

		public override void StartFX(Vector3 targetPoint)
		{
			for (int i = 0; i < localStartPos.Length; i++)
			{
				//missileFX
				var missileFX = GameSession.fxHandler.GetWeaponFXParticleSystem(missileFXFab, 0f);
				missileFX.transform.rotation = _tr.rotation;
				missileFX.transform.position = _tr.position + _tr.TransformDirection(localStartPos[i]);

				float dist = Vector3.Distance(missileFX.transform.position, targetPoint);
				Vector3[] path =
					new Vector3[] {
						missileFX.transform.position,
						Vector3.MoveTowards(missileFX.transform.position, targetPoint, dist * 0.5f) + Vector3.up,
						targetPoint
					};

				Vector3[] interpolated =
					new Vector3[]
					{
						Spline.Interp( path, 0.1f),
						Spline.Interp( path, 0.4f),
						Spline.Interp( path, 0.7f),
						Spline.Interp( path, 1f)
					};

				var duration = GameGlobal.Instance.gameSettings.fastCombat ? dist * 0.1f : dist * 0.2f;
				missileFX.transform
					.DOPath(interpolated, duration, PathType.CatmullRom)
					.SetEase(Ease.Linear)
					.OnComplete(() => OnAttackFXMoveCompleted(missileFX, new Vector3(targetPoint.x, targetPoint.y, targetPoint.z)));

				missileFX.gameObject.SetActive(true);
				missileFX.Play();
			}
		}

		void OnAttackFXMoveCompleted(ParticleSystem ps, Vector3 targetPoint)
		{
			GameSession.fxHandler.StopWeaponFX(ps);

			// Later missiles find onHit null and just stop without a hit effect.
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
