/*
 * Static extension helpers for Unity types: converting a Color to and from a six-digit hex string,
 * ordering raycast hits by distance, setting and testing bits in a LayerMask, and searching or
 * clearing a Transform's children. The two public Color methods share the private digit helpers,
 * which use the receiver only to hang off the type.
 */
using UnityEngine;

public static class plyExtensions
{
	#region Color Extensions
	
	private static string GetHex(this Color color, int num)
	{
		// num must be 0 to 15; for example 200 / 16 = 12 gives "C".
		return string.Empty + "0123456789ABCDEF"[num];
	}
	
	private static int HexToInt(this Color color, char hexChar)
	{
		switch (hexChar)
		{
		case '0':
			return 0;
		case '1':
			return 1;
		case '2':
			return 2;
		case '3':
			return 3;
		case '4':
			return 4;
		case '5':
			return 5;
		case '6':
			return 6;
		case '7':
			return 7;
		case '8':
			return 8;
		case '9':
			return 9;
		case 'A':
			return 10;
		case 'B':
			return 11;
		case 'C':
			return 12;
		case 'D':
			return 13;
		case 'E':
			return 14;
		case 'F':
			return 15;
		case 'a':
			return 10;
		case 'b':
			return 11;
		case 'c':
			return 12;
		case 'd':
			return 13;
		case 'e':
			return 14;
		case 'f':
			return 15;
		default:
			// A non-hex character gives -1, which HexToRGB folds into its arithmetic without any
			// error.
			return -1;
		}
	}
	
	public static string RGBToHex(this Color color)
	{
		float r = color.r * 255;
		float g = color.g * 255;
		float b = color.b * 255;
		
		// Each channel is rounded to 0–255 and split into high and low digits; r = 1 gives 255, so
		// "F" and "F". Alpha is not written.
		string hr = color.GetHex(Mathf.RoundToInt(r) / 16);
		string lr = color.GetHex(Mathf.RoundToInt(r) % 16);
		string hg = color.GetHex(Mathf.RoundToInt(g) / 16);
		string lg = color.GetHex(Mathf.RoundToInt(g) % 16);
		string hb = color.GetHex(Mathf.RoundToInt(b) / 16);
		string lb = color.GetHex(Mathf.RoundToInt(b) % 16);
		
		return hr + lr + hg + lg + hb + lb;
	}
	
	public static Color HexToRGB(this Color color, string hex)
	{
		// Reads only the first six characters, with no leading '#'; "FF8000" gives r = 1, g =
		// 128/255, b = 0, and alpha is always 1.
		float r = (color.HexToInt(hex[1]) + (color.HexToInt(hex[0]) * 16)) / 255.0f;
		float g = (color.HexToInt(hex[3]) + (color.HexToInt(hex[2]) * 16)) / 255.0f;
		float b = (color.HexToInt(hex[5]) + (color.HexToInt(hex[4]) * 16)) / 255.0f;
		
		Color c = new Color();
		c.r = r;
		c.g = g;
		c.b = b;
		c.a = 1.0f;
		return c;
	}
	
	#endregion

	#region RaycastHit
	
	public static RaycastHit[] Sort(this RaycastHit[] hits)
	{
		if (hits == null) return hits;
		if (hits.Length <= 1) return hits;
		RaycastHit temp;
			
		// Bubble sort in place, nearest first; the same array instance is reordered and returned.
		for (int j=0; j < hits.Length; j++)
			for (int i=0; i < hits.Length-1; i++)
				if (hits[i].distance > hits[i+1].distance)
				{
					temp = hits[i+1];
					hits[i+1] = hits[i];
					hits[i] = temp;
				}
				
		return hits;
	}
	
	#endregion
	
	#region LayerMask
	
	//checks if layer is in LayerMask
	public static bool HasLayer(this LayerMask mask, int layer)
	{
    	return (mask & (1 << layer)) != 0;
	}

	public static int GetFirstSetLayer(this LayerMask mask)
	{
		for(int i = 0; i < 32; i++)
		{
			// Returns the lowest set bit; an empty mask also returns 0, the same as layer 0.
			if((mask.value & (1 << i)) == (1 << i))
			{
				return i;
			}
		}
		
		return 0;
	}
	
	public static LayerMask IncludeLayer(this LayerMask mask, int layer)
	{
		// LayerMask is a struct passed by value, so callers must use the returned mask.
		return mask |= 1 << layer;
	}
	
	public static LayerMask RemoveLayer(this LayerMask mask, int layer)
	{
		return mask &= ~(1 << layer);
	}
	
	public static LayerMask ToggleLayer(this LayerMask mask, int layer)
	{
		return mask ^= 1 << layer;
	}
	
	#endregion
	
	#region Transform
	
	public static Transform GetFirstChildWithTag(this Transform parent, string tag)
	{
		for(int i = 0; i < parent.childCount; i++)
		{
			// Depth-first: a child's whole subtree is searched before that child's later siblings.
			if(parent.GetChild(i).tag == tag) return parent.GetChild(i);
			
			Transform child = parent.GetChild(i).GetFirstChildWithTag(tag);
			if(child != null) return child;
		}
		
		return null;
	}

	public static void DestroyChildren(this Transform parent)
	{
		// Destroy is deferred to the end of the frame, so childCount does not drop inside this
		// loop.
		for(int i = parent.childCount - 1; i >= 0; i--)
		{
			GameObject.Destroy(parent.GetChild(i).gameObject);
		}
	}
	
	#endregion
}
