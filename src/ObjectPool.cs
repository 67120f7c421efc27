/*
 * A singleton that is found in the scene, or created there, on first access, and that reuses
 * instances per prefab, keyed by the prefab's instance id. GetGameObject returns the first
 * inactive instance in that prefab's list, moved into place and activated, or instantiates a new
 * one under the pool. ReleaseGameObject only deactivates an instance, and ResetGameObject destroys
 * every instance and forgets all lists.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectPool : MonoBehaviour
{
	private static ObjectPool _instance;

	private Dictionary<int, List<GameObject>> pooledGameObjects = new Dictionary<int, List<GameObject>>();

	public static ObjectPool instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = UnityEngine.Object.FindObjectOfType<ObjectPool>();
				if (_instance == null)
				{
					_instance = new GameObject("ObjectPool").AddComponent<ObjectPool>();
				}
			}
			return _instance;
		}
	}

	public GameObject GetGameObject(GameObject prefab, Vector2 position, Quaternion rotation)
	{
		int instanceID = prefab.GetInstanceID();
		if (!pooledGameObjects.ContainsKey(instanceID))
		{
			pooledGameObjects.Add(instanceID, new List<GameObject>());
		}
		List<GameObject> list = pooledGameObjects[instanceID];
		GameObject pooledObject = null;
		for (int i = 0; i < list.Count; i++)
		{
			pooledObject = list[i];
			// An instance counts as free whenever it is inactive in the hierarchy, so one
			// deactivated by any other code is reused too.
			if (!pooledObject.activeInHierarchy)
			{
				pooledObject.transform.position = position;
				pooledObject.transform.rotation = rotation;
				pooledObject.SetActive(value: true);
				return pooledObject;
			}
		}
		pooledObject = UnityEngine.Object.Instantiate(prefab, position, rotation);
		pooledObject.transform.SetParent(base.transform);
		list.Add(pooledObject);
		return pooledObject;
	}

	public void ReleaseGameObject(GameObject go)
	{
		go.SetActive(value: false);
	}

	public void ResetGameObject()
	{
		foreach (KeyValuePair<int, List<GameObject>> pooledGameObject in pooledGameObjects)
		{
			foreach (GameObject item in pooledGameObject.Value)
			{
				UnityEngine.Object.Destroy(item);
			}
		}
		pooledGameObjects.Clear();
	}
}
