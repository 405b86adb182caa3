/*
 * Recycles GameObjects through a lazily created singleton. Queues of inactive instances are keyed
 * by name. GetObject dequeues one, or instantiates a fresh copy renamed to the prefab's name.
 * PushObject deactivates an instance and enqueues it under its own name, so that rename is what
 * lets returned objects be found again. Instances made by the first GetObject overload or returned
 * by PushObject are parented under a per-name holder "<name>Pool", which sits under one
 * "ObjectPool" scene object; both are created on first need. Dispose clears the queues only.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class ObjectPool : IDisposable
{
    //using for recording gameObject (flags)
    //prefab name
    public Dictionary<string, Queue<GameObject>> objectPool = new Dictionary<string, Queue<GameObject>>();
    public Dictionary<string, Transform> objectPoolRoot = new Dictionary<string, Transform>();
    private static ObjectPool instance;
    public static ObjectPool Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ObjectPool();
            }
            return instance;
        }
        set { instance = value; }
    }

    GameObject pool;
    public GameObject GetObject(GameObject prefab)
    {
        GameObject obj;
        // A miss is either no queue for this name or an empty one; both cases fall through to
        // instantiating.
        if (!objectPool.ContainsKey(prefab.name) || objectPool[prefab.name].Count == 0)
        {

            obj = GameObject.Instantiate(prefab);
            // Unity names instances "<prefab>(Clone)"; stripping that suffix makes the name equal
            // the key PushObject later reads from obj.name.
            string newName = prefab.name.Replace("(Clone)", string.Empty);
            obj.name = newName;

            if (!objectPool.ContainsKey(newName))
            {
                objectPool.Add(newName, new Queue<GameObject>());
            }

            if (pool == null)
            {
                pool = new GameObject("ObjectPool");
            }

            Transform poolObjRoot;
            if (!objectPoolRoot.TryGetValue(obj.name, out poolObjRoot))
            {
                GameObject root = new GameObject(obj.name + "Pool");
                root.transform.SetParent(pool.transform);
                poolObjRoot = root.transform;
                objectPoolRoot.Add(obj.name, poolObjRoot);
            }

            // New instances go under their holder at once, even before they are ever pushed back.
            obj.transform.SetParent(poolObjRoot);
        }
        else
        {

            obj = objectPool[prefab.name].Dequeue();
        }

        // Activation runs on both paths, because queued objects were deactivated by PushObject.
        obj.SetActive(true);
        return obj;
    }

    public GameObject GetObject(GameObject prefab,Vector3 pos)
    {
        GameObject obj;
        if (!objectPool.ContainsKey(prefab.name) || objectPool[prefab.name].Count == 0)
        {

            obj = GameObject.Instantiate(prefab,pos,Quaternion.identity);
            // This overload renames but creates no queue and does no reparenting; the object joins
            // its holder when it is first pushed.
            obj.name = prefab.name.Replace("(Clone)", string.Empty);
        }
        else
        {
            obj = objectPool[prefab.name].Dequeue();
        }

        obj.transform.position = pos;
        obj.SetActive(true);
        return obj;
    }

    

    public void PushObject(GameObject obj)
    {
        string objName = obj.name;

        if (!objectPool.ContainsKey(objName))
        {
            objectPool.Add(objName, new Queue<GameObject>());
        }

        // Pushing an object already in its queue only deactivates it, so one instance is never
        // queued, and handed out, twice.
        if (objectPool[objName].Contains(obj))
        {
            obj.SetActive(false);
            return;
        }
        
        objectPool[objName].Enqueue(obj);
        obj.SetActive(false);

        if (pool == null)
        {
            pool = new GameObject("ObjectPool");
        }

        Transform poolObjRoot;

        if (!objectPoolRoot.TryGetValue(obj.name, out poolObjRoot))
        {
            GameObject root = new GameObject(obj.name + "Pool");
            root.transform.SetParent(pool.transform);
            poolObjRoot = root.transform;
            objectPoolRoot.Add(obj.name, poolObjRoot);
        }

        obj.transform.SetParent(poolObjRoot);
    }

    public void ResetObjectPool()
    {
        // Only the queues are dropped; holder transforms stay in objectPoolRoot and in the scene.
        if(objectPool.Count > 0)
            objectPool.Clear();
    }
    
    /// <summary>
    /// Counts queued entries whose activeSelf is true, walking the queue by index with ElementAt.
    /// Returns 0 when the name has no queue or the queue is empty.
    /// </summary>
    public int HasActiveObject(GameObject prefab)
    {
        if (!objectPool.ContainsKey(prefab.name) || objectPool[prefab.name].Count == 0)
        {
            return 0;
        }
        
        int count = 0;
        for(int i = 0; i < objectPool[prefab.name].Count; i++)
        {
            if(objectPool[prefab.name].ElementAt(i).activeSelf)
                count++;
        }

        return count;
    }
    
    public void Dispose()
    {
        ResetObjectPool();
    }

}
