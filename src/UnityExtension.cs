/*
 * Extension helpers for Transform, GameObject, arrays and lists. They cover coordinate setters
 * that skip the assignment when the value already matches, linear searches and random picks. Show
 * and Hide call SetActive only when the active state differs.
 */
using UnityEngine;
using System.Collections.Generic;

public static class UnityExtension
{
	/// <summary>
	/// Transform의 포지션을 원하는 X값만큼 변경
	/// </summary>
	public static void SetX (this Transform trans, float x)
	{
		// Sets world x to the given value rather than moving by it, and returns early when already
		// equal so position is not reassigned.
		if (trans.position.x == x) return;
		Vector3 vPos = trans.position;
		vPos.x = x;
		trans.position = vPos;
	}

	/// <summary>
	/// Transform의 로컬포지션을 원하는 X값만큼 변경
	/// </summary>
	public static void SetLocalX (this Transform trans, float x)
	{
		if (trans.localPosition.x == x) return;
		Vector3 vPos = trans.localPosition;
		vPos.x = x;
		trans.localPosition = vPos;
	}
	
	/// <summary>
	/// Transform의 로컬포지션을 원하는 Y값만큼 변경
	/// </summary>
	public static void SetLocalY (this Transform trans, float y)
	{
		if (trans.localPosition.y == y) return;
		Vector3 vPos = trans.localPosition;
		vPos.y = y;
		trans.localPosition = vPos;
	}

	/// <summary>
	/// Transform의 로컬포지션을 원하는 X,Y값만큼 변경
	/// </summary>
	public static void SetLocalXY (this Transform trans, float x, float y)
	{
		// Both axes must already match to skip, and z keeps its current value.
		Vector3 vPos = trans.localPosition;
		if (vPos.x == x && vPos.y == y) return;
		vPos.x = x;
		vPos.y = y;
		trans.localPosition = vPos;
	}

	/// <summary>
	/// Transform의 로컬포지션을 원하는 X,Y,Z값만큼 변경
	/// </summary>
	public static void SetLocal (this Transform trans, float x, float y,float z)
	{
		Vector3 vPos = trans.localPosition;
		if (vPos.x == x && vPos.y == y && vPos.z==z) return;
		vPos.x = x;
		vPos.y = y;
		vPos.z = z;
		trans.localPosition = vPos;
	}


	public static T GetSafeComponent<T>(this GameObject go) where T : MonoBehaviour
	{
		// Returns whatever GetComponent finds, so the caller gets null when the component is
		// absent.
		T com = go.GetComponent<T>();
		if (com == null) {
		}
		return com;
	}

	public static bool Contains (this char[] arr, char ch)
	{
		foreach (char n in arr) {
			if (n == ch) return true;
		}
		return false;
	}
	
	public static bool Contains (this int[] arr, int val)
	{
		foreach (int n in arr) {
			if (n == val) return true;
		}
		return false;
	}
	
	public static int Rand (this int[] arr)
	{
		// Random.Range with ints excludes the maximum, giving an index from 0 to Length-1. An
		// empty array yields index 0 and the lookup throws.
		return arr[Random.Range(0, arr.Length)];
	}
	
	public static int Rand (this List<int> list)
	{
		return list[Random.Range(0, list.Count)];
	}
	
	
	public static T AddComponent<T> (this MonoBehaviour com) where T : MonoBehaviour
	{
		// The new component goes on the GameObject that carries this component.
		return com.gameObject.AddComponent<T>();
	}
	
	public static void Show (this GameObject go)
	{
		if (go.activeSelf == false) {
			go.SetActive(true);
		}
	}
	
	public static void Show (this GameObject go, Vector3 pos)
	{
		if (go.activeSelf == false) {
			go.SetActive(true);
		}
		// The local position is applied on every call, even when the object was already active.
		go.transform.localPosition = pos;
	}
	
	public static void Hide (this GameObject go)
	{
		if (go.activeSelf) {
			go.SetActive(false);
		}
	}
}
