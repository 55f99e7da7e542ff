// Stand-ins for the outside services, which are not rebuilt here: the engine's ads API (placements
// are ready unless a test says otherwise; a shown ad prints a line and is reported watched to the
// end), the analytics SDK (prints each event) and the push SDK (only what compiles outside its
// Android-only block).
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        public static bool ready = true;

        public static bool IsReady(string placementId) => ready;

        public static void Show(string placementId, ShowOptions showOptions = null)
        {
            Console.WriteLine("ad shown: " + placementId);
            showOptions?.resultCallback?.Invoke(ShowResult.Finished);
        }
    }
}

namespace GameAnalyticsSDK
{
    public enum GAProgressionStatus { Complete }

    public static class GameAnalytics
    {
        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02, int score) =>
            Console.WriteLine($"analytics: {progressionStatus} / {progression01} / {progression02}");
    }
}

namespace OneSignalPush.MiniJSON
{
    public static class Json { }
}

public class OSNotificationOpenedResult { }
