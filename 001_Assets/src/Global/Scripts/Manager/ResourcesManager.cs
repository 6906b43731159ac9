using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Loads assets by their Resources path; a path that names an object of the loaded scene
/// (e.g. "GUIs/UI/Scenes", "LobbySceneObject") gives that object, kept in the scene object pool.
/// </summary>
public class ResourcesManager : Singleton<ResourcesManager>
{
    private readonly Dictionary<string, Object> _sceneObjectPool = new Dictionary<string, Object>();

    public Object GetResources(string path, Type type = null)
    {
        if (_sceneObjectPool.TryGetValue(path, out var pooled) && pooled != null)
        {
            return pooled;
        }

        if (type == null || type == typeof(GameObject))
        {
            var sceneObject = GameObject.Find(path);
            if (sceneObject != null)
            {
                _sceneObjectPool[path] = sceneObject;
                return sceneObject;
            }
        }

        return type == null ? Resources.Load(path) : Resources.Load(path, type);
    }

    public void CleanSceneObjectPool()
    {
        _sceneObjectPool.Clear();
    }
}
