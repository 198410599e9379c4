/*
 * Launches one missile per entry in localStartPos, each from its own offset, along a four-point
 * curve that stays at least as high as the higher of start and target before dropping onto the
 * target. Every missile is stopped when its tween ends, but only the first to arrive while onHit
 * is still set plays the hit effect and reports the hit, since the callback is cleared after that
 * call. An empty localStartPos fires nothing and never reports.
 */
using UnityEngine;
using DG.Tweening;

namespace Battlemass
{
    public class Weapon_Tweeters : Weapon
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
                // First bend at 20% of the way, lifted to the higher of start and target height;
                // for example, start y 2 and target y 0 give y 2.
                var pointUp = Vector3.MoveTowards(missileFX.transform.position, targetPoint, dist * 0.2f);
                pointUp.y = (missileFX.transform.position.y > targetPoint.y ? missileFX.transform.position.y : targetPoint.y);

                var pointUp2 = Vector3.MoveTowards(missileFX.transform.position, targetPoint, dist * 0.5f);
                // Second bend at the midpoint: start height when the start is higher, otherwise
                // 0.1 above the target; start y 0 and target y 3 give 3.1.
                pointUp2.y = missileFX.transform.position.y > targetPoint.y ? missileFX.transform.position.y : targetPoint.y + 0.1f;

                Vector3[] path =
                    new Vector3[] {
                        missileFX.transform.position,
                        pointUp,
                        pointUp2,
                        targetPoint
                    };

                Vector3[] interpolated =
                    new Vector3[]
                    {
                        Spline.Interp( path, 0.1f),
                        Spline.Interp( path, 0.3f),
                        Spline.Interp( path, 0.5f),
                        Spline.Interp( path, 0.7f),
                        Spline.Interp( path, 1f)
                    };

                // DOPath duration in seconds, scaled by each missile's own distance, so missiles
                // from different offsets may land at slightly different times.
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
