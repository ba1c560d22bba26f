/*
 * Forces local scale back to one after every Update of the frame.
 */
using UnityEngine;

public class CLockScale : MonoBehaviour
{
    void LateUpdate()
    {
        transform.localScale = Vector3.one;
    }
}
