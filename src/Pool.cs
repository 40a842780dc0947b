/*
 * Reuses objects of type T made by a caller-supplied factory. newObject pops a free object, or
 * creates one when none is free. free keeps returned objects up to maxSize and drops the rest.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Pool<T> where T:class{


  public interface PoolObjectFactory<U>
  {
    U createObject();
  }

  private Stack<T> freeObjects;

  private PoolObjectFactory<T> factory;

  private int maxSize;

  public Pool(PoolObjectFactory<T> factory, int maxSize, int numStartObjects = 0)
  {

    this.factory = factory;
    // A negative size falls back to 10.
    this.maxSize = maxSize < 0 ? 10 : maxSize;
    freeObjects = new Stack<T>(this.maxSize);
    init(numStartObjects > maxSize ? maxSize : numStartObjects);
  }

  private void init(int numStartObjects)
  {
    for (int i = 0; i < numStartObjects; i++)
    {
      freeObjects.Push(factory.createObject());
    }
  }
  
  public T newObject()
  {
    T o = null;

    if (freeObjects.Count == 0)
    {
      o = factory.createObject();
    }
    else {
      o = freeObjects.Pop();
    }

    return o;

  }

  /// <summary>
  /// There is no duplicate check, so freeing the same object twice hands it to two later callers.
  /// </summary>
  public void free(T ob)
  {
    if (freeObjects.Count < maxSize)
    {
      freeObjects.Push(ob);
    }
  }

}
