// Stand-in for the engine's ads (UnityEngine.Advertisements): only the members that MainMenuManager
// calls. Its plain answer is an ad that is ready at once and plays to its end; a test may set another,
// or ads that are not supported or never initialized.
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
        public static bool TestAdSupported = true;
        public static bool TestAdInitialized = true;
        public static bool TestAdReady = true;
        public static ShowResult TestAdResult = ShowResult.Finished;

        public static bool isSupported
        {
            get { return TestAdSupported; }
        }

        public static bool isInitialized
        {
            get { return TestAdInitialized; }
        }

        public static bool IsReady(string placementId)
        {
            return TestAdReady;
        }

        public static void Show(string placementId, ShowOptions options)
        {
            Debug.Log("Ad '" + placementId + "' shown: " + TestAdResult);
            options.resultCallback(TestAdResult);
        }
    }
}
