/*
 * Drives one ball during play: it caps upward bounce, reacts when the ball has dropped past the
 * platform, handles the tap-to-destroy boost, and tilts the platform when the ball first lands on
 * it. Update reads the shared GameManager.instance state and acts only in GameState.GAME, taking
 * destroyMode and ballStrengthFloat from that singleton. A fallen ball either keeps dropping or
 * schedules GameOver, which moves GameManager to state 2 unless inHole is set. OnCollisionEnter
 * turns the ball's offset from the platform centre into a clamped Euler tilt applied through the
 * platform's Rigidbody.
 */
using UnityEngine;

public class BallController : MonoBehaviour
{
    [SerializeField] private AudioClip ballHit;
    [SerializeField] private AudioClip ballExplode;
    [SerializeField] private PlatformController platform;
    [SerializeField] private ParticleSystem explosionEffect;
    [SerializeField] private Camera mainCamera;
    /// <summary>
    /// Downward speed forced on a type 0 ball once it is below the platform.
    /// </summary>
    public float fallBelowPlatformSpeed;
    [HideInInspector] public bool inHole;
    /// <summary>
    /// Zero makes a fallen ball keep dropping; any other value ends the game instead.
    /// </summary>
    [HideInInspector] public int ballType;
    /// <summary>
    /// Set on the first platform contact and never cleared in this class, so each ball tilts the
    /// platform only once.
    /// </summary>
    private bool isHit;
    private Rigidbody rb;
    private AudioSource audioSource;

    private void Start()
    {
        rb = GetComponent<Rigidbody>();
        audioSource = GetComponent<AudioSource>();
    }

    private void FixedUpdate()
    {
        if (rb.velocity.y > 1)
        {
            // Replaces the whole velocity, horizontal parts included, with the gravity vector, so
            // an upward bounce faster than 1 unit per second becomes a fall.
            rb.velocity = Physics.gravity; //Max ball velocity
        }
    }

    private void Update()
    {
        if (GameManager.instance.GetGameState() == GameManager.GameState.GAME)
        {
            //Ball below the platform
            if (!Physics.Raycast(new Ray(transform.position, Vector3.down)) && transform.position.y < platform.transform.position.y - 9)
            {
                // Reached when a downward ray finds no collider and the ball sits more than 9
                // units below the platform's position.
                if (ballType == 0)
                {
                    rb.velocity = new Vector3(0, -fallBelowPlatformSpeed, 0);
                }
                else
                {
                    // Runs every frame while the ball stays below, so GameOver can be queued
                    // several times; SetGameState ignores a repeated state 2. The string must
                    // match the GameOver method name.
                    Invoke("GameOver", 0.5f);
                }
            }

            //Destroy Mode
            if (GameManager.instance.destroyMode)
            {
                // Every ball runs this check; the first one to handle the touch clears
                // destroyMode, so balls updating later in the same frame skip it and one
                // activation removes one ball.
                if (Input.touchCount > 0)
                {
                    if (Input.GetTouch(0).phase == TouchPhase.Began)
                    {
                        Ray ray = mainCamera.ScreenPointToRay(Input.GetTouch(0).position);
                        if (Physics.Raycast(ray, out RaycastHit hit))
                        {
                            if (hit.transform.gameObject.CompareTag("Ball"))
                            {
                                Instantiate(explosionEffect, hit.transform.position, Quaternion.identity);
                                // The sound plays unless the playMusic preference is 0; a missing
                                // key reads as 1.
                                if (PlayerPrefs.GetInt("playMusic", 1) == 1)
                                {
                                    AudioSource.PlayClipAtPoint(ballExplode, mainCamera.transform.position);
                                }
                                Destroy(hit.transform.gameObject);
                                GameManager.instance.destroyMode = false;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Called by name through Invoke, so renaming it breaks the delayed call; a ball flagged inHole
    /// never ends the game.
    /// </summary>
    public void GameOver()
    {
        if (!inHole)
        {
            GameManager.instance.SetGameState(2);
        }
    }

    private void OnCollisionEnter(Collision col)
    {
        if (GameManager.instance.GetGameState() == GameManager.GameState.GAME && col.gameObject.tag.Equals("Platform") && !isHit)
        {
            isHit = true;
            if (PlayerPrefs.GetInt("playMusic", 1) == 1)
            {
                audioSource.PlayOneShot(ballHit);
            }
            var platformRigidbody = col.gameObject.GetComponent<Rigidbody>();
            float maxRotation = col.gameObject.GetComponent<PlatformController>().maxRotation;
            // Offset along z adds to the x angle and offset along x subtracts from the z angle,
            // both scaled by ballStrengthFloat: a ball 2 units toward +z with strength 3 adds 6
            // degrees to x.
            var platformNewRotation = new Vector3(platformRigidbody.rotation.eulerAngles.x + (transform.position.z - col.gameObject.transform.position.z) * GameManager.instance.ballStrengthFloat,
                0, platformRigidbody.rotation.eulerAngles.z - (transform.position.x - col.gameObject.transform.position.x) * GameManager.instance.ballStrengthFloat);
            // Euler angles come back in 0..360, so an allowed tilt lies in [0, maxRotation] or
            // [360 - maxRotation, 360]. An axis already outside that keeps its current angle;
            // otherwise a new angle past the limit snaps back, so with maxRotation 10, 25 becomes
            // 10 and 340 becomes 350.
            if (WithinRange(platformRigidbody.rotation.eulerAngles.x, maxRotation, 360f - maxRotation))
                platformNewRotation.x = platformRigidbody.rotation.eulerAngles.x;
            else
            {
                if (WithinRange(platformNewRotation.x, 0, 180f) && platformNewRotation.x > maxRotation)
                    platformNewRotation.x = maxRotation;
                if (WithinRange(platformNewRotation.x, 180f, 360f) && platformNewRotation.x < 360 - maxRotation)
                    platformNewRotation.x = 360 - maxRotation;
            }

            // The z axis follows the same limits as x.
            if (WithinRange(platformRigidbody.rotation.eulerAngles.z, maxRotation, 360f - maxRotation))
                platformNewRotation.z = platformRigidbody.rotation.eulerAngles.z;
            else
            {
                if (WithinRange(platformNewRotation.z, 0, 180f) && platformNewRotation.z > maxRotation)
                    platformNewRotation.z = maxRotation;
                if (WithinRange(platformNewRotation.z, 180f, 360f) && platformNewRotation.z < 360 - maxRotation)
                    platformNewRotation.z = 360 - maxRotation;
            }

            // MoveRotation turns the platform through its Rigidbody so the physics step carries
            // the change.
            platformRigidbody.MoveRotation(Quaternion.Euler(platformNewRotation));
        }
    }

    /// <summary>
    /// Inclusive at both ends.
    /// </summary>
    private bool WithinRange(float f, float min, float max)
    {
        if (f >= min && f <= max)
            return true;
        return false;
    }
}
