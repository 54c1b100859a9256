/*
 * Serializable holder for a subscription's expiry as a long.
 */
using System;

namespace Selbevex.Scripts.DTO
{
    [Serializable]
    public class SubscriptionDataDTO
    {
        public long ExpireDate;
    }
}
