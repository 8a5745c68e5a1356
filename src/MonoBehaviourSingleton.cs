/*
 * Lazily resolves one component instance per type. The first Instance read searches the scene, or
 * else creates a GameObject named after the type, and keeps it across scene loads.
 */
using UnityEngine;

public class MonoBehaviourSingleton<TSelfType> : MonoBehaviour where TSelfType : MonoBehaviour
{
	static private TSelfType m_Instance;

	static public TSelfType Instance
	{
		get
		{
			if (m_Instance == null)
			{
				m_Instance = FindObjectOfType(typeof(TSelfType)) as TSelfType;
				
				if (m_Instance == null)
				{
					m_Instance = new GameObject(typeof(TSelfType).Name).AddComponent<TSelfType>();
				}
				DontDestroyOnLoad(m_Instance.gameObject);
			}
			return m_Instance;
		}
	}
}
