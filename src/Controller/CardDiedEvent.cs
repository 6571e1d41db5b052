/*
 * Holds one card death: the side, the card and its slot. ProcessDeadCards creates one for each
 * card that died.
 */
using TCG.Model;

namespace TCG.Controller
{
    public class CardDiedEvent
    {
        public BattlePlayer Player;
        public BattleCard Card;
        public int TableIndex;

        public CardDiedEvent(BattlePlayer player, BattleCard card, int tableIndex)
        {
            Player = player;
            Card = card;
            TableIndex = tableIndex;
        }
    }
}
