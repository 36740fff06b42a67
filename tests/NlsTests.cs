/*
 * Exercises the OS and language mappings read from the mapping XML, and string repositories that
 * resolve keys from a translated file backed by an untranslated one.
 */
using System;
using System.IO;
using Telrevex.Mapping;
using Telrevex.Nls;
using Xunit;

namespace Tvsu.Tests
{
    public class NlsTests
    {
        [Fact]
        public void MappingParserMapsAnOsAndALanguage()
        {
            MappingParser parser = new MappingParser(TestEnvironment.BinDir + "MappingInterface.xml");

            Assert.Equal("Windows 7", parser.OSs[new OSeGatherer("Windows 7")].OSQuest);
            Assert.Equal("JP", parser.Languages["JPN"].LPS);
            // An unknown language code is expected to throw NullReferenceException, not to return
            // null.
            Assert.Throws<NullReferenceException>(() => parser.Languages["XXX"]);
        }

        [Fact]
        public void TranslatedStringsFallBackToTheDefaultLanguageAndTheUntranslatedStrings()
        {
            string resources = TestEnvironment.BinDir + "resources";
            // Given EN and JP, the loader is expected to settle on EN, and that choice also
            // selects the folder the translated repository is read from.
            LanguageLoader loader = new LanguageLoader(Path.Combine(resources, "translated"), TestEnvironment.BinDir + "MappingInterface.xml", "EN", "JP");
            StringRepository untranslated = new StringRepository(Path.Combine(resources, "noTranslated/strings/NoTranslatedResources.rpo"));
            // The untranslated repository is the fallback, so a key missing from the translated
            // file is looked up there.
            StringRepository translated = new StringRepository(Path.Combine(resources, "translated/" + loader.ActiveLanguage + "/strings/TranslatedResources.rpo"), untranslated);

            Assert.Equal("EN", loader.ActiveLanguage);
            Assert.NotEqual("Override", loader.LanguageLoadedType);
            Assert.Equal("OK", translated["OK_TEXT"]);
            Assert.Equal("Copyright (C) Evritra. All rights reserved.", translated.GetString("COPYRIGHT_EVRITRA_TEXT"));
            // A key found in neither repository yields null, not an exception.
            Assert.Null(translated["NO_SUCH_KEY"]);
            // Pointing the loader at a fresh installation directory instead of the resources
            // folder is expected to throw LanguageNotFoundException.
            Assert.Throws<LanguageNotFoundException>(() => new LanguageLoader(TestEnvironment.NewInstallationDir(), TestEnvironment.BinDir + "MappingInterface.xml", "EN"));
            Assert.Throws<ResourceNotLoadedException>(() => new StringRepository(Path.Combine(resources, "missing.rpo")));
        }
    }
}
