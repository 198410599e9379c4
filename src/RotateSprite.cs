/*
 * Spins its object about Z while playing (a busy icon); Stop puts the rotation back.
 */
using UnityEngine;

namespace Battlemass
{
	public class RotateSprite : MonoBehaviour {
		public float degreesPerSecond = -360f;

		private Quaternion restRotation;

		public bool IsPlaying { get; private set; }

		public void Play() {
			if(!IsPlaying) {
				restRotation = transform.localRotation;
				IsPlaying = true;
			}
		}

		public void Stop() {
			if(IsPlaying) {
				transform.localRotation = restRotation;
				IsPlaying = false;
			}
		}

		protected void Update() {
			if(IsPlaying) {
				transform.Rotate(0, 0, degreesPerSecond * Time.deltaTime);
			}
		}
	}
}
