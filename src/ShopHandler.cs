/*
 * Runs a swipeable platform carousel whose panel slides on x, with the nearest platform enlarged
 * and lit. Update is a state machine in phase: dragging moves the panel directly, release starts a
 * glide (2), then a snap (3) to the platform nearest the camera, then back to idle (0). After the
 * snap, the platform is selected and the choose or locked controls update. EnterShop must run
 * first to build the considered list, the swipe limits and the starting selection.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShopHandler : MonoBehaviour
{
    [SerializeField]
    RectTransform platformsPanel;
    [SerializeField]
    RectTransform buyPanel;
    [SerializeField]
    RectTransform lockedPanel;
    [SerializeField]
    RectTransform chooseButton;
    [SerializeField]
    RectTransform platformsPanel1Ball;
    [SerializeField]
    RectTransform platformsPanel2Balls;

    [SerializeField]
    Text diamondsPriceText;
    [SerializeField]
    Text ballsPriceText;
    [SerializeField]
    Text ballsShopText;

    [SerializeField]
    float snapSpeed;
    [SerializeField]
    float swipeSpeed;
    [SerializeField]
    float velocityMultiplier;
    [SerializeField]
    float velocitySpeed;
    [SerializeField]
    float velocityMinSpeed;
    [SerializeField]
    float minTouchSwipe;
    [SerializeField]
    float minLightIntensity;
    [SerializeField]
    float maxLightIntensity;
    [SerializeField]
    float swipeOutOfRange;
    [SerializeField]
    Vector3 minScale;
    [SerializeField]
    Vector3 maxScale;
    [SerializeField]
    AudioClip uiSfx;

    /// <summary>
    /// Spacing between platforms: platform k is centered when the panel sits at x = -k *
    /// platformOffset.
    /// </summary>
    public float platformOffset;

    Touch touch;
    Vector2 touchStartPos;
    Vector3 startPosition = Vector3.zero;
    Vector3 targetPosition = Vector3.zero;

    float touchStartTime;
    float swipeVelocity;
    float progress;
    float glideSpeedFactor;
    float shrink;
    float expand;
    float translation;
    float clampedPositionX;
    float minSwipeRange;
    float lightOff;
    float lightOn;

    int platformsCount;
    int platformsConsideredCount;
    int resizePlatform1;
    int resizePlatform2;
    int phase;

    Light[] lightsCurrent;
    Light[] lightsNext;
    Platform[] platforms;
    /// <summary>
    /// Platforms shown in the carousel: a prefix of the shop type's platforms cut off past the
    /// first one the player has not reached.
    /// </summary>
    Platform[] platformsConsidered;
    List<Platform> platformsConsideredList;

    [HideInInspector]
    public int currentPlatform;

    [HideInInspector]
    public int currentPlatformBefore;

    Camera mainCamera;

    int breakLoopIteration;

    Material platformMaterial;
    void Awake()
    {
        mainCamera = Camera.main;

        currentPlatform = 0;
    }

    void OnEnable()
    {
        EnterShop();
    }    

    public void EnterShop()
    {
        phase = 0;

        switch (GameManager.instance.shopType)
        {
            case 1:
                platformsPanel1Ball.gameObject.SetActive(true);
                platformsPanel2Balls.gameObject.SetActive(false);
                break;
            case 2:
                platformsPanel1Ball.gameObject.SetActive(false);
                platformsPanel2Balls.gameObject.SetActive(true);
                break;
        }

        currentPlatformBefore = PlayerPrefs.GetInt("currentPlatform", 0);
        currentPlatform = currentPlatformBefore;

        platforms = GameManager.instance.platforms[GameManager.instance.shopType];

        platformsCount = platforms.Length;

        ballsShopText.text = PlayerPrefs.GetInt("bestScore" + GameManager.instance.shopType + "_" + currentPlatformBefore, 0).ToString();

        platformsConsideredList = new List<Platform>();

        breakLoopIteration = -1;

        // A platform whose best score falls short of the next price lets that next one in, but the
        // scan stops if the next one also falls short. With prices 0, 10, 20, 30 and best scores 5
        // then 0, i = 0 sets breakLoopIteration to 1, and i = 1 adds platform 1 and stops, leaving
        // two platforms.
        for (int i = 0; i < platformsCount; ++i)
        {
            platformsConsideredList.Add(platforms[i]);

            if (i + 1 < platformsCount && PlayerPrefs.GetInt("bestScore" + GameManager.instance.shopType + "_" + i) < platforms[i + 1].price)
            {
                if (breakLoopIteration < i)
                {
                    breakLoopIteration = i + 1;
                }

                else if (breakLoopIteration >= i)
                {
                    break;
                }
            }
        }

        platformsConsidered = platformsConsideredList.ToArray();

        platformsConsideredCount = platformsConsidered.Length;

        platformMaterial = GameManager.instance.platformMaterials[PlayerPrefs.GetInt("platformMaterial", 0)];

        // Applies the saved material to all of this shop type's platforms when the first one
        // differs.
        if (platforms[0].GetComponent<MeshRenderer>().material != platformMaterial)
        {
            foreach (Platform p in platforms)
            {
                p.GetComponent<MeshRenderer>().material = platformMaterial;
            }
        }

        // Swipe limits: with offset 10, four platforms and swipeOutOfRange 2, the panel x may
        // range from -32 to 2.
        minSwipeRange = -(platformOffset * (platformsConsideredCount-1)) - swipeOutOfRange;

        targetPosition = platformsPanel.transform.localPosition;

        // Opening a shop type other than the one in play starts on the second-to-last considered
        // platform.
        if (GameManager.instance.shopType != GameManager.instance.currentPlatformType)
        {
            currentPlatform = platformsConsideredCount - 2;
        }

        platformsPanel.localPosition = new Vector3(-currentPlatform * platformOffset,
                                                    platformsPanel.transform.localPosition.y,
                                                    platformsPanel.transform.localPosition.z);
        UpdateResize();

        UpdateButtons();
    }

    void Update()
    {
        if (Input.touchCount > 0)
        {
            touch = Input.GetTouch(0);

            // The panel position, finger position and time are recorded as the base for the
            // release speed.
            if (touch.phase == TouchPhase.Began)
            {
                startPosition = platformsPanel.localPosition;
                touchStartPos = touch.position;
                touchStartTime = Time.time;
            }

            // Movement under minTouchSwipe, a squared pixel distance, counts as a tap: the panel
            // stays put and release starts no glide.
            if ( (touch.position - touchStartPos).sqrMagnitude >= minTouchSwipe )
            {
                if (touch.phase == TouchPhase.Moved)
                {
                    translation = touch.deltaPosition.x * swipeSpeed;
                    clampedPositionX = Mathf.Clamp(platformsPanel.transform.localPosition.x + translation, minSwipeRange, swipeOutOfRange);

                    // A move applies only if the result stays strictly inside the limits, so a
                    // drag that would cross an edge is dropped whole, not clipped. Dragging hides
                    // the buy, locked and choose controls until the snap ends.
                    if (clampedPositionX > minSwipeRange && clampedPositionX < swipeOutOfRange)
                    {
                        platformsPanel.Translate(translation, 0, 0);
                        Resizer();

                        buyPanel.gameObject.SetActive(false);
                        lockedPanel.gameObject.SetActive(false);
                        chooseButton.gameObject.SetActive(false);
                    }
                }

                if (touch.phase == TouchPhase.Ended)
                {
                    // Speed is pixels per second over the whole swipe times velocityMultiplier;
                    // both differences are taken start minus end, so a 200-pixel drag to the right
                    // in 0.2 seconds gives 1000 times the multiplier and moves the panel right.
                    if ((touchStartTime - Time.time) != 0)
                    {
                        swipeVelocity = (touchStartPos.x - touch.position.x) / (touchStartTime - Time.time) * velocityMultiplier;     

                        targetPosition.x = Mathf.Clamp(platformsPanel.transform.localPosition.x + swipeVelocity, minSwipeRange, swipeOutOfRange);
                    }

                    touchStartPos = Vector2.zero;
                    touchStartTime = 0;
                    phase = 2;
                }
            }
        }

        if (phase == 2)
        {
            // The glide slows near the target: remaining distance over swipe speed, times
            // velocitySpeed, kept between velocityMinSpeed and 1, scales each step.
            glideSpeedFactor = Mathf.Clamp(Mathf.Abs((platformsPanel.transform.localPosition.x - targetPosition.x) / swipeVelocity) * 
                                        velocitySpeed, velocityMinSpeed, 1f);
            if ((platformsPanel.localPosition - targetPosition).sqrMagnitude > 0.001f)
            {
                platformsPanel.localPosition = Vector3.MoveTowards(platformsPanel.transform.localPosition,
                                                    targetPosition, Time.deltaTime * snapSpeed * glideSpeedFactor);
                Resizer();
            }

            else
            {
                phase = 3;
            }
        }

        if (phase == 3)
        {
            // Recomputed each frame, so the snap settles on whichever platform ends up nearest the
            // camera.
            targetPosition.x = -GetClosest(platformsConsidered).transform.localPosition.x;

            if ((platformsPanel.localPosition - targetPosition).sqrMagnitude > 0.001f)
            {
                platformsPanel.localPosition = Vector3.MoveTowards(platformsPanel.transform.localPosition,
                                                    targetPosition, Time.deltaTime * snapSpeed);
                Resizer();   
            }

            else
            {
                if (PlayerPrefs.GetInt("playMusic", 1) == 1)
                {
                    GetComponent<AudioSource>().PlayOneShot(uiSfx);
                }

                platformsPanel.localPosition = targetPosition;
                // With offset 10 and x = -20 the selection is platform 2, clamped to the
                // considered list.
                currentPlatform = Mathf.Clamp(-Mathf.RoundToInt(targetPosition.x / platformOffset), 0, platformsConsideredCount - 1);

                UpdateResize();
                UpdateButtons();

                swipeVelocity = 0;
                phase = 0;
            }
        }    
    }

    /// <summary>
    /// Blends size and light between the platform nearest the panel position and its neighbor on
    /// the side the panel leans toward. With offset 10 and x = -13, nearest is 1, neighbor 2 and
    /// progress 0.3, so platform 1 moves 30% toward minScale and platform 2 30% toward maxScale. At
    /// x = -15 both sizes are equal. Only the x parts of the scales are used, applied uniformly.
    /// </summary>
    void Resizer()
    {
        resizePlatform1 = Mathf.Clamp(Mathf.RoundToInt(-platformsPanel.localPosition.x / platformOffset), 0, platformsConsideredCount - 1);

        if (-platformsPanel.localPosition.x > resizePlatform1 * platformOffset)
        {
            resizePlatform2 = Mathf.Clamp(resizePlatform1 + 1, 0, platformsConsideredCount - 1);
        }
        else
        {
            resizePlatform2 = Mathf.Clamp(resizePlatform1 - 1, 0, platformsConsideredCount - 1);
        }

        // At either end of the list both indices clamp to one platform, and the blend is skipped.
        if (!float.IsNaN(progress) && resizePlatform1 != resizePlatform2)
        {
            progress = Mathf.Clamp(Mathf.Abs(-platformsPanel.localPosition.x / platformOffset - resizePlatform1), 0, 1f);

            shrink = Mathf.Lerp(maxScale.x, minScale.x, progress);

            expand = Mathf.Lerp(minScale.x, maxScale.x, progress);

            platformsConsidered[resizePlatform1].transform.localScale = new Vector3(shrink, shrink, shrink);
            platformsConsidered[resizePlatform2].transform.localScale = new Vector3(expand, expand, expand);

            lightsCurrent = platformsConsidered[resizePlatform1].lightsInShop;
            lightsNext = platformsConsidered[resizePlatform2].lightsInShop;

            foreach (Light l in lightsCurrent)
            {
                l.gameObject.SetActive(true);
                l.intensity = Mathf.Lerp(maxLightIntensity, minLightIntensity, progress);
            }

            foreach (Light l in lightsNext)
            {
                l.gameObject.SetActive(true);
                l.intensity = Mathf.Lerp(minLightIntensity, maxLightIntensity, progress);
            }

            int[] resizedPlatforms = { resizePlatform1, resizePlatform2 };

            MinimizeAll(resizedPlatforms);
        }
    }

    /// <summary>
    /// Excluded indices keep their size. All other boards go to minScale with their lights off.
    /// </summary>
    void MinimizeAll(int[] exclude)
    {
        for (int i = 0; i < platformsConsideredCount; ++i)
        {
            bool excluded = false;

            foreach (int j in exclude)
            {
                if (i == j) { excluded = true; break; }
            }

            if (!excluded)
            {
                platformsConsidered[i].transform.localScale = minScale;

                lightsCurrent = platformsConsidered[i].lightsInShop;

                foreach (Light l in lightsCurrent)
                {
                    l.intensity = minLightIntensity;
                    l.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Shows the selected platform at full size with lights at maximum, shrinks the rest, and shows
    /// that platform's best score for this shop type.
    /// </summary>
    void UpdateResize()
    {
        lightsCurrent = platformsConsidered[currentPlatform].lightsInShop;

        platformsConsidered[currentPlatform].transform.localScale = maxScale;

        foreach (Light l in lightsCurrent)
        {
            l.gameObject.SetActive(true);
            l.intensity = maxLightIntensity;
        }

        int[] resizedPlatforms = { currentPlatform };

        MinimizeAll(resizedPlatforms);

        ballsShopText.text = PlayerPrefs.GetInt("bestScore" + GameManager.instance.shopType + "_" + currentPlatform, 0).ToString();
    }

    /// <summary>
    /// Platform k is unlocked when the best score saved for platform k - 1 reaches k's price: with
    /// price 50, a score of 60 shows the choose button and 40 shows the locked panel with 50.
    /// Platform 0 checks its own score against a price forced to 0.
    /// </summary>
    void UpdateButtons()
    {
        int platformPrice = platformsConsidered[currentPlatform].price;

        if (currentPlatform == 0)
        {
            platformPrice = 0;
        }

        if (PlayerPrefs.GetInt("bestScore" + GameManager.instance.shopType + "_" + 
            (currentPlatform - 1 < 0 ? 0 : currentPlatform - 1)) >= platformPrice)
        {
            chooseButton.gameObject.SetActive(true);
            lockedPanel.gameObject.SetActive(false);
        }

        else
        {
            ballsPriceText.text = platformPrice.ToString();

            chooseButton.gameObject.SetActive(false);
            lockedPanel.gameObject.SetActive(true);
        }
        
        buyPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Nearest by squared distance to the camera; ties keep the earlier platform, and an empty
    /// array returns null.
    /// </summary>
    Platform GetClosest(Platform[] objects)
   {
        Platform closest = null;

        float minDist = Mathf.Infinity;

        Vector3 currentPos = mainCamera.transform.position;

        foreach (Platform platform in objects)
        {
            Vector3 dist = platform.transform.position - currentPos;

            float curDist = dist.sqrMagnitude;

            if (curDist < minDist)
            {
                minDist = curDist;

                closest = platform;
            }
        }

        return closest;
    }
}
