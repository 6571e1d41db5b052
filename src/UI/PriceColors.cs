/*
 * Inspector colours for a price label: the normal colour, and the one shown when the player can't
 * pay it.
 */
using System;
using UnityEngine;

namespace TCG.UI
{
    [Serializable]
    public class PriceColors
    {
        public Color normalPriceColor = Color.white;
        public Color insufficientFundsPriceColor = Color.red;
    }
}
