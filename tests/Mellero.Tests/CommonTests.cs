/*
 * Checks the catalog and new-game data without running the engine. A catalog saved to a memory
 * stream and loaded into a fresh one must keep its items, folder parents, item order and game
 * settings. Each overwrite rule of addItem is shown on a clash between two casts sharing a guid. A
 * new GameDataManager must fill the party from the settings' start heroes, items and money.
 */
using System;
using System.IO;
using System.Linq;
using Mellero.Common;
using Mellero.Common.Rom;
using Xunit;

namespace Mellero.Tests
{
    public class CatalogTests
    {
        static Catalog SaveAndLoad(Catalog catalog)
        {
            var loaded = new Catalog(false);
            using (var ms = new MemoryStream())
            {
                catalog.save(ms, true);
                // Rewinding is needed because save leaves the stream at its end, where load would
                // find nothing to read.
                ms.Position = 0;
                loaded.load(ms, Catalog.OVERWRITE_RULES.REPLACE, false);
            }
            return loaded;
        }

        [Fact]
        public void SavedCatalogLoadsBackItemsAndSettings()
        {
            var catalog = new Catalog(false);
            var cast = new Cast { name = "Hero", level = 3 };
            var folder = new Folder { name = "Casts", Signature = 1 };
            catalog.addItem(folder);
            catalog.addItem(cast);
            // The cast is put under the folder after both are in the catalog, and the round trip
            // must keep that parent.
            folder.AddChild(cast);
            catalog.getGameSettings(true).startMap = Guid.NewGuid();

            var loaded = SaveAndLoad(catalog);

            var loadedCast = loaded.getItemFromGuid<Cast>(cast.guId);
            Assert.Equal(3, loadedCast.level);
            Assert.Equal("Casts", loadedCast.Parent.name);
            // Order is compared by guids, so the loaded catalog must keep items in the order they
            // were added.
            Assert.Equal(catalog.getItemOrderGuids(), loaded.getItemOrderGuids());
            Assert.Equal(catalog.getGameSettings().startMap, loaded.getGameSettings().startMap);
        }

        static (Catalog catalog, Cast old, Cast other) AddClash(Catalog.OVERWRITE_RULES rule)
        {
            var catalog = new Catalog(false);
            var old = new Cast { name = "Old" };
            catalog.addItem(old);
            catalog.addItem(new Cast { name = "Last" });
            // other takes old's guId and name; its level 9 against old's default of 1 shows whose
            // values survive. The catalog holds Old, then Last, before the clash.
            var other = new Cast { name = "Old", guId = old.guId, level = 9 };
            catalog.addItem(other, rule);
            return (catalog, old, other);
        }

        [Fact]
        public void OverwriteCopiesIntoTheExistingItem()
        {
            var (catalog, old, _) = AddClash(Catalog.OVERWRITE_RULES.OVERWRITE);
            Assert.Same(old, catalog.getItemFromGuid(old.guId));
            Assert.Equal(9, old.level);
        }

        [Fact]
        public void ReplacePutsTheNewItemInTheOldPlace()
        {
            var (catalog, old, other) = AddClash(Catalog.OVERWRITE_RULES.REPLACE);
            // Index 0 is Old's place, ahead of Last, and the count of 2 shows Old itself is gone.
            Assert.Same(other, catalog.getFullList()[0]);
            Assert.Equal(2, catalog.getFullList().Count);
        }

        [Fact]
        public void InOrderMovesTheNewItemToTheEnd()
        {
            var (catalog, old, other) = AddClash(Catalog.OVERWRITE_RULES.INORDER);
            // There are still two items, but other now follows Last.
            Assert.Same(other, catalog.getFullList().Last());
            Assert.Equal(2, catalog.getFullList().Count);
        }

        [Fact]
        public void NotOverwriteKeepsTheExistingItem()
        {
            var (catalog, old, _) = AddClash(Catalog.OVERWRITE_RULES.NOT_OVERWRITE);
            Assert.Same(old, catalog.getItemFromGuid(old.guId));
            Assert.Equal(1, old.level);
        }

        [Fact]
        public void AlwaysAddsUnderANewGuid()
        {
            var (catalog, old, other) = AddClash(Catalog.OVERWRITE_RULES.ALWAYS);
            Assert.NotEqual(old.guId, other.guId);
            Assert.Same(other, catalog.getItemFromGuid(other.guId));
            Assert.Equal("Old", other.name);
        }

        [Fact]
        public void AutoRenameAddsUnderANewGuidAndName()
        {
            var (catalog, old, other) = AddClash(Catalog.OVERWRITE_RULES.AUTO_RENAME);
            Assert.Same(other, catalog.getItemFromGuid(other.guId));
            // The clashing name gets the suffix _2.
            Assert.Equal("Old_2", other.name);
        }
    }

    public class GameDataTests
    {
        static Catalog CreateGame()
        {
            var catalog = new Catalog(true);
            var gs = catalog.getGameSettings(true);
            gs.InitializeCastStatusParamInfoList();
            gs.InitializeEquipParamInfoList();
            var cast = new Cast { name = "Hero", level = 2 };
            cast.StatusParam.entries.Add(new StatusParamTable.Entry { StatusId = gs.maxHPStatusID, baseValue = 40, growth = 5 });
            var potion = new NItem { name = "Potion" };
            catalog.addItem(cast);
            catalog.addItem(potion);
            gs.party.Add(cast.guId);
            gs.items.Add(new GameSettings.StartItem { item = potion.guId, num = 3 });
            gs.money = 100;
            return catalog;
        }

        [Fact]
        public void NewGamePartyHasTheStartHeroesItemsAndMoney()
        {
            var catalog = CreateGame();
            var gs = catalog.getGameSettings();
            var party = new GameDataManager(catalog).party;

            var hero = Assert.Single(party.Members);
            Assert.Equal(gs.party[0], hero.rom.guId);
            // Base 40 and growth 5 at level 2 give 45, so one growth step is added, and hit points
            // start full at that maximum.
            Assert.Equal(45, hero.maxHitpoint);
            Assert.Equal(45, hero.hitpoint);
            Assert.Equal(3, party.GetItemNum(gs.items[0].item));
            Assert.Equal(100, party.GetMoney());
        }
    }
}
