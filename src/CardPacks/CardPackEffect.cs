/*
 * What opening a card pack gives: copies of a card, coins or diamonds. Apply credits the effect to
 * the player.
 */
using TCG.Model;
using TCG.Properties;

namespace TCG.CardPacks
{
	public enum EffectTypes
	{
		Card,
		Coins,
		Diamonds
	}

	public abstract class CardPackEffect
	{
		protected CardPackEffect(int amount)
		{
			Amount = amount;
		}

		public abstract EffectTypes Type { get; }

		public int Amount { get; protected set; }

		public abstract void Apply(Player player, CardFoundSource source);

		public override string ToString()
		{
			return Type + " x" + Amount;
		}
	}

	public class CardEffect : CardPackEffect
	{
		public CardEffect(string name, int amount, bool isNew) : base(amount)
		{
			Name = name;
			IsNew = isNew;
		}

		public override EffectTypes Type { get { return EffectTypes.Card; } }

		public string Name { get; private set; }

		/// <summary>
		/// Whether the player did not own the card before the pack was opened.
		/// </summary>
		public bool IsNew { get; private set; }

		public CardProperties Properties { get { return new CardProperties(Name); } }

		public override void Apply(Player player, CardFoundSource source)
		{
			IsNew = player.GetCardByName(Name) == null;
			player.AddCard(Name, Amount, source);
		}

		public override string ToString()
		{
			return Name + " x" + Amount;
		}
	}

	public class CoinEffect : CardPackEffect
	{
		public CoinEffect(int amount) : base(amount)
		{
		}

		public override EffectTypes Type { get { return EffectTypes.Coins; } }

		public override void Apply(Player player, CardFoundSource source)
		{
			player.AddCoins(Amount);
		}
	}

	public class DiamondEffect : CardPackEffect
	{
		public DiamondEffect(int amount) : base(amount)
		{
		}

		public override EffectTypes Type { get { return EffectTypes.Diamonds; } }

		public override void Apply(Player player, CardFoundSource source)
		{
			player.AddDiamonds(Amount);
		}
	}
}
