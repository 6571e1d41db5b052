/*
 * Another player to battle in a tournament, as the server describes one: name, trophies, the
 * trophies won or lost against them, experience level and battle deck.
 */
using System.Collections.Generic;

namespace TCG.Model
{
	public class OnlinePlayer
	{
		public string Name { get; set; }
		public long Trophies { get; set; }
		public long TrophiesDeltaWin { get; set; }
		public long TrophiesDeltaLose { get; set; }
		public int Level { get; set; }
		public List<PlayerCard> Deck { get; set; }
	}
}
