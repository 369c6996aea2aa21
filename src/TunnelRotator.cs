/*
 * Spins the object about its vertical axis at rotationSpeed degrees per second, and resets its x
 * and z rotation to zero every frame.
 */
using UnityEngine;

public class TunnelRotator : MonoBehaviour
{
    [SerializeField, Range(0.0f, 180.0f)] private float rotationSpeed = 60.0f;

    private void Update()
    {
        var currentRotation = transform.rotation.eulerAngles;
        transform.rotation = Quaternion.Euler(
            0.0f, currentRotation.y + rotationSpeed * Time.deltaTime, 0.0f);
    }
}
