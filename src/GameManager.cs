/*
 * Holds the game's shared state as the singleton GameManager.instance and switches the scene
 * between five numbered states: 0 start screen, GameState.GAME (1) play, 2 game over, 3 shop and 4
 * second shop. SetGameState toggles panels, the platform, the play plane and the item and diamond
 * spawners, so enabling or disabling them starts or stops their own logic. Scores, diamonds, best
 * scores, unlocks and selections persist in PlayerPrefs under string keys. Public fields such as
 * destroyMode and placeDiamondTries are shared with other components, and states 0 and 2 reset the
 * round modifiers to neutral values.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first GameManager to run Awake; a later one leaves it unchanged but still
    /// initialises its own fields.
    /// </summary>
    public static GameManager instance;

    /// <summary>
    /// Only the play state has a name; the others are passed as bare numbers.
    /// </summary>
    public static class GameState
    {
        public const int GAME = 1;
    }
    
    [Header("Objects")]
    [SerializeField] private PlatformController platform;
    [SerializeField] private ItemSpawner items;
    [SerializeField] private DiamondSpawner diamonds;
    [SerializeField] private RectTransform platformsParent;
    [SerializeField] private RectTransform platforms1BallParent;
    [SerializeField] private RectTransform platforms2BallsParent;
    [SerializeField] private Transform plane;
    [SerializeField] private Transform lightsAndCollidersParent;
    [SerializeField] private UiManager uiManager;
    
    [Header("Panels")]
    [SerializeField] private GameObject startPanel;
    [SerializeField] private GameObject gamePanel;
    [SerializeField] private GameObject gameOverPanel;
    [SerializeField] private GameObject shopPanel;
    [SerializeField] private GameObject shop2Panel;
    
    [Header("Start Texts")]
    [SerializeField] private Text bestScoreStartText;
    [SerializeField] private Text diamondsStartText;

    [Header("In-Game Texts")]
    [SerializeField] private Text scoreInGameText;
    [SerializeField] private Text diamondsInGameText;

    [Header("Game Over Texts & Buttons")]
    [SerializeField] private Text scoreOverText;
    [SerializeField] private Text bestScoreOverText;
    [SerializeField] private Text gainedDiamondsOverText;
    [SerializeField] private Text totalDiamondsOverText;
    [SerializeField] private RectTransform replayButton;
    
    [Header("In-Game Boosts Texts")]
    [SerializeField] private Text onlyYellowBallsTimeText;
    [SerializeField] private Text onlyBlueBallsTimeText;
    [SerializeField] private Text stopRedBallsTimeText;
    /// <summary>
    /// Indexed like the boost0, boost1 and later PlayerPrefs keys that hold each boost's amount.
    /// </summary>
    public Text[] boostsAmountTexts;

    [Header("Game Over Panels")]
    [SerializeField] private RectTransform newModePanel;
    [SerializeField] private RectTransform newPlatformPanel;
    [SerializeField] private RectTransform newRecordPanel;

    [Header("Others")]
    [SerializeField] private int scoreToExtraDiamond = 10;
    [SerializeField] private float durationOfAddingExtraDiamonds = 1;
    
    [Header("Shop Buttons")]
    [SerializeField] private RectTransform shop1BallButton;
    [SerializeField] private RectTransform shop2BallsButton;

    [SerializeField] private Vector3 platformPositionInGame;
    [SerializeField] private Vector3 platformPositionOutOfGame;
    
    /// <summary>
    /// Index 1 holds the platforms under platforms1BallParent, 2 those under platforms2BallsParent,
    /// and 0 aliases whichever of them currentPlatformType selects.
    /// </summary>
    [HideInInspector] public Platform[][] platforms = new Platform[3][];
    [HideInInspector] public int currentPlatformType;
    [HideInInspector] public int shopType;
    [HideInInspector] public int shop2Type;
    /// <summary>
    /// Overlap retry count shared with DiamondSpawner and DiamondHandler.
    /// </summary>
    [HideInInspector] public int placeDiamondTries;
    [HideInInspector] public int currentPlatform;
    [HideInInspector] public float gameTimer;
    [HideInInspector] public float ballStrengthFloat;
    [HideInInspector] public float onlyYellowBallsTimer;
    [HideInInspector] public float onlyBlueBallsTimer;
    [HideInInspector] public float stopRedBallsTimer;
    [HideInInspector] public float spawningTimeChanger;
    [HideInInspector] public float weightChanger;
    /// <summary>
    /// Cleared by BallController after one ball is destroyed, and by states 0 and 2.
    /// </summary>
    [HideInInspector] public bool destroyMode;
    /// <summary>
    /// Device acceleration read when play starts, with currentAcceleration starting from zero.
    /// </summary>
    [HideInInspector] public Vector3 initialAcceleration;
    [HideInInspector] public Vector3 currentAcceleration;
    [HideInInspector] public LightsAndColliders[] lightsAndCollidersList;
    
    public int[] boostsPrices;
    public int[] unlockNewModePlatforms;
    public Material[] platformMaterials;

    public int platformColorPrice;
    private int gameState;
    private int score;
    private int diamondsInGame;
    private int bestScoreBefore;
    private Platform currentPlatformObject;
    private MeshFilter platformMesh;
    private MeshRenderer platformMeshRenderer;
    private MeshCollider platformCollider;
    private Animator newModeAnim;
    private Animator newPlatformAnim;
    private Animator newRecordAnim;

    private void Awake()
    {
        gameTimer = 0;
        onlyYellowBallsTimer = 0;
        onlyBlueBallsTimer = 0;
        stopRedBallsTimer = 0;
        gameState = 0;
        spawningTimeChanger = 1;
        weightChanger = 1;
        destroyMode = false;
        ballStrengthFloat = 0;
        score = 0;
        diamondsInGame = 0;
        placeDiamondTries = 0;
        
        currentPlatform = PlayerPrefs.GetInt("currentPlatform", 0);
        // Type defaults to 1 because index 0 is only an alias and the real arrays live at 1 and 2.
        currentPlatformType = PlayerPrefs.GetInt("currentPlatformType", 1);

        initialAcceleration = Input.acceleration;
        currentAcceleration = Vector3.zero;

        // Written on every launch so these two keys always read 1.
        PlayerPrefs.SetInt("platform0", 1);
        PlayerPrefs.SetInt("platformColor0", 1);

        platformMesh = platform.GetComponent<MeshFilter>();
        platformMeshRenderer = platform.GetComponent<MeshRenderer>();
        platformCollider = platform.GetComponent<MeshCollider>();
        
        // true includes inactive children, so disabled platform templates are still collected.
        platforms[1] = platforms1BallParent.transform.GetComponentsInChildren<Platform>(true);
        platforms[2] = platforms2BallsParent.transform.GetComponentsInChildren<Platform>(true);
        platforms[0] = platforms[currentPlatformType];

        lightsAndCollidersList = lightsAndCollidersParent.GetComponentsInChildren<LightsAndColliders>(true);

        newModeAnim = newModePanel.GetComponent<Animator>();
        newPlatformAnim = newPlatformPanel.GetComponent<Animator>();
        newRecordAnim = newRecordPanel.GetComponent<Animator>();
        
        if (instance == null)
        {
            instance = this;
        }
    }

    private void Start()
    {
        // Start runs after every Awake, so the arrays and components gathered there exist when
        // state 0 builds the start screen.
        SetGameState(0);
    }

    /// <summary>
    /// Counts only this round; the saved total is updated at game over.
    /// </summary>
    public void AddDiamonds(int amount)
    {
        diamondsInGame += amount;
        diamondsInGameText.text = diamondsInGame.ToString();
    }

    public int GetScore()
    {
        return score;
    }

    public void AddScore(int score)
    {
        this.score += score;
        scoreInGameText.text = this.score.ToString();
    }

    public int GetGameState()
    {
        return gameState;
    }

    /// <summary>
    /// Acts only when the state changes, except 0, which always reruns to reload saved selections
    /// and reset the round; repeating any other state does nothing.
    /// </summary>
    public void SetGameState(int state)
    {
        if (gameState != state || state == 0)
        {
            gameState = state;
            switch (state)
            {
                case 0:
                    // Rereading PlayerPrefs picks up selections saved since the last visit, such
                    // as the platform unlocked at game over.
                    currentPlatform = PlayerPrefs.GetInt("currentPlatform", 0);
                    currentPlatformType = PlayerPrefs.GetInt("currentPlatformType", 1);
                    platforms[0] = platforms[currentPlatformType];
                    currentPlatformObject = platforms[0][currentPlatform];
                    // The single playing platform takes the selected template's mesh, collider
                    // mesh and materials, then the saved platformMaterial index replaces its main
                    // material.
                    platformMesh.mesh = currentPlatformObject.GetComponent<MeshFilter>().mesh;
                    platformCollider.sharedMesh = currentPlatformObject.GetComponent<MeshFilter>().mesh;
                    platformMeshRenderer.materials = currentPlatformObject.GetComponent<MeshRenderer>().materials;
                    platformMeshRenderer.material = platformMaterials[PlayerPrefs.GetInt("platformMaterial", 0)];
                    platform.transform.position = platformPositionOutOfGame;
                    // Only the LightsAndColliders object referenced by the selected platform stays
                    // active.
                    foreach (LightsAndColliders lightsAndColliders in lightsAndCollidersList)
                    {
                        lightsAndColliders.gameObject.SetActive(lightsAndColliders.gameObject == platforms[0][currentPlatform].lightsAndColliders);
                    }
                    startPanel.SetActive(true);
                    gamePanel.SetActive(false);
                    gameOverPanel.SetActive(false);
                    shopPanel.SetActive(false);
                    shop2Panel.SetActive(false);
                    platform.gameObject.SetActive(true);
                    plane.gameObject.SetActive(false);
                    items.gameObject.SetActive(false);
                    diamonds.gameObject.SetActive(false);
                    platform.transform.rotation = Quaternion.identity;
                    // Best scores are keyed by type and index: type 1, platform 2 reads
                    // bestScore1_2.
                    bestScoreStartText.text = PlayerPrefs.GetInt("bestScore" + currentPlatformType + "_" + currentPlatform, 0).ToString();
                    diamondsStartText.text = PlayerPrefs.GetInt("diamonds", 0).ToString();
                    // Written before score is cleared, so the text shows the last round's score
                    // until play begins.
                    scoreInGameText.text = score.ToString();
                    score = 0;
                    diamondsInGame = 0;
                    placeDiamondTries = 0;
                    gameTimer = 0;
                    onlyYellowBallsTimer = 0;
                    onlyBlueBallsTimer = 0;
                    stopRedBallsTimer = 0;
                    spawningTimeChanger = 1;
                    weightChanger = 1;
                    destroyMode = false;
                    ballStrengthFloat = 0;
                    break;
                // Enabling items and diamonds starts their spawning; DiamondSpawner reads the
                // holes of currentPlatform at that moment.
                case GameState.GAME:
                    platform.transform.position = platformPositionInGame;
                    startPanel.SetActive(false);
                    gamePanel.SetActive(true);
                    gameOverPanel.SetActive(false);
                    shopPanel.SetActive(false);
                    shop2Panel.SetActive(false);
                    plane.gameObject.SetActive(true);
                    items.gameObject.SetActive(true);
                    diamonds.gameObject.SetActive(true);
                    scoreInGameText.text = score.ToString();
                    diamondsInGameText.text = diamondsInGame.ToString();
                    onlyYellowBallsTimeText.text = "30s";
                    onlyBlueBallsTimeText.text = "30s";
                    stopRedBallsTimeText.text = "30s";
                    for (int i = 0; i < boostsAmountTexts.Length; i++)
                    {
                        boostsAmountTexts[i].text = PlayerPrefs.GetInt("boost" + i, 0).ToString();
                    }
                    // Reread so the stored starting value matches the device at the start of this
                    // round.
                    initialAcceleration = Input.acceleration;
                    currentAcceleration = Vector3.zero;
                    break;
                // The plane, items and diamonds stay visible behind the game-over panel while ball
                // positions are frozen.
                case 2:
                    startPanel.SetActive(false);
                    gamePanel.SetActive(false);
                    gameOverPanel.SetActive(true);
                    shopPanel.SetActive(false);
                    shop2Panel.SetActive(false);
                    plane.gameObject.SetActive(true);
                    items.gameObject.SetActive(true);
                    diamonds.gameObject.SetActive(true);
                    replayButton.gameObject.SetActive(true);
                    newModePanel.gameObject.SetActive(false);
                    newPlatformPanel.gameObject.SetActive(false);
                    newRecordPanel.gameObject.SetActive(false);

                    BallController[] balls = items.GetComponentsInChildren<BallController>();
                    foreach (BallController bc in balls)
                    {
                        bc.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezePosition;
                    }

                    int totalDiamonds = PlayerPrefs.GetInt("diamonds", 0) + diamondsInGame;

                    // Integer division floors the result. With 10 score per diamond, a score of 37
                    // gives 3 extra.
                    int additionalDiamonds = score / scoreToExtraDiamond;

                    // Example: saved 50 plus 4 collected is 54, plus 3 extra makes 57. The full
                    // sum is saved at once; the coroutine only animates the texts.
                    int sum = totalDiamonds + additionalDiamonds;

                    gainedDiamondsOverText.text = diamondsInGame.ToString();
                    totalDiamondsOverText.text = "TOTAL: " + totalDiamonds;

                    StartCoroutine(DiamondsAddingLive(totalDiamonds, additionalDiamonds));

                    PlayerPrefs.SetInt("diamonds", sum);

                    // Read before the new best is saved so the unlock test below compares against
                    // the old best.
                    bestScoreBefore = PlayerPrefs.GetInt("bestScore" + currentPlatformType + "_" + currentPlatform, 0);
                    if (score > bestScoreBefore)
                    {
                        newRecordPanel.gameObject.transform.position = new Vector3(0, 600, 0);
                        newRecordPanel.gameObject.SetActive(true);
                        PlayerPrefs.SetInt("bestScore" + currentPlatformType + "_" + currentPlatform, score);
                        // The next platform unlocks only when this round first crosses its price:
                        // price 100, old best 80 and score 120 unlock it, an old best of 100 does
                        // not. Only the saved selection moves; the currentPlatform field keeps the
                        // played index until the next state 0, so the keys below still name the
                        // played platform.
                        if (currentPlatform < platforms[0].Length - 1 && bestScoreBefore < platforms[0][currentPlatform + 1].price && score >= platforms[0][currentPlatform + 1].price)
                        {
                            newPlatformPanel.gameObject.transform.position = new Vector3(0, 600, 0);
                            newPlatformPanel.gameObject.SetActive(true);
                            PlayerPrefs.SetInt("currentPlatform", currentPlatform + 1);
                            // unlockNewModePlatforms holds, per platform type from 1 up, the index
                            // whose unlock enables two-ball mode; the length check guards the type
                            // - 1 index. The saved flag makes this fire at most once.
                            if (PlayerPrefs.GetInt("2BallsModeEnabled", 0) == 0 && currentPlatformType <= unlockNewModePlatforms.Length && currentPlatform + 1 == unlockNewModePlatforms[currentPlatformType - 1])
                            {
                                PlayerPrefs.SetInt("2BallsModeEnabled", 1);
                                newModePanel.gameObject.transform.position = new Vector3(0, 600, 0);
                                newModePanel.gameObject.SetActive(true);
                                replayButton.gameObject.SetActive(false);
                                // The animator position value matches which panels show: 1 with
                                // record, platform and new mode, 2 with record and platform, 3
                                // with record only.
                                newRecordAnim.SetInteger("position", 1);
                                newPlatformAnim.SetInteger("position", 1);
                            }
                            else
                            {
                                newRecordAnim.SetInteger("position", 2);
                                newPlatformAnim.SetInteger("position", 2);
                            }
                        }
                        else
                        {
                            newRecordAnim.SetInteger("position", 3);
                        }
                    }
                    scoreOverText.text = score.ToString();
                    bestScoreOverText.text = "BEST: " + PlayerPrefs.GetInt("bestScore" + currentPlatformType + "_" + currentPlatform, 0);
                    // Round modifiers go back to neutral so boost effects do not carry into the
                    // next round.
                    gameTimer = 0;
                    onlyYellowBallsTimer = 0;
                    onlyBlueBallsTimer = 0;
                    stopRedBallsTimer = 0;
                    spawningTimeChanger = 1;
                    weightChanger = 1;
                    destroyMode = false;
                    ballStrengthFloat = 0;
                    break;
                case 3:
                    startPanel.SetActive(false);
                    gamePanel.SetActive(false);
                    gameOverPanel.SetActive(false);
                    shopPanel.SetActive(true);
                    shop2Panel.SetActive(false);
                    platform.gameObject.SetActive(false);
                    plane.gameObject.SetActive(false);
                    items.gameObject.SetActive(false);
                    diamonds.gameObject.SetActive(false);
                    // The type switch buttons appear only once two-ball mode is unlocked.
                    if (PlayerPrefs.GetInt("2BallsModeEnabled", 0) == 1)
                    {
                        shop1BallButton.gameObject.SetActive(true);
                        shop2BallsButton.gameObject.SetActive(true);
                    }
                    else
                    {
                        shop1BallButton.gameObject.SetActive(false);
                        shop2BallsButton.gameObject.SetActive(false);
                    }
                    // Set before EnterShop so the shop opens on the type being played.
                    shopType = currentPlatformType;
                    shopPanel.GetComponent<ShopHandler>().EnterShop();
                    break;
                case 4:
                    startPanel.SetActive(false);
                    gamePanel.SetActive(false);
                    gameOverPanel.SetActive(false);
                    shopPanel.SetActive(false);
                    shop2Panel.SetActive(true);
                    platform.gameObject.SetActive(false);
                    plane.gameObject.SetActive(false);
                    items.gameObject.SetActive(false);
                    diamonds.gameObject.SetActive(false);
                    // The second shop always opens on type 0.
                    shop2Type = 0;
                    shop2Panel.GetComponent<Shop2Handler>().EnterShop();
                    break;
            }
        }
    }

    /// <summary>
    /// Animates the game-over counters: after one second the gained and total texts both count up
    /// by extra over durationOfAddingExtraDiamonds, truncating each frame's value, then are set to
    /// the exact targets because the loop exits before progress reaches 1. Example: 4 gained, 3
    /// extra, 1 second gives (int)5.5 = 5 at half a second. A duration of 0 skips straight to the
    /// final values.
    /// </summary>
    private IEnumerator DiamondsAddingLive(int total, int extra)
    {
        yield return new WaitForSeconds(1);

        int target = diamondsInGame + extra;

        int totalTarget = total + extra;
        
        for (float timer = 0; timer < durationOfAddingExtraDiamonds; timer += Time.deltaTime)
        {
            float progress = timer / durationOfAddingExtraDiamonds;
            gainedDiamondsOverText.text = ((int)Mathf.Lerp(diamondsInGame, target, progress)).ToString();
            totalDiamondsOverText.text = "TOTAL: " + ((int)Mathf.Lerp(total, totalTarget, progress)).ToString();
                
            yield return null;
        }

        gainedDiamondsOverText.text = target.ToString();
        totalDiamondsOverText.text = "TOTAL: " + totalTarget.ToString();
    }
}
