/*
 * Builds one item definition from text columns ordered ID, weight, center, radius, model. Floats
 * parse culture-invariantly, and the prefab loads from "Item/" plus the model name.
 */
using UnityEngine;

public class ItemInfo
{
	public int ID;
	public int WEIGHT;
	public float CENTER;
	public float RADIUS;
	public string MODEL;
	
	public Object Prefab;
	
	public ItemInfo (string[] col) {
		int i = 0;
		ID = int.Parse (col [i++]);
		WEIGHT = int.Parse (col [i++]);
		CENTER = float.Parse (col [i++], System.Globalization.CultureInfo.InvariantCulture);
		RADIUS = float.Parse (col [i++], System.Globalization.CultureInfo.InvariantCulture);
		MODEL = col [i++];
		
		Prefab = Resources.Load ("Item/" + MODEL);
	}
}
