using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// The game's bridge to its ad service: an interstitial between runs, and the rewarded ad that pays
/// for a revive.
/// </summary>
public class AdManager : MonoBehaviour
{
    public static AdManager current;

    void Awake()
    {
        current = this;
    }

    public void showAd()
    {
        if (Advertisement.IsReady("video"))
            Advertisement.Show("video");
    }

    public bool isIncentivizedAvailable()
    {
        return Advertisement.IsReady("rewardedVideo");
    }

    public void ShowIncentivizedAdForContinue()
    {
        var options = new ShowOptions();
        // Only an ad watched to the end pays for the revive.
        options.resultCallback = result =>
        {
            if (result == ShowResult.Finished)
                GameManager.instance.revive();
        };
        Advertisement.Show("rewardedVideo", options);
    }
}
