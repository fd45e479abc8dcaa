/*
 * Keeps reusable GameObjects parented under this object. Added objects are deactivated and queued,
 * TryGetObject activates and returns the oldest available one (or null when none is free), and
 * ReturnObject deactivates and requeues. Setup must run before AddObjectToPool because it creates
 * the tracking list.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameObjectPool : MonoBehaviour
{
   private Queue<GameObject> _availableObjects = new Queue<GameObject>();

   private List<GameObject> _allObjects;
   
   public void Setup()
   {
      _allObjects = new List<GameObject>();
   }

   public void Destroy()
   {
      // Every tracked object is destroyed, including ones still handed out, and the queue is
      // replaced with an empty one.
      foreach (GameObject batchObject in _allObjects)
      {
         Destroy(batchObject);
      }

      _availableObjects = new Queue<GameObject>();
   }

   public void AddObjectToPool(GameObject newObject)
   {
      _allObjects.Add(newObject);
      // Objects are reparented under the pool with worldPositionStays false, so their local
      // transform values are kept.
      newObject.transform.SetParent(transform, false);

      ReturnObject(newObject);
   }

   public GameObject TryGetObject()
   {
      if (_availableObjects.Count > 0)
      {
         GameObject testObject = _availableObjects.Dequeue();

         testObject.SetActive(true);

         return testObject;
      }

      return null;
   }

   public void ReturnObject(GameObject objectInstance)
   {
      objectInstance.transform.SetParent(transform, false);
      objectInstance.SetActive(false);

      _availableObjects.Enqueue(objectInstance);
   }
}
