/*
 * A component holding one public string, empty by default.
 */
using UnityEngine;

public class TextData : MonoBehaviour {
	public string text = string.Empty;
}
