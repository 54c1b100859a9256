/*
 * A cost in gold, checked against the player's Gold by HasSufficientFunds.
 */
using System;

namespace Selbevex.Scripts.DataContainers
{
    [Serializable]
    public class Price
    {
        public int Gold;
    }
}
