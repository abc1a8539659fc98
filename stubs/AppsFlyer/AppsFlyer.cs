// Stand-in for the AppsFlyer Unity plugin (global AppsFlyer): keeps the key and app id it is given; nothing is tracked.
public static class AppsFlyer
{
    static string s_DevKey;
    static string s_AppId;

    public static void init(string devKey)
    {
        s_DevKey = devKey;
    }

    public static void setAppID(string appID)
    {
        s_AppId = appID;
    }
}
