/*
 * Texts shared by many screens and tutorials: the word for the creatures on the cards, the game's
 * full title, the tips shown while loading and the tutorial hint against a fast attacker.
 */
using System;
using System.Collections.Generic;
using IXBERO.Localization;
using TCG.Properties;

namespace TCG
{
    public static class SharedKeys
    {
        private const int TipsAndTricksCount = 8;

        public static Localization.RawString GetCreatureTypeSingular()
        {
            return Localization.Key("creature_type.singular");
        }

        public static Localization.RawString GetCreatureTypePlural()
        {
            return Localization.Key("creature_type.plural");
        }

        public static Localization.RawString GetFullTitle()
        {
            return Localization.Key("game_full_title");
        }

        /// <summary>
        /// Each tip names the creatures through the shared creature word.
        /// </summary>
        public static IList<Func<Localization.RawString>> GetTipsAndTricksList()
        {
            var tips = new List<Func<Localization.RawString>>();
            for (int i = 1; i <= TipsAndTricksCount; i++)
            {
                string key = "tips_and_tricks." + i;
                tips.Add(() => Localization.Format(Localization.Key(key), GetCreatureTypeSingular(), GetCreatureTypePlural()));
            }
            return tips;
        }

        public static Localization.RawString GetTutorialCounterHighAttack(CardProperties fastAttacker)
        {
            return Localization.Format(Localization.Key("tutorial_counter_high_attack"), CalrofenLocalizations.GetCardName(fastAttacker), GetCreatureTypePlural());
        }
    }
}
