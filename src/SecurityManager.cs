using UnityEngine;
using OneSignalPush.MiniJSON;

public class SecurityManager : MonoBehaviour
{
    public GameObject scriptsGameObject;
    public string appIdentifier;
#if UNITY_ANDROID || UNITY_IOS || UNITY_IPHONE || UNITY_TVOS
    static OneSignal.NotificationOpened notificationOpenedHandler;
#endif
    void Start()
    {
        if (appIdentifier != Application.identifier)
        {
            Destroy(scriptsGameObject);
            Application.Quit();
        }
#if UNITY_ANDROID || UNITY_IOS || UNITY_IPHONE || UNITY_TVOS
        string onesignalAppID = "YOUR_ONESIGNAL_APP_ID";

        OneSignal.StartInit(onesignalAppID).
            HandleNotificationOpened(HandleNotificationOpened).
            EndInit();

        OneSignal.inFocusDisplayType = OneSignal.OSInFocusDisplayOption.Notification;
#endif

    }
    static void HandleNotificationOpened(OSNotificationOpenedResult result) { }
}
