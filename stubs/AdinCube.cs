// Stand-in for the AdinCube ad SDK, which can't be had here: a shown rewarded ad completes at once,
// as if watched to the end, and an interstitial only prints that it was shown.
using System;

public static class AdinCube
{
    public static class Rewarded
    {
        public static void Fetch()
        {
            Console.WriteLine("Ad: rewarded fetched");
        }

        public static void Show()
        {
            AdinCubeRewardedEventManager.Complete();
        }
    }

    public static class Interstitial
    {
        public static void Show()
        {
            Console.WriteLine("Ad: interstitial shown");
        }
    }
}

public static class AdinCubeRewardedEventManager
{
    public static event Action OnAdCompleted;

    internal static void Complete()
    {
        OnAdCompleted?.Invoke();
    }
}
