/*
 * Places diamonds at random spots on the current platform while the game is in GameState.GAME.
 * Enabling the object reads the selected platform's holes and starts the timed spawn loop;
 * disabling it destroys the diamonds it parented. Each cycle DiamondPosition picks a point outside
 * every hole and retries when it overlaps an existing diamond, counting attempts in
 * GameManager.placeDiamondTries, which a spawn, a pickup and a return to state 0 reset.
 */
using System.Collections;
using UnityEngine;

public class DiamondSpawner : MonoBehaviour
{
    [SerializeField] private float minRange = -9;
    [SerializeField] private float maxRange = 9;
    [SerializeField] private float minTime = 5;
    [SerializeField] private float maxTime = 10;
    [SerializeField] private float diamondY = 1.5f;
    /// <summary>
    /// Compared with the integer placeDiamondTries: with 3, the third overlap stops retrying and
    /// that cycle spawns nothing.
    /// </summary>
    [SerializeField] private float maxDiamondPlaceTries = 3;
    [SerializeField] private DiamondHandler diamond;
    private Platform.Holes[] holes;
    /// <summary>
    /// Read from the prefab so the overlap test uses the diamond's capsule size.
    /// </summary>
    private CapsuleCollider diamondCollider;
    private Vector3 pos;
    
    private void Awake()
    {
        diamondCollider = diamond.GetComponent<CapsuleCollider>();
    }

    private void OnEnable()
    {
        // platforms[0] points at the selected type's array, so this picks the holes of the
        // platform now in play.
        holes = GameManager.instance.platforms[0][GameManager.instance.currentPlatform].holes;
        StartCoroutine(SpawnDiamonds());
    }

    private void OnDisable()
    {
        DiamondHandler[] diamonds = GetComponentsInChildren<DiamondHandler>();
        foreach (DiamondHandler diamond in diamonds)
        {
            Destroy(diamond.gameObject);
        }
    }

    private IEnumerator SpawnDiamonds()
    {
        yield return new WaitForSeconds(Random.Range(minTime, maxTime));
        // The loop ends after the next wait once the state leaves GAME; deactivating the object
        // stops the coroutine as well.
        while (GameManager.instance.GetGameState() == GameManager.GameState.GAME)
        {
            DiamondPosition();
            // When retries ran out, pos may overlap a diamond, so nothing spawns; the counter
            // stays at its limit and later cycles skip too until a pickup or state 0 clears it.
            if (GameManager.instance.placeDiamondTries < maxDiamondPlaceTries)
            {
                Instantiate(diamond, gameObject.transform).transform.localPosition = pos;
                GameManager.instance.placeDiamondTries = 0;
            }
            yield return new WaitForSeconds(Random.Range(minTime, maxTime));
        }
    }
    
    private void DiamondPosition()
    {
        bool overlapsHole;
        // Rejection sampling on the XZ square, with squared distances to skip a square root: a
        // point at (3, 3.5) against a hole at (2, 3) of radius 1.5 gives 1.25 ≤ 2.25 and is drawn
        // again. Some of the square must lie outside every hole for the loop to end.
        do
        {
            overlapsHole = false;
            pos = new Vector3(Random.Range(minRange, maxRange), diamondY, Random.Range(minRange, maxRange));
            Vector3 posOnPlane = new Vector3(pos.x, 0, pos.z);

            foreach (var hole in holes)
            {
                Vector3 holeCenterOnPlane = new Vector3(hole.center.x, 0, hole.center.z);

                float distanceSquared = (posOnPlane - holeCenterOnPlane).sqrMagnitude;

                if (distanceSquared <= hole.radius * hole.radius)
                {
                    overlapsHole = true;
                    break;
                }
            }
        } while (overlapsHole);

        // pos is local, so it is moved into world space to match the world-space bounds of
        // existing colliders.
        Bounds diamondBounds = new Bounds(transform.TransformPoint(pos), new Vector3(diamondCollider.radius * 2, diamondCollider.height, diamondCollider.radius * 2));
        DiamondHandler[] diamonds = FindObjectsOfType<DiamondHandler>();

        foreach (var d in diamonds)
        {
            Collider col = d.GetComponent<CapsuleCollider>();
            if (col.bounds.Intersects(diamondBounds))
            {
                // Below the limit the recursion draws a fresh point; at the limit it stops and
                // leaves pos overlapping.
                GameManager.instance.placeDiamondTries++;
                if (GameManager.instance.placeDiamondTries < maxDiamondPlaceTries)
                {
                    DiamondPosition();
                    return;
                }
                else
                {
                    break;
                }
            }
        }
    }
}
