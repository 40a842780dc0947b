/*
 * Recycles instances of one prefab under an optional container transform. Free instances sit
 * inactive in a stack. newObject reactivates one or instantiates a new one, and free deactivates
 * and keeps up to maxSize instances, destroying any extras.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class PrefabPool {

  private Stack<GameObject> freeObjects;

  private GameObject prefabRef;

  private int maxSize;

  private Transform poolContainer;

  public PrefabPool(GameObject prefabRef, int maxSize, int numStartObjects = 0, Transform container = null)
  {
    this.prefabRef = prefabRef;
    // A negative size becomes 0, which makes free destroy every returned object.
    this.maxSize = maxSize < 0 ? 0 : maxSize;
    freeObjects = new Stack<GameObject>(this.maxSize);
    this.poolContainer = container;
    if (numStartObjects > 0)
      add(numStartObjects > maxSize ? maxSize : numStartObjects);
  }

  public void add(int numStartObjects)
  {
    while(numStartObjects-- > 0)
    {
      GameObject obj = GameObject.Instantiate(prefabRef);
      obj.transform.SetParent(this.poolContainer);
      obj.SetActive(false);
      freeObjects.Push(obj);
    }
  }

  public GameObject newObject()
  {
    GameObject o = null;

    // A fresh instance keeps the prefab's own active state instead of being set active here.
    if (freeObjects.Count == 0)
    {
      o = GameObject.Instantiate(prefabRef);
      o.transform.SetParent(this.poolContainer);
    }
    else
    {
      o = freeObjects.Pop();
      o.SetActive(true);
    }
    
    return o;

  }

  public bool hasAvaliableObjects()
  {
    return freeObjects.Count > 0;
  }

  public bool isFull()
  {
    return freeObjects.Count == maxSize;
  }

  public GameObject getRefPrefab()
  {
    return prefabRef;
  }

  /// <summary>
  /// An object kept here is reparented to the container and deactivated; once the stack holds
  /// maxSize objects, the object is destroyed.
  /// </summary>
  public void free(GameObject ob)
  {
    if (freeObjects.Count < maxSize)
    {
      freeObjects.Push(ob);
      ob.transform.SetParent(poolContainer);
      ob.SetActive(false);
    }
    else
    {
      GameObject.Destroy(ob);
    }
  }

  /// <summary>
  /// Only forgets the pooled references; the inactive instances stay in the scene.
  /// </summary>
  public void clear()
  {
    freeObjects.Clear();
  }
}
