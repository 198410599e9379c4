/*
 * Orders boxed RaycastHit values by ascending distance, for non-generic sorts such as Array.Sort
 * with an IComparer.
 */
using System.Collections;
using UnityEngine;

namespace Battlemass
{
    public static partial class plyUtil
    {
        public class RayHitComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                return ((RaycastHit)x).distance.CompareTo(((RaycastHit)y).distance);
            }
        }
    }
}
