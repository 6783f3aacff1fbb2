using System.IO;
using Xunit;

namespace Automation.Tests
{
    public class ConfigurationStoreTests
    {
        static string WriteConfig(string appSettings)
        {
            string path = Path.Combine(TestSupport.NewFolder(), "app.config");
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>"
                + appSettings + "</appSettings></configuration>");
            return path;
        }

        [Fact]
        public void DisclaimerKeysComeFromTheConfigFile()
        {
            ConfigurationStore store = new ConfigurationStore(WriteConfig("<add key=\"KeysToHandleDisclaimer\" value=\"TAB,ENTER\" />"));

            Assert.Equal("TAB,ENTER", store.DisclaimerKeys);
        }

        [Fact]
        public void DisclaimerKeysFallBackToEnterWhenMissingOrEmpty()
        {
            Assert.Equal("ENTER", new ConfigurationStore(WriteConfig("")).DisclaimerKeys);
            Assert.Equal("ENTER", new ConfigurationStore(WriteConfig("<add key=\"KeysToHandleDisclaimer\" value=\"\" />")).DisclaimerKeys);
        }
    }
}
