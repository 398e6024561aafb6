using System.Linq;
using Mellero.Common.GameData;
using Mellero.Common.Rom;
using Mellero.Engine;
using Xunit;
using static Mellero.Tests.GameMainTests;
using KeyCode = Mellero.Engine.BindPropertyGenerator.KeyCode;

namespace Mellero.Tests
{
    public class MainMenuTests
    {
        // The text one frame draws, a line each.
        static string screen(GameMain game)
        {
            Graphics.TakeDrawnText();
            game.Step();
            return string.Join("\n", Graphics.TakeDrawnText());
        }

        // The state of the innermost screen open from the main menu (or from another window).
        static string openScreen(GameMain game) => openScreen(game.mapScene.menuWindow.mainMenu);

        static string openScreen(LayoutManager layout)
        {
            while (layout.NextlayoutManager != null)
                layout = layout.NextlayoutManager;
            return layout.LayoutState.GetType().Name;
        }

        static NItem item(GameMain game, string name) => (NItem)game.catalog.getItemFromName(name, typeof(NItem));
        static Hero member(GameMain game, string name) => game.data.party.Members.Concat(game.data.party.Reserves).Single(x => x.rom.name == name);

        static void hurt(Hero hero, int hitpoint)
        {
            hero.hitpoint = hitpoint;
            hero.consistency();
        }

        const KeyCode X = KeyCode.X, Z = KeyCode.Z, Down = KeyCode.DownArrow;

        [Fact]
        public void APotionUsedOnAHurtMemberHealsItAndTheCountGoesDown()
        {
            var game = SampleGame();
            hurt(member(game, "Mira"), 10);

            // Items, Use, the Potion, then Mira.
            Press(game, X, Z, Z, Z, Down, Z);

            Assert.Equal(60, member(game, "Mira").hitpoint);
            Assert.Equal(1, game.data.party.GetItemNum(item(game, "Potion").guId));
            var text = screen(game);
            Assert.Contains("Mira Lv 1 HP 60/70", text);
            Assert.Contains("Potion x1", text);
        }

        [Fact]
        public void AnItemWithNoUseThereIsRefused()
        {
            var game = SampleGame();
            // The Potion on Alan, who is not hurt, is not spent.
            Press(game, X, Z, Z, Z, Z);
            Assert.Equal(2, game.data.party.GetItemNum(item(game, "Potion").guId));
            Assert.Equal("LayoutStateItemTarget", openScreen(game));
            // The Iron Shield can't be used on the map: no target list opens.
            Press(game, X, Down, Z);
            Assert.Equal("LayoutStateItemSelect", openScreen(game));
            // Nor can an item without enhancement be chosen to enhance.
            Press(game, X, Down, Down, Z, Z);
            Assert.Equal("LayoutStateItemEnhanceSelect", openScreen(game));
            // Nor is one whose skill form, which goes first, is for battle only: no target list.
            item(game, "Potion").expendableWithSkill = new NItem.ExpendableWithSkill { availableInField = false };
            Press(game, X, KeyCode.UpArrow, KeyCode.UpArrow, Z, Z);
            Assert.Equal("LayoutStateItemSelect", openScreen(game));
        }

        [Fact]
        public void EnhanceUsesTheEtherOnAMember()
        {
            var game = SampleGame();
            game.data.party.AddItem(item(game, "Ether").guId, 1);
            var alan = member(game, "Alan");
            alan.magicpoint = 4;
            alan.consistency();

            // Items, Enhance, the Ether, then Alan.
            Press(game, X, Z, Down, Down, Z, Down, Down, Z, Z);

            Assert.Equal(20, alan.magicpoint);
            Assert.Equal(0, game.data.party.GetItemNum(item(game, "Ether").guId));
        }

        [Fact]
        public void ThrowingAwayAnItemTakesItsStackOutOfTheBag()
        {
            var game = SampleGame();
            // Items, Throw away, the Iron Shield, Yes.
            Press(game, X, Z, Down, Z, Down, Z, Z);
            Assert.Equal(0, game.data.party.GetItemNum(item(game, "Iron Shield").guId));
            Assert.Equal("LayoutStateItemTrash", openScreen(game));
            Assert.DoesNotContain("Iron Shield x1", screen(game));
        }

        [Fact]
        public void HealSpendsTheUsersMpAndRestoresTheTarget()
        {
            var game = SampleGame();
            hurt(member(game, "Mira"), 10);

            // Skills, Alan, Heal, then Mira.
            Press(game, X, Down, Z, Z, Z, Down, Z);

            Assert.Equal(40, member(game, "Mira").hitpoint);
            Assert.Equal(16, member(game, "Alan").magicpoint);
            Assert.Contains("Mira  HP 40/70  MP 40/40", screen(game));
        }

