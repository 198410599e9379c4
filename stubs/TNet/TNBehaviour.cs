// Stand-in for the TNet networking library: TNBehaviour, a MonoBehaviour with quick access to the
// TNObject on the same GameObject.
using UnityEngine;

namespace TNet
{
	public class TNBehaviour : MonoBehaviour
	{
		[System.NonSerialized] private TNObject mTNO;

		public TNObject tno
		{
			get
			{
				if (mTNO == null) mTNO = GetComponent<TNObject>();
				return mTNO;
			}
		}
	}
}
