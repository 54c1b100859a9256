/*
 * The views the UI switches between; ChallengeButton uses None when starting a run.
 */
namespace Views
{
    public enum ContentType
    {
        MainMenu,
        Challenges,
        Customization,
        ChallengeResult,
        SkirmishResult,
        WatchAd,
        None,
        Game,
        PleaseWait,
        PurchaseFailed,
        PurchaseSuccessful
    }
}