        [Fact]
        public void ASkillIsRefusedWithTooLittleMpOrOffTheMap()
        {
            var game = SampleGame();
            hurt(member(game, "Mira"), 10);
            member(game, "Alan").magicpoint = 3;
            member(game, "Alan").consistency();

            // Heal costs 4 MP: Alan's skill list opens no target list.
            Press(game, X, Down, Z, Z, Z);
            Assert.Equal("LayoutStateSkillSelect", openScreen(game));
            Assert.Equal(3, member(game, "Alan").magicpoint);

            // Fire is for battles: nor does Mira's.
            Press(game, X, Down, Z, Z);
            Assert.Equal("LayoutStateSkillSelect", openScreen(game));
            Assert.Contains("Fire  MP 3", screen(game));
        }

        [Fact]
        public void EquippingSwapsTheBagItemWithTheWornOneAndTheStatusFollows()
        {
            var game = SampleGame();
            var mira = member(game, "Mira");
            var party = game.data.party;

            // Equipment, Mira, Shield: the shields in the bag, after the entry that takes it off.
            Press(game, X, Down, Down, Z, Down, Z, Down, Z);
            var list = screen(game);
            Assert.Contains("Remove\nIron Shield", list);
            Assert.DoesNotContain("Potion", list);
            Press(game, Down, Z);

            Assert.Same(item(game, "Iron Shield"), mira.equipments[1]);
            Assert.Equal(0, party.GetItemNum(item(game, "Iron Shield").guId));
            Assert.Equal(1, party.GetItemNum(item(game, "Wooden Shield").guId));
            Assert.Contains("Mira  HP 70/100  Attack 6  Defense 12", screen(game));

            // Shield, Remove.
            Press(game, Z, Z);
            Assert.Null(mira.equipments[1]);
            Assert.Equal(1, party.GetItemNum(item(game, "Iron Shield").guId));
            Assert.Contains("Mira  HP 70/70  Attack 6  Defense 5", screen(game));
        }

        [Fact]
        public void TakingOffIntoAFullBagIsRefused()
        {
            var game = SampleGame(c => c.getGameSettings().inventoryMaxCount = 2);
            var mira = member(game, "Mira");

            Press(game, X, Down, Down, Z, Down, Z, Down, Z, Z);

            Assert.Same(item(game, "Wooden Shield"), mira.equipments[1]);
            Assert.Equal(0, game.data.party.GetItemNum(item(game, "Wooden Shield").guId));
            Assert.Contains("Your bag is full.", screen(game));
        }

        [Fact]
        public void SwappingWithTheReserveAndInThePartyChangesItsOrderAndItsFollowers()
        {
            var game = SampleGame();
            var party = game.data.party;
            Assert.Equal(new[] { "Bram" }, party.Reserves.Select(x => x.rom.name));

            // Members, Mira, then over to the reserve and Bram.
            Assert.DoesNotContain(member(game, "Bram").rom.guId, party.FoundCasts);
            Press(game, X, Down, Down, Down, Z, Down, Z, KeyCode.LeftShift, Z);
            Assert.Equal(new[] { "Alan", "Bram" }, party.Members.Select(x => x.rom.name));
            Assert.Contains(member(game, "Bram").rom.guId, party.FoundCasts);
            Assert.Equal(new[] { "Mira" }, party.Reserves.Select(x => x.rom.name));
            Assert.Equal("Bram", game.mapScene.mapEngine.followers.Single(x => x.entry.partyIndex == 1).mapChr.Name);

            // Alan, then Bram: the two change places.
            Press(game, KeyCode.UpArrow, Z, Z);
            Assert.Equal(new[] { "Bram", "Alan" }, party.Members.Select(x => x.rom.name));
            Assert.Equal("Alan", game.mapScene.mapEngine.followers.Single(x => x.entry.partyIndex == 1).mapChr.Name);
        }

        [Fact]
        public void AGraphicFollowerKeepsItsCharacterWhenTheFollowersAreSorted()
        {
            var game = SampleGame();
            var engine = game.mapScene.mapEngine;
            engine.pushFollower(member(game, "Bram").rom.guId);
            var follower = engine.followers.Single(x => x.entry.type == Followers.Entry.FollowerType.GRAPHIC);

            // The sort pushes the saved entries again, in order, as the map does when a condition reorders the train.
            var entries = game.data.start.followers.list.ToList();
            engine.startFollowerSort();
            foreach (var entry in entries)
            {
                if (entry.type == Followers.Entry.FollowerType.PARTY)
                    engine.pushFollower(entry.partyIndex, entry.order);
                else
                    engine.pushFollower(entry.graphic, entry.order);
            }
            engine.endFollowerSort(true);

            Assert.Same(follower, engine.followers.Single(x => x.entry.type == Followers.Entry.FollowerType.GRAPHIC));
        }

