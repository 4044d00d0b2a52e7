/*
 * Records which prefab an object came from; Is compares two pointers by their prefab's instance ID
 * and throws if either m_Prefab is unset.
 */
using UnityEngine;

public class PrefabPointer : MonoBehaviour
{
	public GameObject m_Prefab;

	public void SetPrefab(GameObject Prefab)
	{
		m_Prefab = Prefab;
	}

	public int GetPrefabInstanceID()
	{
		return m_Prefab.GetInstanceID();
	}

	public string GetPrefabName()
	{
		return m_Prefab.name;
	}

	public bool Is(PrefabPointer TestPrefabPointer)
	{
		return GetPrefabInstanceID() == TestPrefabPointer.GetPrefabInstanceID();
	}
}
