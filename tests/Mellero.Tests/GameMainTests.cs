using System.Collections.Generic;
using System.IO;
using Mellero.Common;
using Mellero.Common.Rom;
using Mellero.Engine;
using Microsoft.Xna.Framework;
using SharpZalvabexIO;
using Xunit;
using Item = Mellero.Common.Rom.MenuSettings.MenuItem;
using Node = Mellero.Common.Rom.LayoutProperties.LayoutNode;

namespace Mellero.Tests
{
    public class GameMainTests
    {
        // A title with New Game and a one-cell map to start on.
        static Catalog TitleCatalog()
        {
            var catalog = new Catalog(true);
            var gs = catalog.getGameSettings(true);
            gs.InitializeCastStatusParamInfoList();
            gs.InitializeEquipParamInfoList();
            gs.InitializeEquipPositionInfoList();
            var map = new Map { Width = 1, Height = 1, heightMap = new int[1], attribMap = new int[1] };
            catalog.addItem(map);
            gs.startMap = map.guId;
            var title = new Node { Usage = Node.UsageInGame.Title, UseInGame = true };
            title.MenuSettings.items.Add(new Item
            {
                layoutType = Item.LayoutType.MenuContainer,
                size = new Vector2(300, 40),
                subItems = { new Item { layoutType = Item.LayoutType.MenuSubContainer, actionTypes = Item.ActionType.NEWGAME, size = new Vector2(300, 40),
                    subItems = { new Item { layoutType = Item.LayoutType.Text, text = "New Game", size = new Vector2(300, 40) } } } },
            });
            catalog.getLayoutProperties().UserLayoutNodes.Add(title);
            return catalog;
        }

        static void StepWhileTitle(GameMain game)
        {
            for (int i = 0; i < 60 && game.nowScene == GameMain.Scenes.TITLE; i++)
                game.Step();
        }

        [Fact]
        public void NewGameOnTheTitleStartsTheMap()
        {
            var game = new GameMain(TitleCatalog());
            game.Step();
            Assert.Contains("New Game", Graphics.TakeDrawnText());
            Controller.pushKey((int)BindPropertyGenerator.KeyCode.Z);
            StepWhileTitle(game);
            Assert.Equal(GameMain.Scenes.MAP, game.nowScene);
        }

        [Fact]
        public void LoadOnTheTitleStartsTheSavedGame()
        {
            GameDataManager.sSaveDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var game = new GameMain(TitleCatalog());
            game.StartNewGame();
            game.data.system.SetVariable("steps", 7);
            game.DoSave(1);
            game.ChangeScene(GameMain.Scenes.TITLE);
            game.StartNewGame();
            game.ChangeScene(GameMain.Scenes.TITLE);

            game.titleScene.SetLoadIndex(1);
            StepWhileTitle(game);
            Assert.Equal(GameMain.Scenes.MAP, game.nowScene);
            Assert.Equal(7, game.data.system.GetVariable("steps"));
        }

        [Fact]
        public void FormatPutsVariableValuesInText()
        {
            var game = new GameMain(TitleCatalog());
            game.data.system.SetVariable("gold", 12);
            Assert.Equal("You have 12 G", game.replaceForFormat(@"You have \v[gold] G"));
        }

        [Fact]
        public void ItemTagsDropSharpAndFiltersKeepExcludeRules()
        {
            Assert.Equal(new List<string> { "fire", "ice" }, TagDataManager.ParseTag("#fire, #ice -#water", true, false));
            Assert.Equal(new List<string> { "#fire", "-#water" }, TagDataManager.ParseTag("#fire -#water", false, true));
        }

        [Fact]
        public void StatusDiffTextTakesItsSignFromTheResources()
        {
            Assert.Equal("+3", GameContentCreator.GetStatusDiffText(12, 15, out _));
        }

        [Fact]
        public void NanoSecondsAreAThousandMicroSeconds()
        {
            Assert.Equal(1e9, new StopWatch().Tick2NanoSecond(System.Diagnostics.Stopwatch.Frequency), 3);
        }
    }
}
