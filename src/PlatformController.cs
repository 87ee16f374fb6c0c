/*
 * Tilts a platform's rigidbody about x and z from the first touch's per-frame movement, but only
 * in the GAME state. Vertical drag drives x, and horizontal drag drives z with its sign flipped.
 * Each delta is clamped, then scaled by rotationSpeed and frame time. Within maxRotation degrees
 * of level an axis moves freely; beyond that, only a drag back toward level is applied.
 */
using UnityEngine;

public class PlatformController : MonoBehaviour
{
    [SerializeField]
    float rotationSpeed;
    
    [SerializeField]
    float maxDeltaTouch;

    public float maxRotation;

    Rigidbody rb;

    Touch touch;

    Vector3 currentRotation;
    Vector3 targetRotation;

    float xDeltaTouch;
    float yDeltaTouch;

    void Start()
    {
        rb = GetComponent<Rigidbody>();

        targetRotation = Vector3.zero;
    }
    void Update()
    {
        if (Input.touchCount > 0 && GameManager.instance.GetGameState() == GameManager.GameState.GAME)
        {
            touch = Input.GetTouch(0);

            // Euler angles read from a quaternion lie in 0 to 360, so a tilt of -5 degrees reads
            // as 355; the range checks below rely on that form.
            currentRotation = rb.rotation.eulerAngles;

            // This caps how far one frame's drag can tilt: with maxDeltaTouch 20, a 50-pixel jump
            // counts as 20.
            xDeltaTouch = Mathf.Clamp(touch.deltaPosition.x, -maxDeltaTouch, maxDeltaTouch);
            yDeltaTouch = Mathf.Clamp(touch.deltaPosition.y, -maxDeltaTouch, maxDeltaTouch);

            if (currentRotation.x < 0f)
            {
                currentRotation.x = 0f;
            }
            if (currentRotation.z < 0f)
            {
                currentRotation.z = 0f;
            }
            
            if (touch.phase == TouchPhase.Moved)
            {
                // With maxRotation 15, x at 20 moves only with a negative yDeltaTouch, back toward
                // 15, and x at 340 moves only with a positive one, toward 345.
                if ( WithinRange(currentRotation.x, 0f, maxRotation)    || 
    
                    (WithinRange(currentRotation.x, maxRotation, 180f)          && yDeltaTouch < 0f) ||
                     WithinRange(currentRotation.x, 360f-maxRotation, 360f)     ||

                    ((WithinRange(currentRotation.x, 180f, 360f-maxRotation))   && yDeltaTouch > 0f)

                    )
                {
                    // An axis whose check fails keeps last frame's value.
                    targetRotation.x = currentRotation.x + yDeltaTouch * rotationSpeed * Time.deltaTime;
                }

                if ( WithinRange(currentRotation.z, 0f, maxRotation)        ||    
                    (WithinRange(currentRotation.z, maxRotation, 180f)      && xDeltaTouch > 0f) ||
                     WithinRange(currentRotation.z, 360f-maxRotation, 360f) ||

                    ((WithinRange(currentRotation.z, 180f, 360f-maxRotation))   && xDeltaTouch < 0f)
                )
                {
                    targetRotation.z = currentRotation.z + (-xDeltaTouch) * rotationSpeed * Time.deltaTime;
                }

                

                rb.MoveRotation(Quaternion.Euler(targetRotation));
                
            }
        }
    }

    /// <summary>
    /// Inclusive at both ends, so a value exactly at maxRotation passes the free-range check.
    /// </summary>
    bool WithinRange(float f, float min, float max)
    {
        if (f >= min && f <= max)
        {
            return true;
        }
        return false;
    }
}
