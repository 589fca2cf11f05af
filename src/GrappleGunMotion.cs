/*
 * Moves a held gun model so it follows the camera with lag, tilts with mouse movement and bobs
 * gently. Each frame a small rotation from the raw mouse deltas is combined with the starting
 * local rotation and the camera's rotation. The model eases towards that rotation, while a sine of
 * a growing timer moves its local height around the starting position.
 */
using UnityEngine;

public class GrappleGunMotion : MonoBehaviour
{
    [Header("Sway Settings")]
    [SerializeField] private float smooth = 5f;
    [SerializeField] private float swayMultiplier = 1f;
    [SerializeField] private float lagSpeed = 10f;

    [Header("Breathing Settings")]
    [SerializeField] private float breathAmount = 0.001f;
    [SerializeField] private float breathSpeed = 0.1f;

    [Header("Lag Settings")]
    [SerializeField] private Transform cameraTransform;

    private Quaternion originalRotation;
    private Vector3 originalPosition;
    private float breathTimer = 0f;

    void Start()
    {
        originalRotation = transform.localRotation;
        originalPosition = transform.localPosition;
    }

    void Update()
    {
        float mouseX = Input.GetAxisRaw("Mouse X") * swayMultiplier;
        float mouseY = -Input.GetAxisRaw("Mouse Y") * swayMultiplier;

        Quaternion rotationX = Quaternion.AngleAxis(mouseY, Vector3.right);
        Quaternion rotationY = Quaternion.AngleAxis(mouseX, Vector3.up);
        // The sway angles are in degrees, equal to the raw mouse delta times swayMultiplier.
        Quaternion swayRotation = originalRotation * rotationX * rotationY;

        Quaternion lagRotation = cameraTransform.rotation * swayRotation;
        // Each frame closes a fraction deltaTime times lagSpeed of the gap, about 0.16 at 0.016 s
        // and a lagSpeed of 10.
        transform.rotation = Quaternion.Slerp(transform.rotation, lagRotation, Time.deltaTime * lagSpeed);

        breathTimer += Time.deltaTime * breathSpeed;
        // The timer grows by breathSpeed per second, so at 0.1 one full bob takes about 63 seconds
        // and rises and falls by breathAmount.
        float breathOffset = Mathf.Sin(breathTimer) * breathAmount;
        transform.localPosition = originalPosition + new Vector3(0f, breathOffset, 0f);
    }
}
