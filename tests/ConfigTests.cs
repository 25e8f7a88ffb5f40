using System.IO;
using RenlaNia;
using Xunit;

namespace RenlaNia.Tests
{
    public class ConfigTests
    {
        private const string FULL = "<Configuration><host>https://gateway.example/mtps</host><timeout>30</timeout>"
            + "<proxy>http://proxy.example:3128</proxy><logfile>mtps.log</logfile><logging>4</logging>"
            + "<disable_keep_alive>yes</disable_keep_alive></Configuration>";

        internal static string writeFile(string text)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return path;
        }

        private static void assertFull(Config config)
        {
            Assert.Equal("https://gateway.example/mtps", config.getHost());
            Assert.Equal(30000, config.getTimeout());
            Assert.Equal("http://proxy.example:3128", config.getProxy());
            Assert.Equal("mtps.log", config.getLogfile());
            Assert.Equal(4, config.getLogLevel());
            Assert.True(config.getKeepAliveDisabled());
        }

        [Fact]
        public void readsEveryElementOfAFile()
        {
            assertFull(new Config(writeFile(FULL)));
        }

        [Fact]
        public void readsEveryElementOfAString()
        {
            Config config = new Config();
            config.setConfigurationString(FULL);
            assertFull(config);
        }

        [Fact]
        public void valuesSetInCodeOverrideTheLoadedOnes()
        {
            Config config = new Config();
            config.setConfigurationString("<Configuration><host>http://a.example/</host><timeout>30</timeout></Configuration>");
            config.setHost("http://b.example/");
            config.setTimeout(5);
            config.disableKeepAlive();
            Assert.Equal("http://b.example/", config.getHost());
            Assert.Equal(5000, config.getTimeout());
            Assert.True(config.getKeepAliveDisabled());
        }

        [Fact]
        public void badConfigurationsAreRefused()
        {
            Assert.Throws<RenlaNia.Exceptions.BadConfigException>(() => new Config(Path.Combine(Path.GetTempPath(), "no-such-config.xml")));
            Assert.Throws<RenlaNia.Exceptions.BadConfigException>(() => new Config(writeFile("this is not XML")));
            Assert.Throws<RenlaNia.Exceptions.BadConfigException>(() => new Config(writeFile("<Settings><host>h</host></Settings>")));
            Assert.Throws<RenlaNia.Exceptions.BadConfigException>(() => new Config(writeFile("<Configuration><timeout>1</timeout></Configuration>")));
            Config timeout = new Config(writeFile("<Configuration><host>h</host><timeout>soon</timeout></Configuration>"));
            Assert.Throws<RenlaNia.Exceptions.BadConfigException>(() => timeout.getTimeout());
            Config keepAlive = new Config(writeFile("<Configuration><host>h</host><disable_keep_alive>maybe</disable_keep_alive></Configuration>"));
            Assert.Throws<RenlaNia.Exceptions.BadConfigException>(() => keepAlive.getKeepAliveDisabled());
        }
    }
}
