// Stand-in of the ad service (UnityEngine.Advertisements). For now it only compiles: no ad is ever ready.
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
        public static bool IsReady() => false;
        public static void Show(ShowOptions options) { }
    }
}
