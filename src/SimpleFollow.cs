/*
 * Keeps its object at the position of a target transform, after the frame's movement is done.
 */
using UnityEngine;

namespace Battlemass
{
	public class SimpleFollow : MonoBehaviour {
		private Transform target;

		public void SetTarget(Transform target) {
			this.target = target;
		}

		protected void LateUpdate() {
			if(target != null) {
				transform.position = target.position;
			}
		}
	}
}
