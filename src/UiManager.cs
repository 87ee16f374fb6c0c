using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UiManager : MonoBehaviour
{
    /// <summary>
    /// Every clip here is played through the AudioSource on this same GameObject, and each playback
    /// first checks that the "playMusic" preference is 1.
    /// </summary>
    [SerializeField] private AudioClip uiSfx, boostSfx, errorSfx;
    [SerializeField] private Sprite musicOffSprite, musicOnSprite;
    [SerializeField] private Image musicButton;
    [SerializeField] private PlatformController platform;
    [SerializeField] private ShopHandler shopHandler;
    [SerializeField] private Shop2Handler shop2Handler;
    [SerializeField] private RectTransform chooseButton, platformsPanel, newModePanel, newPlatformPanel, newRecordPanel, replayButton;
    /// <summary>
    /// These animators are cached in Start, so SkipNewMode relies on Start having run before it is
    /// called.
    /// </summary>
    private Animator newPlatformPanelAnim, newRecordPanelAnim;
    private int platformsAmount;
    private Platform[] platforms = null;

    private void Start()
    {
        newPlatformPanelAnim = newPlatformPanel.GetComponent<Animator>();
        newRecordPanelAnim = newRecordPanel.GetComponent<Animator>();
        // The default of 1 means sound counts as on when the key has never been saved, so on a
        // first launch the button shows the "on" sprite.
        musicButton.sprite = PlayerPrefs.GetInt("playMusic", 1) == 1 ? musicOnSprite : musicOffSprite;
    }

    public void ReplayButton()
    {
        if (PlayerPrefs.GetInt("playMusic", 1) == 1)
        {
            GetComponent<AudioSource>().PlayOneShot(uiSfx);
        }
        GameManager.instance.SetGameState(0);
    }

    public void MusicButton()
    {
        // The flag is flipped first and checked again afterwards, so the click sound plays only
        // when sound has just been turned on, never when it is turned off.
        if (PlayerPrefs.GetInt("playMusic", 1) == 1)
        {
            PlayerPrefs.SetInt("playMusic", 0);
            musicButton.sprite = musicOffSprite;
        }
        else
        {
            PlayerPrefs.SetInt("playMusic", 1);
            musicButton.sprite = musicOnSprite;
        }
        if (PlayerPrefs.GetInt("playMusic", 1) == 1)
        {
            GetComponent<AudioSource>().PlayOneShot(uiSfx);
        }
    }

    public void ShopButton()
    {
        if (PlayerPrefs.GetInt("playMusic", 1) == 1)
        {
            GetComponent<AudioSource>().PlayOneShot(uiSfx);
        }
        GameManager.instance.SetGameState(3);
    }

    public void PlayButton()
    {
        if (PlayerPrefs.GetInt("playMusic", 1) == 1)
        {
            GetComponent<AudioSource>().PlayOneShot(uiSfx);
        }
        GameManager.instance.SetGameState(GameManager.GameState.GAME);
    }

    public void RateButton()
    {
        if (PlayerPrefs.GetInt("playMusic", 1) == 1)
        {
            GetComponent<AudioSource>().PlayOneShot(uiSfx);
        }
        Application.OpenURL("market://details?id=com.brisavia.balancetheplatform");
    }

    public void Shop2Button()
    {
        if (PlayerPrefs.GetInt("playMusic", 1) == 1)
        {
            GetComponent<AudioSource>().PlayOneShot(uiSfx);
        }
        GameManager.instance.SetGameState(4);
    }

    public void BackToStartButton()
    {
        if (PlayerPrefs.GetInt("playMusic", 1) == 1)
        {
            GetComponent<AudioSource>().PlayOneShot(uiSfx);
        }
        GameManager.instance.SetGameState(0);
    }

    public void ChoosePlatform()
    {
        if (PlayerPrefs.GetInt("playMusic", 1) == 1)
        {
            GetComponent<AudioSource>().PlayOneShot(uiSfx);
        }
        // The shop's current index is saved together with the shop type, so the pair identifies
        // the selection.
        PlayerPrefs.SetInt("currentPlatform", shopHandler.currentPlatform);
        PlayerPrefs.SetInt("currentPlatformType", GameManager.instance.shopType);
        GameManager.instance.SetGameState(0);
    }

    public void BuyPlatform()
    {
        if (PlayerPrefs.GetInt("playMusic", 1) == 1)
        {
            GetComponent<AudioSource>().PlayOneShot(uiSfx);
        }
        // A purchase happens only when the shop type is 1.
        if (GameManager.instance.shopType == 1)
        {
            int diamonds = PlayerPrefs.GetInt("diamonds", 0);
            // The price comes from platforms[0], which CheckNewMode overwrites with the set for
            // the current platform type, so the lookup follows whichever set is active.
            int plPrice = GameManager.instance.platforms[0][shopHandler.currentPlatform].price;
            // For example, with 120 diamonds and a price of 100 the platform is unlocked and 20
            // remain; with 80 nothing is saved and the state does not change.
            if (diamonds >= plPrice)
            {
                PlayerPrefs.SetInt("platform" + shopHandler.currentPlatform, 1);
                PlayerPrefs.SetInt("diamonds", diamonds - plPrice);
                PlayerPrefs.SetInt("currentPlatform", shopHandler.currentPlatform);
                PlayerPrefs.SetInt("currentPlatformType", GameManager.instance.shopType);
                // The child index is reset to 0 so the new platform starts from its first child.
                PlayerPrefs.SetInt("currentPlatformChild", 0);
                GameManager.instance.SetGameState(0);
            }
        }
    }

    public void PlatformsButton1Ball()
    {
        if (PlayerPrefs.GetInt("playMusic", 1) == 1)
        {
            GetComponent<AudioSource>().PlayOneShot(uiSfx);
        }
        // Pressing the tab that is already selected does nothing more, so the shop is only rebuilt
        // when the type actually changes.
        if (GameManager.instance.shopType != 1)
        {
            GameManager.instance.shopType = 1;
            shopHandler.EnterShop();
        }
    }

    public void PlatformsButton2Balls()
    {
        if (PlayerPrefs.GetInt("playMusic", 1) == 1)
        {
            GetComponent<AudioSource>().PlayOneShot(uiSfx);
        }
        if (GameManager.instance.shopType != 2)
        {
            GameManager.instance.shopType = 2;
            shopHandler.EnterShop();
        }
    }

    public void CheckNewMode()
    {
        if (PlayerPrefs.GetInt("playMusic", 1) == 1)
        {
            GetComponent<AudioSource>().PlayOneShot(uiSfx);
        }
        GameManager.instance.currentPlatform = 0;
        // The type is advanced before it is saved and used as an index; for example, type 1
        // becomes 2, and platforms[0] then takes the value of platforms[2].
        GameManager.instance.currentPlatformType++;
        PlayerPrefs.SetInt("currentPlatform", GameManager.instance.currentPlatform);
        PlayerPrefs.SetInt("currentPlatformType", GameManager.instance.currentPlatformType);
        GameManager.instance.platforms[0] = GameManager.instance.platforms[GameManager.instance.currentPlatformType];
        GameManager.instance.SetGameState(3);
    }

    public void SkipNewMode()
    {
        if (PlayerPrefs.GetInt("playMusic", 1) == 1)
        {
            GetComponent<AudioSource>().PlayOneShot(uiSfx);
        }
        newModePanel.gameObject.SetActive(false);
        // Setting "position" to -1 on both animators is the value this method gives them when the
        // new-mode panel is dismissed.
        newPlatformPanelAnim.SetInteger("position", -1);
        newRecordPanelAnim.SetInteger("position", -1);
        replayButton.gameObject.SetActive(true);
    }

    public void ChangeColorOfPlatform(int numberOfColor)
    {
        // A saved flag of 1 marks the colour at this index as owned; an owned colour is just
        // selected again without a charge.
        if (PlayerPrefs.GetInt("platformColor" + numberOfColor, 0) == 0)
        {
            // The remaining balance is worked out first, and the purchase goes ahead only if it is
            // not negative; for example, 50 diamonds and a price of 30 leave 20, which is saved.
            int diamonds = PlayerPrefs.GetInt("diamonds", 0) - GameManager.instance.platformColorPrice;
            if (diamonds >= 0)
            {
                if (PlayerPrefs.GetInt("playMusic", 1) == 1)
                {
                    GetComponent<AudioSource>().PlayOneShot(uiSfx);
                }
                PlayerPrefs.SetInt("platformColor" + numberOfColor, 1);
                PlayerPrefs.SetInt("diamonds", diamonds);
                PlayerPrefs.SetInt("platformMaterial", numberOfColor);
                GameManager.instance.SetGameState(0);
            }
            else if (PlayerPrefs.GetInt("playMusic", 1) == 1)
            {
                // Without enough diamonds nothing is saved and only the error sound plays.
                GetComponent<AudioSource>().PlayOneShot(errorSfx);
            }
        }
        else
        {
            if (PlayerPrefs.GetInt("playMusic", 1) == 1)
            {
                GetComponent<AudioSource>().PlayOneShot(uiSfx);
            }
            PlayerPrefs.SetInt("platformMaterial", numberOfColor);
            GameManager.instance.SetGameState(0);
        }
    }

    public void BoostsButton()
    {
        if (PlayerPrefs.GetInt("playMusic", 1) == 1)
        {
            GetComponent<AudioSource>().PlayOneShot(uiSfx);
        }
        if (GameManager.instance.shop2Type != 0)
        {
            GameManager.instance.shop2Type = 0;
            shop2Handler.EnterShop();
        }
    }

    public void ColorsButton()
    {
        if (PlayerPrefs.GetInt("playMusic", 1) == 1)
        {
            GetComponent<AudioSource>().PlayOneShot(uiSfx);
        }
        if (GameManager.instance.shop2Type != 1)
        {
            GameManager.instance.shop2Type = 1;
            shop2Handler.EnterShop();
        }
    }

    public void BuyBoost(int numberOfBoost)
    {
        // Boosts 0 and 1 are refused with no sound when the current platform type is 1, which is
        // also the default when the key is missing.
        if (numberOfBoost == 0 || numberOfBoost == 1)
        {
            if (PlayerPrefs.GetInt("currentPlatformType", 1) == 1)
            {
                return;
            }
        }

        // The boost index is used directly into boostsPrices, so it must be within that array.
        int diamonds = PlayerPrefs.GetInt("diamonds", 0) - GameManager.instance.boostsPrices[numberOfBoost];
        if (diamonds >= 0)
        {
            if (PlayerPrefs.GetInt("playMusic", 1) == 1)
            {
                GetComponent<AudioSource>().PlayOneShot(uiSfx);
            }
            // An unsaved count reads as 0, so the first purchase stores 1.
            PlayerPrefs.SetInt("boost" + numberOfBoost, PlayerPrefs.GetInt("boost" + numberOfBoost) + 1);
            PlayerPrefs.SetInt("diamonds", diamonds);
            // Entering the shop again rebuilds it, so the new count and balance are shown.
            shop2Handler.EnterShop();
        }
        else
        {
            if (PlayerPrefs.GetInt("playMusic", 1) == 1)
            {
                GetComponent<AudioSource>().PlayOneShot(errorSfx);
            }
        }
    }

    public void RunBoost(int numberOfBoost)
    {
        // The count is reduced only in this local variable; a stored 0 gives -1, which skips the
        // switch, so the boost fails.
        int amount = PlayerPrefs.GetInt("boost" + numberOfBoost, 0) - 1;
        bool boostRun = false;

        if (amount >= 0)
        {
            switch (numberOfBoost)
            {
                case 0:
                    // Boosts 0 and 1 shut off each other's timer, so only one of them is active at
                    // a time; a boost whose timer is still running cannot be used again.
                    if (PlayerPrefs.GetInt("currentPlatformType", 1) != 1 && GameManager.instance.onlyYellowBallsTimer <= 0)
                    {
                        GameManager.instance.onlyYellowBallsTimer = 30;
                        GameManager.instance.onlyBlueBallsTimer = 0;
                        boostRun = true;
                    }
                    break;
                case 1:
                    if (PlayerPrefs.GetInt("currentPlatformType", 1) != 1 && GameManager.instance.onlyBlueBallsTimer <= 0)
                    {
                        GameManager.instance.onlyBlueBallsTimer = 30;
                        GameManager.instance.onlyYellowBallsTimer = 0;
                        boostRun = true;
                    }
                    break;
                case 2:
                    if (GameManager.instance.stopRedBallsTimer <= 0)
                    {
                        GameManager.instance.stopRedBallsTimer = 30;
                        boostRun = true;
                    }
                    break;
                case 3:
                    // This boost stacks with each use: two uses give 1.25 × 1.25 = 1.5625 times
                    // the value.
                    GameManager.instance.spawningTimeChanger *= 1.25f;
                    boostRun = true;
                    break;
                case 4:
                    // This boost is used only when destroy mode is off; using it again while the
                    // mode is on fails.
                    if (!GameManager.instance.destroyMode)
                    {
                        GameManager.instance.destroyMode = true;
                        boostRun = true;
                    }
                    break;
                case 5:
                    // Each use multiplies the value by 0.8, so two uses leave 0.64 of it.
                    GameManager.instance.weightChanger *= .8f;
                    boostRun = true;
                    break;
            }
        }
        // An index with no case, or a condition that failed, leaves boostRun false, so nothing is
        // used up and the error sound plays.
        if (boostRun) 
        {
            if (PlayerPrefs.GetInt("playMusic", 1) == 1)
            {
                GetComponent<AudioSource>().PlayOneShot(boostSfx);
            }
            // The reduced count is saved and shown only after a successful run, so the saved value
            // and the on-screen text stay the same.
            PlayerPrefs.SetInt("boost" + numberOfBoost, amount);
            GameManager.instance.boostsAmountTexts[numberOfBoost].text = amount.ToString();
        }
        else if (PlayerPrefs.GetInt("playMusic", 1) == 1)
        {
            GetComponent<AudioSource>().PlayOneShot(errorSfx);
        }
    }
}
