/*
 * Builds a small catalog whose one cast has a Japanese base name and an English translation, and
 * checks that choosing the first language changes nothing.
 */
using System;
using System.Collections.Generic;
using LocalizePlugin;
using Mellero.Common;
using Mellero.Common.Rom;
using Mellero.Engine;
using Xunit;

namespace Mellero.Tests
{
    public class LocalizeTests
    {
        static (Catalog catalog, Cast cast) CreateTranslatedCatalog()
        {
            var catalog = new Catalog(false);
            catalog.getGameSettings(true);
            var cast = new Cast { name = "Yuusha" };
            catalog.addItem(cast);
            var data = new LocalizeData();
            // Japanese comes first, the language for which the test expects the base catalog back.
            data.langs = new List<LocalizeData.LanguageEntry>
            {
                new LocalizeData.LanguageEntry { locale = "ja" },
                new LocalizeData.LanguageEntry { locale = "en" },
            };
            data.fallbackLang = "ja";
            var text = new LocalizeData.LocalizableText("Cast", "Yuusha", "name", cast.guId, "Yuusha", null);
            text.values["en"] = "Hero";
            data.texts.Add(text);
            data.SaveToCatalog(catalog);
            return (catalog, cast);
        }

        [Fact]
        public void FirstLanguageGivesTheBaseCatalog()
        {
            var (catalog, _) = CreateTranslatedCatalog();
            // Same, not Equal: for the first language the call returns the very catalog it was
            // given, not a translated copy.
            Assert.Same(catalog, new LocalizedCatalog(catalog).ApplyLocalization("ja"));
        }
    }
}
