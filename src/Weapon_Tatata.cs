/*
 * Plays a burst from two muzzle children and, at the same moment, a hit effect at the target, then
 * reports the hit through onHit with a delay that halves in fast combat.
 */
using UnityEngine;
using DG.Tweening;

namespace Battlemass
{
	public class Weapon_Tatata : Weapon
	{
		public GameObject weaponFXFab;
		public GameObject hitFXFab;
		public Vector3 localStartPos;
      
		public override void StartFX(Vector3 targetPoint)
		{
			// Either 0.5 or 1 second; it goes to the FX handler for both effects and to onHit.
			var hitDelay = GameGlobal.Instance.gameSettings.fastCombat? 0.5f : 1f;
			targetPoint.y = _tr.position.y + localStartPos.y;
			//weaponFX
			var weaponFX = GameSession.fxHandler.GetWeaponFXObject(weaponFXFab, hitDelay);
			weaponFX.transform.rotation = _tr.rotation;
			weaponFX.transform.position = _tr.position + _tr.TransformDirection(localStartPos);
			weaponFX.SetActive(true);

			weaponFX.GetComponent<LightFlicker>().Play();
			// Child order matters: children 0 and 1 of the weapon prefab must each carry a
			// MuzzleFX.
			weaponFX.transform.GetChild(0).GetComponent<MuzzleFX>().Play(GameGlobal.Instance.gameSettings.fastCombat? 5 : 10);
			weaponFX.transform.GetChild(1).GetComponent<MuzzleFX>().Play(GameGlobal.Instance.gameSettings.fastCombat ? 5 : 10);

			//hitFX
			var hitFX = GameSession.fxHandler.GetWeaponFXParticleSystem(hitFXFab, hitDelay);
			hitFX.transform.position = targetPoint;
			hitFX.gameObject.SetActive(true);
			hitFX.Play();

			hitFX.gameObject.GetComponent<LightFlicker>().Play();

			if (onHit != null)
			{
				onHit(hitDelay);
				onHit = null;
			}
		}
	}
}
