// App-store stand-in for Plugin.StoreReview: opening the review page records the app id asked for
// and prints it; no store is reached.
using System;

namespace Plugin.StoreReview
{
    public class StoreReviewImplementation
    {
        public string LastRequestedAppId { get; private set; }

        public void OpenStoreReviewPage(string appId)
        {
            LastRequestedAppId = appId;
            Console.WriteLine($"[store review] {appId}");
        }
    }

    public static class CrossStoreReview
    {
        public static StoreReviewImplementation Current { get; } = new StoreReviewImplementation();
    }
}
