/*
 * Where a card was found. The int value is sent to the server, so values keep their order.
 */
namespace TCG.Model
{
	public enum CardFoundSource
	{
		Undefined = 0,
		Campaign,
		Endurance,
		Tournament,
		VideoCardPack
	}
}
