/*
 * Spawns balls above a tilting platform at random spots and random intervals. The interval,
 * spread, red-ball chance and ball strength come from inspector schedules keyed by elapsed game
 * time. Update advances the shared game timer in GameManager.instance, counts down the three boost
 * timers there and copies the matching schedule entry into fields. The SpawnBalls coroutine,
 * started in OnEnable, reads those fields on each pass. Spawned balls are parented to this object
 * so OnDisable can remove them, and each schedule array needs at least one entry because Start
 * reads index 0.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ItemSpawner : MonoBehaviour
{   
    [SerializeField]
    PlatformController platform;

    [SerializeField]
    SpawnTimes[] spawnTimes;

    [SerializeField]
    SpawnRanges[] spawnRanges;

    [SerializeField]
    EnemyChances[] enemyChances;

    [SerializeField]
    BallsStrength[] ballsStrength;

    [SerializeField]
    BallController ball;

    [SerializeField]
    Material enemyMaterial;

    [SerializeField]
    Material yellowMaterial;

    [SerializeField]
    Material blueMaterial;

    [SerializeField]
    Text onlyYellowBallsTimeText;

    [SerializeField]
    Text onlyBlueBallsTimeText;

    [SerializeField]
    Text stopRedBallsTimeText;

    [SerializeField]
    float ballY;

    [SerializeField]
    Text timerTest;

    [SerializeField]
    Text spawnTimesTest;

    [SerializeField]
    Text weightTest;

    /// <summary>
    /// Current schedule values, written by Start and Update and read by SpawnBalls; each keeps its
    /// last value while no schedule entry matches the timer.
    /// </summary>
    float minTimeFloat;
    float maxTimeFloat;
    float minRangeFloat;
    float maxRangeFloat;
    float enemyChanceFloat;
    float randomFloat;

    /// <summary>
    /// Local copy of the shared GameManager timer, refreshed each GAME frame before the schedule
    /// lookups.
    /// </summary>
    float gameTimer;

    /// <summary>
    /// Hole circles of the selected platform, with centers relative to the platform position.
    /// </summary>
    Platform.Holes[] holes;

    AudioSource audioSource;

    Vector3 pos;
    
    void Start()
    {
        audioSource = GetComponent<AudioSource>();
        // Seeds the fields from the first entry of each schedule without the time and weight
        // changers that Update applies, so these values hold until Update finds a matching entry.
        minTimeFloat = spawnTimes[0].minTime;
        maxTimeFloat = spawnTimes[0].maxTime;
        minRangeFloat = spawnRanges[0].minRange;
        maxRangeFloat = spawnRanges[0].maxRange;
        enemyChanceFloat = enemyChances[0].enemyChance;
        GameManager.instance.ballStrengthFloat = ballsStrength[0].strength;
    }

    void OnEnable()
    {
        // Holes are reloaded on every enable, so a platform change between rounds takes effect.
        holes = GameManager.instance.platforms[0][GameManager.instance.currentPlatform].holes;
        // Coroutine code up to its first yield runs inside StartCoroutine, and OnEnable comes
        // before Start on the first enable, so that first delay reads the interval fields as they
        // stand at this moment.
        StartCoroutine(SpawnBalls());
    }

    void OnDisable()
    {
        // Balls are instantiated as children of this object, so this removes every ball still in
        // play.
        foreach (BallController ball in GetComponentsInChildren<BallController>())
        {
            Destroy(ball.gameObject);
        }
    }

    void Update()
    {
        // Timers and schedules only advance in the GAME state, so other states freeze them.
        if (GameManager.instance.GetGameState() == GameManager.GameState.GAME)
        {
            GameManager.instance.gameTimer += Time.deltaTime;
            gameTimer = GameManager.instance.gameTimer;

            // Each boost timer counts down here and is shown in whole seconds, so 2.6 shows "3s".
            // At zero or below it stops decreasing and the label shows a fixed "30s".
            if (GameManager.instance.onlyYellowBallsTimer > 0f)
            {
                GameManager.instance.onlyYellowBallsTimer -= Time.deltaTime;
                onlyYellowBallsTimeText.text = Mathf.RoundToInt(GameManager.instance.onlyYellowBallsTimer).ToString() + "s";
            }
            else
            {
                onlyYellowBallsTimeText.text = "30s";
            }

            if (GameManager.instance.onlyBlueBallsTimer > 0f)
            {
                GameManager.instance.onlyBlueBallsTimer -= Time.deltaTime;
                onlyBlueBallsTimeText.text = Mathf.RoundToInt(GameManager.instance.onlyBlueBallsTimer).ToString() + "s";
            }
            else
            {
                onlyBlueBallsTimeText.text = "30s";
            }

            if (GameManager.instance.stopRedBallsTimer > 0f)
            {
                GameManager.instance.stopRedBallsTimer -= Time.deltaTime;
                stopRedBallsTimeText.text = Mathf.RoundToInt(GameManager.instance.stopRedBallsTimer).ToString() + "s";
            }
            else
            {
                stopRedBallsTimeText.text = "30s";
            }


            // Picks entry i with timeFromStart[i] <= timer < timeFromStart[i+1], so entries must
            // be sorted ascending. With times 0, 30 and 60, a timer of 45 picks entry 1. For the
            // last entry, next clamps to i and the range is empty, so past the last threshold the
            // previous match's values stay.
            for (int i = 0; i < spawnTimes.Length; ++i)
            {
                int next = Mathf.Clamp(i + 1, 0, spawnTimes.Length - 1);
                if ( gameTimer >= spawnTimes[i].timeFromStart && 
                     gameTimer <  spawnTimes[next].timeFromStart)
                {
                    // The interval scales with spawningTimeChanger: with minTime 2, maxTime 4 and
                    // a changer of 0.5, balls wait between 1 and 2 seconds.
                    minTimeFloat = spawnTimes[i].minTime * GameManager.instance.spawningTimeChanger;
                    maxTimeFloat = spawnTimes[i].maxTime * GameManager.instance.spawningTimeChanger;
                    break;
                }
            }

            // This uses the same interval lookup for the spread, and the loops below use it for
            // the red chance and the strength; each schedule needs its own entries sorted by
            // timeFromStart.
            for (int i = 0; i < spawnRanges.Length; ++i)
            {
                int next = Mathf.Clamp(i + 1, 0, spawnRanges.Length - 1);
                if ( gameTimer >= spawnRanges[i].timeFromStart && 
                     gameTimer <  spawnRanges[next].timeFromStart)
                {
                    minRangeFloat = spawnRanges[i].minRange;
                    maxRangeFloat = spawnRanges[i].maxRange;
                    break;
                }
            }

            for (int i = 0; i < enemyChances.Length; ++i)
            {
                int next = Mathf.Clamp(i + 1, 0, enemyChances.Length - 1);
                if ( gameTimer >= enemyChances[i].timeFromStart && 
                     gameTimer <  enemyChances[next].timeFromStart)
                {
                    enemyChanceFloat = enemyChances[i].enemyChance;
                    break;
                }
            }

            for (int i = 0; i < ballsStrength.Length; ++i)
            {
                int next = Mathf.Clamp(i + 1, 0, ballsStrength.Length - 1);
                if ( gameTimer >= ballsStrength[i].timeFromStart && 
                     gameTimer <  ballsStrength[next].timeFromStart)
                {
                    // Strength is published to GameManager and scaled by weightChanger: strength 3
                    // with a changer of 2 gives 6.
                    GameManager.instance.ballStrengthFloat = ballsStrength[i].strength * GameManager.instance.weightChanger;
                    break;
                }
            }

            timerTest.text = "TIMER: " + (int)gameTimer;
            spawnTimesTest.text = "SPAWN TIME: " + minTimeFloat + " - " + maxTimeFloat;
            weightTest.text = "WEIGHT: " + GameManager.instance.ballStrengthFloat;
        }
    }

    /// <summary>
    /// Loops while the state is GAME. Each pass draws a position and retries next frame if it falls
    /// in a hole; otherwise it spawns one ball and waits a random interval. Leaving GAME ends the
    /// coroutine, and only OnEnable starts a new run.
    /// </summary>
    IEnumerator SpawnBalls()
    {
        yield return new WaitForSeconds(Random.Range(minTimeFloat, maxTimeFloat));

        // Read once per run, so the blue-ball setting is fixed until the coroutine restarts. The
        // index comes from the saved preference, while the holes use
        // GameManager.instance.currentPlatform.
        bool spawnBlueBalls = GameManager.instance.platforms[0][PlayerPrefs.GetInt("currentPlatform")].spawnBlueBalls;

        while (GameManager.instance.GetGameState() == GameManager.GameState.GAME)
        {
            bool overlapsHole = false;

            // x and z take independent offsets from the same range, so the spawn area is a square:
            // with range -2 to 2 and the platform at (5, 0, 0), x lies in 3 to 7.
            pos = new Vector3(Random.Range(minRangeFloat, maxRangeFloat) + platform.transform.position.x, ballY, Random.Range(minRangeFloat, maxRangeFloat) + platform.transform.position.z);

            Vector3 ballPos = new Vector3(pos.x, 0, pos.z);

            // Holes are tested in the horizontal plane by squared distance, offset by the platform
            // position only, not its rotation. With hole center (1, 0, 0), radius 0.5, platform at
            // the origin and ball at (1.3, y, 0.2), the squared distance 0.13 is within 0.25, so
            // the spot is rejected.
            foreach ( Platform.Holes hole in holes )
            {
                Vector3 holeWorldPos = new Vector3(platform.transform.position.x + hole.center.x, 0f, platform.transform.position.z + hole.center.z);

                if ((ballPos - holeWorldPos).sqrMagnitude <= hole.radius * hole.radius)
                {
                    overlapsHole = true;
                    break;
                }
            }

            // A rejected position retries in the next frame.
            if (overlapsHole)
            {
                yield return null;
                continue;
            }

            else
            {
                // The red check comes first, so red balls still appear during the only-yellow or
                // only-blue boosts; only the stop-red timer blocks them. With enemyChance 0.2, a
                // roll of 0.15 gives red and a roll of 0.3 falls through to the boost checks.
                randomFloat = Random.Range(0f, 1f);

                BallController spawned = Instantiate(ball, pos, Quaternion.identity, gameObject.transform);

                MeshRenderer ballMeshRenderer = spawned.GetComponent<MeshRenderer>();

                if (GameManager.instance.stopRedBallsTimer <= 0f && randomFloat <= enemyChanceFloat)
                {
                    spawned.ballType = 0; //red ball
                    ballMeshRenderer.material = enemyMaterial;
                }
                else if (GameManager.instance.onlyYellowBallsTimer > 0f)
                {
                    spawned.ballType = 1; //yellow ball
                    ballMeshRenderer.material = yellowMaterial;
                }
                else if (GameManager.instance.onlyBlueBallsTimer > 0f)
                {
                    spawned.ballType = 2; //blue ball
                    ballMeshRenderer.material = blueMaterial;
                }
                else
                {
                    // A fresh roll above 0.5 gives blue when the platform allows blue balls; every
                    // other case gives yellow.
                    randomFloat = Random.Range(0f, 1f);

                    if (spawnBlueBalls && randomFloat > 0.5f)
                    {
                        spawned.ballType = 2; //blue ball
                        ballMeshRenderer.material = blueMaterial;
                    }
                    else
                    {
                        spawned.ballType = 1; //yellow ball
                        ballMeshRenderer.material = yellowMaterial;
                    }
                        
                }

                // The wait reads the interval fields at this moment, so schedule changes in Update
                // apply from the next spawn.
                yield return new WaitForSeconds(Random.Range(minTimeFloat, maxTimeFloat));
            }
        }
    }

    /// <summary>
    /// timeFromStart is a threshold in seconds of game time; minTime and maxTime bound the wait
    /// between spawns before spawningTimeChanger is applied.
    /// </summary>
    [System.Serializable]
    private struct SpawnTimes
    {
        public float timeFromStart;
        public float minTime;
        public float maxTime;
    }

    /// <summary>
    /// minRange and maxRange bound the offset from the platform position on both x and z.
    /// </summary>
    [System.Serializable]
    private struct SpawnRanges
    {
        public float timeFromStart;
        public float minRange;
        public float maxRange;
    }

    /// <summary>
    /// enemyChance is compared with a roll from 0 to 1, so 1 makes every spawn red unless the
    /// stop-red timer is running.
    /// </summary>
    [System.Serializable]
    private struct EnemyChances
    {
        public float timeFromStart;
        public float enemyChance;
    }

    /// <summary>
    /// strength is scaled by weightChanger and written to GameManager.instance.ballStrengthFloat.
    /// </summary>
    [System.Serializable]
    private struct BallsStrength
    {
        public float timeFromStart;
        public float strength;
    }

}
