/*
 * Drives a second shop screen that shows either a color panel or a boosts panel.
 * GameManager.instance.shop2Type picks the panel each time the object is enabled or EnterShop is
 * called. Saved preferences decide which color buy panels and boost lock overlays appear. They
 * also supply the diamond count, boost prices and owned quantities.
 */
using UnityEngine;
using UnityEngine.UI;

public class Shop2Handler : MonoBehaviour
{
    [SerializeField]
    Text diamondsText;

    [SerializeField]
    RectTransform boostsPanel;

    [SerializeField]
    RectTransform colorsPanel;

    [SerializeField]
    RectTransform boostsButton;

    [SerializeField]
    RectTransform colorsButton;

    [SerializeField]
    RectTransform onlyYellowBallsLocked;

    [SerializeField]
    RectTransform onlyBlueBallsLocked;

    [SerializeField]
    int boostsButtonsY;

    [SerializeField]
    int colorsButtonsY;

    [SerializeField]
    Text[] boostsQuantityTexts;

    [SerializeField]
    Text[] boostsPriceTexts;

    BuyColorPanel[] buyColorPanels;
    int buyColorPanelsCount;
    int boostsCount;

    void Awake()
    {
        // Includes inactive children, so hidden buy panels are still found; panel i is tied to the
        // key "platformColor" plus i by its order in the hierarchy.
        buyColorPanels = transform.GetComponentsInChildren<BuyColorPanel>(true);

        buyColorPanelsCount = buyColorPanels.Length;

        // The count comes from the price list, so both boost text arrays need at least that many
        // entries.
        boostsCount = GameManager.instance.boostsPrices.Length;
    }

    void OnEnable()
    {
        EnterShop();
    }

    public void EnterShop()
    {
        diamondsText.text = PlayerPrefs.GetInt("diamonds", 0).ToString();

        if (GameManager.instance.shop2Type == 1)
        {
            boostsPanel.gameObject.SetActive(false);
            colorsPanel.gameObject.SetActive(true);

            // Both tab buttons share one y position per tab: colorsButtonsY here and
            // boostsButtonsY in the boosts branch.
            boostsButton.localPosition = new Vector3(boostsButton.localPosition.x, colorsButtonsY, boostsButton.localPosition.z);
            colorsButton.localPosition = new Vector3(colorsButton.localPosition.x, colorsButtonsY, colorsButton.localPosition.z);

            for (int i = 0; i < buyColorPanelsCount; ++i)
            {
                // A stored 0, which is also the default for a missing key, means the color is not
                // owned, so its buy panel shows.
                if (PlayerPrefs.GetInt("platformColor" + i.ToString(), 0) == 0)
                {
                    buyColorPanels[i].gameObject.SetActive(true);
                }
                else
                {
                    buyColorPanels[i].gameObject.SetActive(false);
                }
            }
        }

        else
        {
            boostsPanel.gameObject.SetActive(true);
            colorsPanel.gameObject.SetActive(false);

            boostsButton.localPosition = new Vector3(boostsButton.localPosition.x, boostsButtonsY, boostsButton.localPosition.z);
            colorsButton.localPosition = new Vector3(colorsButton.localPosition.x, boostsButtonsY, colorsButton.localPosition.z);

            // The lock overlays on both single-color boosts show until the saved flag is nonzero.
            if (PlayerPrefs.GetInt("2BallsModeEnabled", 0) == 0)
            {
                onlyYellowBallsLocked.gameObject.SetActive(true);
                onlyBlueBallsLocked.gameObject.SetActive(true);
            }
            else
            {
                onlyYellowBallsLocked.gameObject.SetActive(false);
                onlyBlueBallsLocked.gameObject.SetActive(false);
            }

            for (int i = 0; i < boostsCount; ++i)
            {
                boostsPriceTexts[i].text = GameManager.instance.boostsPrices[i].ToString();
                // The quantity reads "boost" plus the index and defaults to 0 when unsaved.
                boostsQuantityTexts[i].text = "Quantity: " + PlayerPrefs.GetInt("boost" + i.ToString()).ToString();
            }
        }

    }
}
