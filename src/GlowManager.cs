/*
 * Publishes an inspector-assigned prefab through a static field in Start, so particlePrefab stays
 * null until some GlowManager has started. GetColorFromNumber maps a fixed set of packed 0xRRGGBB
 * values to opaque Colors.
 */
using UnityEngine;

public class GlowManager : MonoBehaviour
{
	public GameObject _particlePrefab;
	public static GameObject particlePrefab;
	public static Color GetColorFromNumber ( int num )
	{
		switch(num)
		{
			case 0x66FFFF:
			return new Color ( 0.4f, 1, 1, 1 );
			case 0x00FF00:
			return new Color ( 0, 1, 0, 1 );
			case 0xFF0000:
			return new Color ( 1, 0, 0, 1 );

			case 0xFF99CC:
			return new Color ( 1f, 0.6f, 0.8f, 1f );
			case 0x36FFB2:
			return new Color ( 0.211764701f, 1f, 0.698039234f, 1f );
			case 0x66CC33:
			return new Color ( 0.400000006f, 0.800000012f, 0.200000003f, 1f );
			case 0xFF9900:
			return new Color ( 1, 0.6f, 0f, 1f );
			case 0xBC61FE:
			return new Color(0.737254918f, 0.356862754f, 0.996078432f, 1f);
			case 0xE1EE88:
			return new Color(0.882352948f, 0.9333333f, 0.533333361f, 1f);
			// Any other number is logged and gives opaque white.
			default:
			Color c =  new Color ( 1, 1, 1, 1 );
			Debug.Log("Unrecognized color " + num);
			return  c;
		}
	}
	// Use this for initialization
	void Start ()
	{
		particlePrefab = _particlePrefab;
	}
}
