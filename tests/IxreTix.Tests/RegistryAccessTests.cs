/*
 * Tests RegistryAccess against the machine's own registry: the stored language, its fallback from
 * the layouts under HKCU Keyboard Layout\preload, the dongle id, the edition and the random
 * string. xUnit builds a new instance for each test and disposes it afterwards. Both the
 * constructor and Dispose delete the app key and the whole Keyboard Layout tree, so every test
 * starts empty. Tests add layouts with SetLayout and inspect stored values through AppKey.
 */
using System;
using System.Linq;
using IxreTix.Registro;
using Microsoft.Win32;
using Xunit;

namespace IxreTix.Tests
{
    // One class, so that the tests, which share the registry, never run in parallel.
    public class RegistryAccessTests : IDisposable
    {
        const string IDIOMA = "Idioma";

        public RegistryAccessTests()
        {
            Registry.LocalMachine.CreateSubKey("SOFTWARE").Close();
            // Clears whatever an earlier run left behind before the test body runs.
            Dispose();
        }

        public void Dispose()
        {
            // Passing false makes a missing tree a no-op instead of an exception.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\CARDFIDELI3", false);
            Registry.CurrentUser.DeleteSubKeyTree("Keyboard Layout", false);
        }

        static void SetLayout(string name, string layout)
        {
            using (RegistryKey preload = Registry.CurrentUser.CreateSubKey(@"Keyboard Layout\preload"))
            {
                preload.SetValue(name, layout);
            }
        }

        static RegistryKey AppKey()
        {
            // Gives null while nothing has been stored, which the tests use as proof that nothing
            // was written.
            return Registry.LocalMachine.OpenSubKey(@"SOFTWARE\CARDFIDELI3\CARDFIDELI3");
        }

        [Fact]
        public void StoredLanguageIsReturned()
        {
            RegistryAccess.SetStringRegistryValueLanguage(IDIOMA, "pt-PT");

            Assert.Equal("pt-PT", RegistryAccess.GetStringRegistryValueLanguage(IDIOMA, "es-ES"));
        }

        [Theory]
        [InlineData("00000c0a", "es-ES")]
        [InlineData("00000409", "en-US")]
        [InlineData("0000040c", "fr-FR")]
        public void MappedLayoutGivesItsLanguageAndStoresIt(string layout, string language)
        {
            SetLayout("1", layout);
            Assert.Equal(language, RegistryAccess.GetStringRegistryValueLanguage(IDIOMA, "pt-PT"));

            // This layout alone would give en-US, so getting the mapped language back shows that
            // the first call stored it.
            SetLayout("1", "00000816");
            Assert.Equal(language, RegistryAccess.GetStringRegistryValueLanguage(IDIOMA, "pt-PT"));
        }

        [Fact]
        public void UnmappedLayoutGivesEnglishAndStoresNothing()
        {
            SetLayout("1", "00000816");

            Assert.Equal("en-US", RegistryAccess.GetStringRegistryValueLanguage(IDIOMA, "pt-PT"));
            // The unmapped fallback writes nothing, so the app key never appears.
            Assert.Null(AppKey());
        }

        [Fact]
        public void NoFirstLayoutGivesTheDefault()
        {
            SetLayout("2", "00000c0a");

            // Only entry "2" exists, so the lookup falls back to the given default.
            Assert.Equal("pt-PT", RegistryAccess.GetStringRegistryValueLanguage(IDIOMA, "pt-PT"));
        }

        [Fact]
        public void KeyBoardLanguageReadsTheNamedEntryOnly()
        {
            RegistryAccess.SetStringRegistryValueLanguage(IDIOMA, "pt-PT");
            SetLayout("1", "00000409");
            SetLayout("2", "0000040c");

            // Entry "2" maps to fr-FR, which replaces the stored pt-PT. Entry "3" is absent, so
            // the default comes back.
            Assert.Equal("fr-FR", RegistryAccess.GetStringRegistryValueKeyBoardLanguage(IDIOMA, "2", "es-ES"));
            Assert.Equal("fr-FR", AppKey().GetValue(IDIOMA));
            Assert.Equal("es-ES", RegistryAccess.GetStringRegistryValueKeyBoardLanguage(IDIOMA, "3", "es-ES"));
        }

        [Fact]
        public void DongleIdIsEmptyWhenNoneIsRecorded()
        {
            Assert.Equal("", RegistryAccess.GetStringRegistryValueIdDongle("Register2"));

            RegistryAccess.SetStringRegistryValueLanguage(IDIOMA, "es-ES");
            // A key that holds only the language still gives no id.
            Assert.Equal("", RegistryAccess.GetStringRegistryValueIdDongle("Register2"));
        }

        [Fact]
        public void VersionHandsOutNoEditionWithoutTheKey()
        {
            // No hardware key and the placeholder RSA key: storing "Demo" fails, nothing else is given.
            Assert.ThrowsAny<Exception>(() => RegistryAccess.GetStringRegistryValueVersion("Register1"));
            // The failed call leaves no dongle id recorded.
            Assert.Equal("", RegistryAccess.GetStringRegistryValueIdDongle("Register2"));

            // A stored edition can't be read back with it either.
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\CARDFIDELI3\CARDFIDELI3").SetValue("Register1", new byte[] { 1, 2, 3 });
            Assert.ThrowsAny<Exception>(() => RegistryAccess.GetStringRegistryValueVersion("Register1"));
        }

        [Fact]
        public void RandomStringHasEighteenLetters()
        {
            string cadena = RegistryAccess.cadenaAleatorioINT64(7);

            // With an argument of 7, the string still has 18 characters, every one a letter.
            Assert.Equal(18, cadena.Length);
            Assert.True(cadena.All(char.IsLetter));
        }
    }
}
