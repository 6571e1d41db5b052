/*
 * Anything that shows as a card: a card in the player's collection or a card on the battle table.
 * Both give the balance properties of the card they stand for.
 */
using TCG.Properties;

namespace TCG.Model
{
	public interface ICard
	{
		CardProperties Properties { get; }
	}
}
