using UnityEngine;

/// <summary>
/// The stage background. While fever runs, the "Fever" child of Stage is shown over it.
/// </summary>
public class BGMgr : MonoBehaviour
{
	GameObject fever_;

	void Start()
	{
		fever_ = gameObject.Get("Fever");
		if(fever_) fever_.SetActive(false);
	}

	public void StartFeverMode()
	{
		if(fever_) fever_.SetActive(true);
	}

	public void StopFeverMode()
	{
		if(fever_) fever_.SetActive(false);
	}
}
