/*
 * The kinds of card pack, ordered from the least to the most valuable. The names are used in the
 * balance properties (cardPack_<Name>) and by the server, parsed ignoring case.
 */
namespace TCG.CardPacks
{
	public enum CardPackType
	{
		Tutorial1 = 0,
		Tutorial2 = 1,
		Feline = 2,
		FirstVictory = 3,
		Wooden = 4,
		Bronze = 5,
		Silver = 6,
		Gold = 7,
		Platinum = 8,
		Magical = 9,
		Legendary = 10,
		EnduranceWooden = 11,
		EnduranceBronze = 12,
		EnduranceSilver = 13,
		EnduranceGold = 14,
		EndurancePlatinum = 15
	}
}
