/*
 * Attaches one integer tile id to a GameObject and has no behaviour.
 */
using UnityEngine;

namespace Battlemass
{
	public class TileObject : MonoBehaviour
	{
		public int tileId;
	}
}
