/*
 * Tilts the ship from the device's sideways acceleration. The x value is clamped to ±0.5 and
 * doubled to the range -1..1, then eased 10% per frame into the Animator's Tilt value.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class ShipController : MonoBehaviour
{
    private Animator animator;
    private float currentTilt;

    private void Start()
    {
        animator = GetComponent<Animator>();
    }

    private void Update()
    {
        float realTilt =
            Mathf.Clamp(Input.acceleration.x, -0.5f, 0.5f) * 2.0f;
        currentTilt = Mathf.Lerp(currentTilt, realTilt, 0.1f);       
        animator.SetFloat("Tilt", currentTilt);
    }
}
