/*
 * A MonoBehaviour holding one GameObject reference that can be assigned in the inspector.
 */
using UnityEngine;


public class SceneObject : MonoBehaviour
{
    public GameObject sceneObject;
}
