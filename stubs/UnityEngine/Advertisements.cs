// Stand-in of the ad service (UnityEngine.Advertisements): an ad is always ready; Show ends the ad on
// a later frame (the third after) and hands its result to the callback. The setting Advertisement.result (or the
// variable AD_RESULT: Finished, Skipped, Failed) says which result; Finished unless it is set.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        /// <summary>Setting: the result of the ads shown.</summary>
        public static ShowResult result = Enum.TryParse(Environment.GetEnvironmentVariable("AD_RESULT"), out ShowResult r) ? r : ShowResult.Finished;

        public static bool IsReady() => true;

        public static void Show(ShowOptions options)
        {
            ShowResult shown = result;
            World.Later(3, () => options.resultCallback?.Invoke(shown));
        }
    }
}
