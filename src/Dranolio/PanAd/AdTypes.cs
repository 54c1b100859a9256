/*
 * The values PanAd reports to the game: the ad format, the network's answer to a request and the
 * player's outcome of a shown ad.
 */
namespace Dranolio.PanAd
{
    public enum AdType
    {
        None,
        Banner,
        Interstitial,
        RewardedVideo,
        OfferWall
    }

    public enum AdNetworkResult
    {
        Fill,
        NoFill,
        Fail
    }

    public enum AdUserResult
    {
        Unknown,
        Watched,
        Aborted,
        NotAvailable,
        Error
    }
}
