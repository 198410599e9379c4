using UnityEngine;

namespace Battlemass
{
	/// <summary>
	/// Base for unit weapon effects. Subclasses play the effect in StartFX and call onHit with the
	/// damage delay.
	/// </summary>
	public class Weapon : MonoBehaviour
	{
		protected Transform _tr;
		protected GeneralCallback onHit;
		
		
		protected void Awake ()
		{
			_tr = gameObject.transform;	
		}
		
#region PUBLIC
		
		/// <summary>
		/// Plays the FX on this weapon.
		/// </summary>
		/// <param name="targetPoint">Target point.</param>
		/// <param name="onHit"><para>Called when the weapon hits the target.</para>
		/// <para>Callback returns:</para>
		/// <para>[O1]: (float) Time in seconds until damage should occur at the target unit. If zero or less, damage will be applied immediatly.</para>
		/// </param>
		public void PlayFX (Vector3 targetPoint, GeneralCallback onHit)
		{
			// Kept so subclasses can report the hit when their effect lands.
			this.onHit = onHit;
			StartFX( targetPoint );
		}
		
		/// <summary>
		/// Empty here; the base class never calls onHit.
		/// </summary>
		public virtual void StartFX (Vector3 targetPoint)
		{
		}
		
#endregion
	}
}
