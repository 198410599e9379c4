/*
 * Briefly flickers the Light on its object: Play turns it on, varies its intensity around the base
 * value for a moment, then turns it off.
 */
using UnityEngine;

namespace Battlemass
{
	public class LightFlicker : MonoBehaviour {
		public float duration = 0.15f;
		public float variation = 0.5f;

		private Light lightComp;
		private float baseIntensity;
		private float timeLeft;

		protected void Awake() {
			Init();
			if(lightComp != null && timeLeft <= 0f) {
				lightComp.enabled = false;
			}
		}

		public void Play() {
			Init();
			timeLeft = duration;
			lightComp.enabled = true;
			lightComp.intensity = baseIntensity;
		}

		protected void Update() {
			if(timeLeft <= 0f) {
				return;
			}
			timeLeft -= Time.deltaTime;
			if(timeLeft > 0f) {
				lightComp.intensity = baseIntensity * UnityEngine.Random.Range(1f - variation, 1f + variation);
			} else {
				lightComp.intensity = baseIntensity;
				lightComp.enabled = false;
			}
		}

		private void Init() {
			if(lightComp == null) {
				lightComp = GetComponent<Light>();
				baseIntensity = lightComp != null ? lightComp.intensity : 0f;
			}
		}
	}
}