        // The Village chest gives a Potion and 50 G; here the bag holds only the Iron Shield and has no room left.
        static GameMain fullBagAtTheChest()
        {
            var game = SampleGame(c => c.getGameSettings().inventoryMaxCount = 1);
            game.data.party.SetItemNum(item(game, "Potion").guId, 0);
            Press(game, KeyCode.RightArrow, 10);
            Press(game, KeyCode.DownArrow, 10);
            return game;
        }

        [Fact]
        public void ANewItemForAFullBagAsksWhatToThrowAway()
        {
            var game = fullBagAtTheChest();
            var text = screen(game);
            Assert.Contains("Your bag is full.", text);
            Assert.Contains("Potion x1", text);

            // The Iron Shield, Yes: the Potion takes its place and the chest's event goes on.
            Press(game, Z, Z);
            var party = game.data.party;
            Assert.Equal(0, party.GetItemNum(item(game, "Iron Shield").guId));
            Assert.Equal(1, party.GetItemNum(item(game, "Potion").guId));
            Assert.Contains("You found a Potion and 50 G!", screen(game));
            Assert.Equal(150, party.GetMoney());
        }

        [Fact]
        public void ANewItemThatCannotBeSoldMustBeKept()
        {
            var game = fullBagAtTheChest();
            item(game, "Potion").price = 0;
            var trash = game.mapScene.menuWindow.itemTrash;

            // Neither leaving nor choosing the Potion itself lets it go.
            Press(game, X);
            Assert.Contains("Your bag is full.", screen(game));
            Press(game, Down, Z);
            Assert.Equal("LayoutStateItemTrash", openScreen(trash));

            // The Iron Shield, Yes.
            Press(game, KeyCode.UpArrow, Z, Z);
            Assert.Equal(0, game.data.party.GetItemNum(item(game, "Iron Shield").guId));
            Assert.Equal(1, game.data.party.GetItemNum(item(game, "Potion").guId));
        }

        // The sample game with the hero in the House below the shopkeeper, spoken to: the shop opens.
        static GameMain atTheShop(int money)
        {
            var game = InTheHouse(0.5f, c => c.getGameSettings().money = money);
            Press(game, Z, Z);
            return game;
        }

        [Fact]
        public void BuyingAPotionPaysItsPriceAndPutsItInTheBag()
        {
            var game = atTheShop(100);
            // Buy, the Potion, one.
            Press(game, Z, Z, Z);

            Assert.Contains("Thank you!", screen(game));
            Assert.Equal(80, game.data.party.GetMoney());
            Assert.Equal(3, game.data.party.GetItemNum(item(game, "Potion").guId));
        }

        [Fact]
        public void SellingTwoPotionsPaysHalfTheirPriceEach()
        {
            var game = atTheShop(100);
            // Sell, the Potions, one more, sell.
            Press(game, Down, Z, Z, KeyCode.RightArrow);
            Assert.Contains("Sell 2 for 20 G", screen(game));
            Press(game, Z);

            Assert.Equal(120, game.data.party.GetMoney());
            Assert.Equal(0, game.data.party.GetItemNum(item(game, "Potion").guId));
            var text = screen(game);
            Assert.Contains("Sold.", text);
            Assert.Contains("Iron Shield x1  80 G", text);
        }

        [Fact]
        public void TheQuantitiesStayWithinTheBagMoneyAndRoomLeft()
        {
            var game = atTheShop(50);
            // Selling: right past the two Potions owned comes back to one, left from one goes to two.
            Press(game, Down, Z, Z, KeyCode.RightArrow, KeyCode.RightArrow);
            Assert.Contains("Sell 1 for 10 G", screen(game));
            Press(game, KeyCode.LeftArrow);
            Assert.Contains("Sell 2 for 20 G", screen(game));

            // Buying: 50 G pays for two Potions at 20 G.
            Press(game, X, X, KeyCode.UpArrow, Z, Z, KeyCode.RightArrow);
            Assert.Contains("Buy 2 for 40 G", screen(game));
            Press(game, KeyCode.RightArrow);
            Assert.Contains("Buy 1 for 20 G", screen(game));

            // With the bag full, a new kind of item can't be bought.
            Press(game, X);
            game.catalog.getGameSettings().inventoryMaxCount = 2;
            Press(game, Down, Z);
            Assert.Equal("LayoutStateShopBuy", openScreen(game.mapScene.menuWindow.shop));
        }
    }
}
