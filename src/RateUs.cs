/*
 * Shows a rating popup after a game over, at most once per session. Start counts app launches in
 * PlayerPrefs, and GameOver uses that count, its own per-session counter and a saved "isRate" flag
 * to decide whether to show the panel. The popup's buttons report a result to OnRatePopUpClose,
 * which hides the panels, may set the flag and may open the store page.
 */
using UnityEngine;
using UnityEngine.UI;

public class RateUs : MonoBehaviour
{

    public GameObject RateUsPanel;
    public GameObject androidPopUp;
    public GameObject iosPopUp;

    public Text androidTitle;
    public Text androidBody;
    public Text androidYes;
    public Text androidNo;
    public Text androidLater;

    public Text iosTitle;
    public Text iosBody;
    public Text iosYes;
    public Text iosNo;
    public Text iosLater;

    private string androidUrl =  "https://play.google.com/store/apps/details?id=com.galvaza.helix.jump";

    int openCount;

    int gameOverCount;
    
    public void GameOver()
    {
        gameOverCount += 1;

        // Only the first game over of a session can show the popup.
        if (gameOverCount > 1)

        {

            return;

        }

        // The launch counter includes this launch, so the popup can first appear on the third
        // launch.
        if (openCount > 2)
        {

            //Play Store Version
            if (PlayerPrefs.GetInt("isRate", 0) == 0)
            {
                androidTitle.text = "Like this game?";
                androidBody.text = "Please rate us to support future updates!";
                androidLater.text = "LATER";
                androidNo.text = "NO";
                androidYes.text = "YES";
                androidPopUp.SetActive(true);
                RateUsPanel.SetActive(true);
            }
        }

    }

    // Use this for initialization
    void Start()
    {
        gameOverCount = 0;
        openCount = PlayerPrefs.GetInt("gameOpenCount", 0);
        openCount += 1;
        PlayerPrefs.SetInt("gameOpenCount", openCount);
    }

    public static RateUs instance;
    void Awake()
    {
        instance = this;
    }

    public void OnRatePopUpClose(int result)
    {
        RateUsPanel.SetActive(false);
        androidPopUp.SetActive(false);
        iosPopUp.SetActive(false);
        // Results -1 and 1 set the flag, which stops the popup from showing again. Result 0 leaves
        // the flag, so a later session may ask again.
        switch (result)
        {
            case -1:
                PlayerPrefs.SetInt("isRate", 1);
                //Remind me later
                break;
            case 0:
                // No, Thanks
                break;
            case 1:
                PlayerPrefs.SetInt("isRate", 1);
                //Rate It Now!
                if (!string.IsNullOrEmpty(androidUrl))
                {
                    Application.OpenURL(androidUrl);
                }
                break;

        }

    }
}
