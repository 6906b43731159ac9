/*
 * Hierarchy helpers that find a child by path or name, list direct children, reparent, and destroy
 * children.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The game's hierarchy helpers on GameObject and Transform.
/// </summary>
public static class GameObjectExtensions
{
    /// <summary>The child at the path, else the first descendant with that name.</summary>
    public static GameObject FindChild(this GameObject parent, string name)
    {
        // Find takes a slash path relative to the parent; the fallback searches the whole subtree,
        // inactive objects included, skips the parent itself and takes the first match in
        // GetComponentsInChildren order.
        var child = parent.transform.Find(name) ?? parent.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t != parent.transform && t.name == name);
        return child != null ? child.gameObject : null;
    }

    public static List<GameObject> GetAllChild(this GameObject parent)
    {
        var children = new List<GameObject>();
        foreach (Transform child in parent.transform)
        {
            children.Add(child.gameObject);
        }
        return children;
    }

    public static void SetParent(this GameObject child, GameObject parent)
    {
        // worldPositionStays is false: the local values are kept, so the world placement follows
        // the new parent.
        child.transform.SetParent(parent != null ? parent.transform : null, false);
    }

    public static void DestroyChildren(this Transform parent)
    {
        foreach (Transform child in parent)
        {
            Object.Destroy(child.gameObject);
        }
    }
}
