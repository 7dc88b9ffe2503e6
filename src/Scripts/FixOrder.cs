/*
 * Renumbers SpriteRenderer sorting so that an object's child renderers draw in hierarchy order on
 * a chosen layer. Each instance joins a static list on Awake and leaves it on OnDestroy. Setting
 * needs_to_update makes the first instance that runs Update clear the flag and renumber every
 * registered instance, so one request is handled once.
 */
using System.Collections.Generic;
using UnityEngine;

public class FixOrder : MonoBehaviour
{
	public static bool needs_to_update = false;
	private static List<FixOrder> all_layers = new List<FixOrder>();

	public string layer_name;
	public GFXSprite obj;
	public int starting_id = 0;

	void Awake()
	{
		all_layers.Add(this);
	}

	void OnDestroy()
	{
		all_layers.Remove(this);
	}

	void Update()
	{
		if (!needs_to_update)
		{
			return;
		}
		needs_to_update = false;
		foreach (FixOrder layer in all_layers)
		{
			layer.fixOrder();
		}
	}

	public void fixOrder()
	{
		if (obj == null || obj.gameObject == null)
		{
			return;
		}
		int order = starting_id;
		// Inactive children count too; starting_id 10 over three renderers gives orders 10, 11 and
		// 12.
		foreach (SpriteRenderer r in obj.transform.GetComponentsInChildren<SpriteRenderer>(true))
		{
			r.sortingLayerName = layer_name;
			r.sortingOrder = order;
			order++;
		}
	}
}
