/*
 * Tests the static Storage, which keeps data apart by lifecycle (Session, Player, Game, Forever)
 * and keeps player data per player name. The tests check what survives NewSession and NewGame, and
 * that StringToDict reads back the text DictToString writes. Each test starts in its own empty
 * data folder with the loaded saves cleared, so nothing leaks between tests.
 */
using System.Collections.Generic;
using IXBERO.Storage;
using StorageHelpers;
using Xunit;

namespace TCG.Tests.Foundation
{
    public class StorageTests : GameTest
    {
        [Fact]
        public void PlayerDataSavedInOneSessionIsReadBackInTheNext()
        {
            Storage.ChangePlayer("PlayerAnna", false);
            var root = Storage.Get(StorageLifecycle.Player).GetDictionary("RootData");
            var player = root.GetOrCreate("PlayerData");
            player.Set("Coins", 120);
            player.Set("Health", 12.5f);
            // The quotes and newline check that escaping in the saved text reads back exactly.
            player.Set("Name", "Anna \"the brave\"\n");
            player.Set("Tutorial", true);
            // Lists are stored through SubList, and DeserializeOrCreateList below turns them back
            // into a list.
            player.Set("Cards", SubList<string>.ToStorage(new[] { "Squire", "Archer" }));
            Storage.Get(StorageLifecycle.Session).Root["LastViewedTerritory"] = 2;
            Storage.SaveAll();

            // NewSession drops the loaded saves from memory, so the reads below must come from
            // what SaveAll wrote. ChangePlayer is needed again to load that player's data.
            Storage.NewSession();
            Storage.ChangePlayer("PlayerAnna", false);

            var loaded = Storage.Get(StorageLifecycle.Player).GetDictionary("RootData").GetOrCreate("PlayerData");
            Assert.Equal(120, loaded.Get(0, "Coins"));
            Assert.Equal(12.5f, loaded.Get(0f, "Health"));
            Assert.Equal("Anna \"the brave\"\n", loaded.Get(string.Empty, "Name"));
            Assert.True(loaded.Get(false, "Tutorial"));
            Assert.Equal(new List<string> { "Squire", "Archer" }, SubList<string>.DeserializeOrCreateList(loaded, "Cards"));
            // Session data does not carry over into a new session, even after SaveAll.
            Assert.Empty(Storage.Get(StorageLifecycle.Session).Root);
            Assert.True(Storage.HasStorageForPlayer("PlayerAnna"));
            Assert.False(Storage.HasStorageForPlayer("PlayerBob"));
        }

        [Fact]
        public void ChangingPlayersKeepsEachPlayersDataApart()
        {
            Storage.ChangePlayer("PlayerAnna", false);
            Storage.Get(StorageLifecycle.Player).Root.Set("Coins", 1);
            // Only the Player lifecycle is saved before the switch. The new player starts with an
            // empty root, and switching back reads the first player's value of 1 rather than 2.
            Storage.SaveLifecycle(StorageLifecycle.Player);

            Storage.ChangePlayer("PlayerBob", false);
            Assert.Empty(Storage.Get(StorageLifecycle.Player).Root);
            Storage.Get(StorageLifecycle.Player).Root.Set("Coins", 2);
            Storage.SaveAll();

            Storage.ChangePlayer("PlayerAnna", false);
            Assert.Equal(1, Storage.Get(StorageLifecycle.Player).Root.Get(0, "Coins"));
        }

        [Fact]
        public void NewGameDeletesGameAndPlayerDataButKeepsForeverData()
        {
            Storage.ChangePlayer("PlayerAnna", false);
            Storage.Get(StorageLifecycle.Player).Root.Set("Coins", 1);
            Storage.Get(StorageLifecycle.Game).Root.Set("Label", "x");
            Storage.Get(StorageLifecycle.Forever).Root.Set("FirstPlayerStorageCreated", true);
            Storage.SaveAll();

            // NewGame removes the player's storage and the Game data. Forever data outlives both
            // NewGame and the new session after it.
            Storage.NewGame();
            Storage.NewSession();

            Assert.False(Storage.HasStorageForPlayer("PlayerAnna"));
            Assert.Empty(Storage.Get(StorageLifecycle.Game).Root);
            Assert.True(Storage.Get(StorageLifecycle.Forever).Root.Get(false, "FirstPlayerStorageCreated"));
        }

        [Fact]
        public void StringToDictReadsBackWhatDictToStringWrote()
        {
            var nested = new Dictionary<string, object>
            {
                { "list", new List<object> { 1L, 2.5, "three", null, new Dictionary<string, object> { { "deep", false } } } },
                { "key with \\ and \u00e9", long.MaxValue },
                { "whole double", 4.0 }
            };

            // The round trip keeps both structure and types: long.MaxValue stays a long, and 4.0
            // stays a double instead of turning into an integer. A key with a backslash and a
            // non-ASCII letter survives escaping, and text missing its closing brace throws
            // FormatException.
            var copy = Storage.StringToDict(Storage.DictToString(nested));

            // Comparing the serialized text of both checks the nested list, its null and the inner
            // dictionary all at once.
            Assert.Equal(Storage.DictToString(nested), Storage.DictToString(copy));
            Assert.Equal(long.MaxValue, copy["key with \\ and \u00e9"]);
            Assert.IsType<double>(copy["whole double"]);
            Assert.Throws<System.FormatException>(() => Storage.StringToDict("{\"a\": 1"));
        }
    }
}
