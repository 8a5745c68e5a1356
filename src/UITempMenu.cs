/*
 * Scales this transform so a 480-unit-wide design fills the screen width, and sets the UIRoot
 * height to the screen height. Awake disables screen sleep and targets 100 fps, and OnNextScene
 * loads SeesawPang.
 */
using System.Collections;
using UnityEngine;

public class UITempMenu : MonoBehaviour
{
	public GameObject root_;
	private float DefaultWidth = 480;

	private void Awake()
	{
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		Application.targetFrameRate = 100;
	}

	private IEnumerator Start()
	{
		float ratioScreen = (float)Screen.height/(float)Screen.width;
		float ratioWidth = Screen.width/DefaultWidth;
		
		transform.localScale = Vector3.one * ratioWidth;
		root_.GetComponent<UIRoot>().manualHeight = (int)(Screen.width * ratioScreen);
		
		yield return new WaitForSeconds(1);
	}

	private void OnNextScene()
	{
		Application.LoadLevel("SeesawPang");
	}
}
