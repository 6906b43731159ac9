/*
 * Pools inactive GameObjects in first-in, first-out queues per string key, with a single count
 * across all keys capped at maxRecycledObjectCount. Recycling parents an object under the
 * container and deactivates it. Acquiring dequeues the oldest object for the key and activates it.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameObjectRecycler : MonoBehaviour
{
    #region Serialize Field
    public GameObject recycleContainer;
    /// <summary>
    /// Cap on the objects held across all keys together, not per key.
    /// </summary>
    public int maxRecycledObjectCount = 800;
    #endregion

    #region Private Field
    private readonly Dictionary<string, Queue<GameObject>> _allRecycledObjects = new Dictionary<string, Queue<GameObject>>();
    private int _recycledObjectCount;
    #endregion

    private void Awake()
    {
        // Without an assigned container, recycled objects are parented under this object.
        if (recycleContainer == null)
        {
            recycleContainer = gameObject;
        }
    }

    /// <summary>
    /// 回收到 Recycle Container
    /// </summary>
    /// <param name="goKey"></param>
    /// <param name="go"></param>
    /// <returns>是否有成功回收</returns>
    public bool RecycleGameObject(string goKey, GameObject go)
    {
        // Nothing checks whether go is already queued, so recycling the same object twice queues
        // and counts it twice.
        if (IsFull || go == null) return false;

        RegisterGameObject(goKey, go);
        MakeSleepGameObject(go);

        return true;
    }

    /// <summary>
    /// 從 Recycle Container 中獲取一個指定的 GameObject
    /// </summary>
    /// <param name="goKey"></param>
    /// <returns></returns>
    public GameObject AcquireGameObject(string goKey)
    {
        // Returns null when the pool or the key's queue is empty. The returned object stays
        // parented under the container, so the caller must set its parent.
        if (IsEmpty) return null;

        var go = TryAcquireGameObject(goKey);
        if (go != null)
        {
            WakeUpGameObject(go);
        }

        return go;
    }

    private Queue<GameObject> GetGameObjectQueue(string goKey)
    {
        _allRecycledObjects.TryGetValue(goKey, out var goQueue);
        return goQueue;
    }

    private Queue<GameObject> GetOrCreateGameObjectQueue(string goKey)
    {
        var goQueue = GetGameObjectQueue(goKey);
        if (goQueue != null) return goQueue;

        goQueue = new Queue<GameObject>();
        // A key's queue is created on its first recycle and kept even after it empties.
        _allRecycledObjects.Add(goKey, goQueue);
        return goQueue;
    }

    /// <summary>
    /// 註冊至 Recycle Container(裡面已有存放的 GameObject 則直接加入，沒有則新增該類型)
    /// </summary>
    /// <param name="goKey"></param>
    /// <param name="go"></param>
    private void RegisterGameObject(string goKey, GameObject go)
    {
        var goQueue = GetOrCreateGameObjectQueue(goKey);
        goQueue.Enqueue(go);
        _recycledObjectCount += 1;
    }

    private void MakeSleepGameObject(GameObject go)
    {
        // 加入 Recycle Container(方便管理)
        if(recycleContainer != null)
        {
            // Assigning parent keeps the object's world position.
            go.transform.parent = recycleContainer.transform;
        }

        // 移除與 Unity 對該物件的 Update 操作
        go.SetActive(false);
    }

    private GameObject TryAcquireGameObject(string goKey)
    {
        var goQueue = GetGameObjectQueue(goKey);

        if (goQueue == null) return null;
        if (goQueue.Count == 0) return null;

        var go = goQueue.Dequeue();
        // Kept in step with the enqueue in RegisterGameObject, so IsFull and IsEmpty reflect all
        // queues together.
        _recycledObjectCount -= 1;

        return go;
    }

    private static void WakeUpGameObject(GameObject go)
    {
        go.SetActive(true);
    }

    #region Properties
    private bool IsFull => _recycledObjectCount >= maxRecycledObjectCount;
    private bool IsEmpty => _recycledObjectCount == 0;
    #endregion
}
