/*
 * Spins its object about Z while playing (a busy icon); Stop puts the rotation back.
 */
using UnityEngine;

namespace Battlemass
{
	public class RotateSprite : MonoBehaviour {
		public float degreesPerSecond = -360f;

		private Quaternion restRotation;

		private bool playing;

		public void Play() {
			if(!playing) {
				restRotation = transform.localRotation;
				playing = true;
			}
		}

		public void Stop() {
			if(playing) {
				transform.localRotation = restRotation;
				playing = false;
			}
		}

		protected void Update() {
			if(playing) {
				transform.Rotate(0, 0, degreesPerSecond * Time.deltaTime);
			}
		}
	}
}
