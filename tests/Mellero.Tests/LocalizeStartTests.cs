/*
 * Starts the sample game through the localization step with a chosen UI culture, then checks the
 * translated title, map name and message, and the fallback used for an unknown language.
 */
using System.Globalization;
using LocalizePlugin;
using Mellero.Common;
using Mellero.Engine;
using SharpZalvabexIO;
using Xunit;
using static Mellero.Tests.GameMainTests;
using KeyCode = Mellero.Engine.BindPropertyGenerator.KeyCode;

namespace Mellero.Tests
{
    public class LocalizeStartTests
    {
        // The player's load path with the given UI culture, up to the title screen.
        static GameMain StartTitle(Catalog catalog, string culture)
        {
            DataConverter.doConvert(catalog);
            if (LocalizeData.ExistsInCatalog(catalog))
                catalog = new LocalizedCatalog(catalog).ApplyLocalization(new CultureInfo(culture).Name.Split('-')[0]);
            var game = new GameMain(catalog);
            game.Step();
            return game;
        }

        [Fact]
        public void FrenchShowsTheTranslatedTitleAndMessage()
        {
            var game = StartTitle(SampleCatalog(), "fr-FR");
            var text = Graphics.TakeDrawnText();
            Assert.Contains("Quête d'exemple", text);
            Assert.Contains("Nouvelle partie", text);
            Controller.pushKey((int)KeyCode.Z);
            StepWhileTitle(game);
            Assert.Equal("Le village", game.mapScene.map.name);
            // One frame on the map before Z speaks to the villager the hero starts facing.
            game.Step();
            Press(game, KeyCode.Z);
            Assert.Contains("Bienvenue au village, voyageur !", Graphics.TakeDrawnText());
        }

        [Fact]
        public void AnUnknownLanguageGetsTheFallbackLanguage()
        {
            var catalog = SampleCatalog();
            var data = LocalizeData.LoadFromCatalog(catalog);
            // With the fallback set to French, the German request in the test below still shows
            // the French title.
            data.fallbackLang = "fr";
            data.SaveToCatalog(catalog);
            StartTitle(catalog, "de-DE");
            Assert.Contains("Quête d'exemple", Graphics.TakeDrawnText());
        }
    }
}
