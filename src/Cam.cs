using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Cam : MonoBehaviour
{
    public Vector3 originalPos;

    public AnimationCurve shakeCurve;
    public float maxShakePower = 0.75f;
    public float maxShakeDuration = 0.075f;


    // Start is called before the first frame update
    void Start()
    {
        // The rest position is captured once, so every shake snaps the camera back here.
        originalPos = transform.position;
    }

    // Update is called once per frame
    void Update()
    {

   
    }

    /// <summary>
    /// Intensity scales both power and duration, then each is capped at its maximum, so an
    /// intensity of 0.5 gives 0.375 power over 0.0375 seconds and anything above 1 behaves like 1.
    /// </summary>
    public IEnumerator ShakeCamera(float intensity)
    {
        float shakePower = maxShakePower * intensity;
        float shakeDuration = maxShakeDuration * intensity;
        shakePower = Mathf.Min(shakePower, maxShakePower);
        shakeDuration = Mathf.Min(shakeDuration, maxShakeDuration);
        while (shakeDuration > 0)
        {
            // Each frame restarts from the stored rest position so offsets never accumulate; the
            // camera must not move by other means while shaking.
            transform.position = originalPos;

            // Calculate shake amount
            Vector2 shakePos = Random.insideUnitCircle * shakePower;

            transform.position = new Vector3(transform.position.x + shakePos.x, transform.position.y + shakePos.y, transform.position.z);

            // Decrement shake duration
            shakeDuration -= Time.deltaTime;

            yield return new WaitForEndOfFrame();
        }

        // Reset the camera back to its original position
        transform.position = originalPos;
    }
}
