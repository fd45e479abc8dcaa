/*
 * Fixed-size pool of prefab instances. Setup builds _limit inactive copies under a new ObjectPool
 * object parented to the scene object named by _parentTransform. TryGetObject hands the copies out
 * in first-in first-out order, and ReturnObject puts them back. The pool never grows, so once
 * every instance is out TryGetObject returns null until one is returned.
 */
using System.Collections.Generic;
using UnityEngine;

public class GenericObjectPool : MonoBehaviour
{
    [SerializeField]
    private GameObject _objectPrefab;
    
    [SerializeField]
    private int _limit = 10;
    
    [SerializeField]
    private string _parentTransform = "GameCanvas";
    
    private GameObject _objectPoolGO;
    private Queue<GameObject> _availableObjects = new Queue<GameObject>();
    private List<GameObject> _allObjects = new List<GameObject>();

    
    public void Setup()
    {
        _objectPoolGO = new GameObject("ObjectPool");
        
        // GameObject.Find needs an active object with this name in the scene.
        _objectPoolGO.transform.SetParent(GameObject.Find(_parentTransform).transform, false);

        for (var i = 0; i < _limit; i++)
        {
            GameObject newObj = Instantiate(_objectPrefab);
            
            newObj.transform.SetParent(_objectPoolGO.transform, false);
            
            _allObjects.Add(newObj);
    
            // Each new copy is queued through ReturnObject, which also deactivates it.
            ReturnObject(newObj);
        }
    }


    /// <summary>
    /// Inside this method, Destroy with an argument resolves to Unity's Object.Destroy, not to this
    /// method.
    /// </summary>
    public void Destroy()
    {
        foreach (var obj in _allObjects)
        {
            Destroy(obj);
        }
        
        _availableObjects = new Queue<GameObject>();

        Destroy(_objectPoolGO);
    }


    public GameObject TryGetObject()
    {
        if (_availableObjects.Count > 0)
        {
            GameObject gameObject = _availableObjects.Dequeue();
            gameObject.SetActive(true);
            return gameObject;
        }
        
        return null;
    }


    public void ReturnObject(GameObject objectInstance)
    {
        // Reparents under the pool with worldPositionStays false and deactivates the object, so a
        // returned object leaves its outside parent.
        objectInstance.transform.SetParent(_objectPoolGO.transform, false);
        objectInstance.SetActive(false);
        _availableObjects.Enqueue(objectInstance);
    }
}
