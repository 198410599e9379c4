/*
 * Grid node holding its index, grid coordinates, tile height and offset from a parent transform;
 * its world position is the parent's position plus that offset.
 */
using UnityEngine;

namespace MapNavKit
{
  [System.Serializable]
  public class MapNavNode
  {
    public int idx = -1;
    public int gridX = 0, gridY = 0;
    public int tileHeight = 0;
    public Transform parent = null;
    public Vector3 localPosition = Vector3.zero;

    public bool IsValid { get { return (idx > -1 && parent != null); } }
    public Vector3 position { get { return parent.position + localPosition; } }
  }
}
