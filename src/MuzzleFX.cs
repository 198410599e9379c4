/*
 * Muzzle flash: Play(n) shows and hides its renderer n times at a fixed interval, ending hidden.
 */
using UnityEngine;

namespace Battlemass
{
	public class MuzzleFX : MonoBehaviour {
		// Seconds the flash stays on, and then off, in each flash.
		public float interval = 0.05f;

		private Renderer rend;
		private int flashesLeft;
		private float timer;

		protected void Awake() {
			rend = GetComponent<Renderer>();
			if(rend != null && flashesLeft == 0) {
				rend.enabled = false;
			}
		}

		public void Play(int n) {
			if(rend == null) {
				rend = GetComponent<Renderer>();
			}
			flashesLeft = n;
			timer = interval;
			rend.enabled = n > 0;
		}

		protected void Update() {
			if(flashesLeft <= 0) {
				return;
			}
			timer -= Time.deltaTime;
			while(timer <= 0f && flashesLeft > 0) {
				timer += interval;
				if(rend.enabled) {
					rend.enabled = false;
					flashesLeft --;
				} else {
					rend.enabled = true;
				}
			}
		}
	}
}
