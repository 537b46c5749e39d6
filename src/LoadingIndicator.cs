/*
 * Spins its object two degrees about the z-axis per frame.
 */
using UnityEngine;

public class LoadingIndicator : MonoBehaviour
{
    void Update()
    {
        gameObject.transform.Rotate(Vector3.forward, 2);
    }
}
