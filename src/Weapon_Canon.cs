/*
 * Fires a short muzzle flash from an offset on the unit, then 0.09 seconds later plays a hit
 * effect at the stored target and reports the hit once through onHit.
 */
using UnityEngine;
using DG.Tweening;

namespace Battlemass
{
	public class Weapon_Canon : Weapon
	{
		public GameObject weaponFXFab;
		public GameObject hitFXFab;
		public Vector3 localStartPos;
		
		Vector3 targetPoint;
      
		public override void StartFX(Vector3 targetPoint)
		{
			// Flattens the target to muzzle height (unit y plus localStartPos.y) and stores it,
			// since OnHit runs later without arguments.
			targetPoint.y = _tr.position.y + localStartPos.y;
			this.targetPoint = targetPoint;

			//weaponFX
			var weaponFX = GameSession.fxHandler.GetWeaponFXObject(weaponFXFab, .11f);
			weaponFX.transform.rotation = _tr.rotation;
			weaponFX.transform.position = _tr.position + _tr.TransformDirection(localStartPos);
			weaponFX.SetActive(true);

			weaponFX.GetComponent<LightFlicker>().Play();
			weaponFX.GetComponent<MuzzleFX>().Play(1);

			// Unity's Invoke looks OnHit up by name, so renaming that method stops the hit from
			// ever firing.
			Invoke("OnHit", 0.09f);
		}
		
		void OnHit()
		{
			//hitFX
			var hitFX = GameSession.fxHandler.GetWeaponFXParticleSystem(hitFXFab, 2f);
			hitFX.transform.position = targetPoint;
			hitFX.gameObject.SetActive(true);
			hitFX.Play();

			hitFX.gameObject.GetComponent<LightFlicker>().Play();

			if (onHit != null)
			{
				onHit(0f);
				onHit = null;
			}
		}
	}
}
