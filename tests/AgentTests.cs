using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using RenlaNia;
using RenlaNia.Stubs;
using Xunit;

namespace RenlaNia.Tests
{
    public class AgentTests : IDisposable
    {
        private int port = freePort();
        private MtpsStub stub = new MtpsStub();

        public AgentTests()
        {
            stub.start(port);
        }

        public void Dispose()
        {
            stub.stop();
        }

        private static int freePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private Agent agent(string elements)
        {
            Agent agent = new Agent();
            agent.setConfigFile(ConfigTests.writeFile("<Configuration><host>http://127.0.0.1:" + port + "/</host>" + elements + "</Configuration>"));
            return agent;
        }

        [Fact]
        public void sendReturnsTheGatewaysResponse()
        {
            Agent agent = this.agent("");
            Document response = agent.send(DocumentTests.parse(DocumentTests.REQUEST));
            string reference = response.get("Response.renlania_reference");
            Assert.Matches("^[0-9]{16}$", reference);
            Assert.Equal("ORDER-1", response.get("Response.merchantreference"));
            Assert.NotEqual(reference, agent.send(DocumentTests.parse(DocumentTests.REQUEST)).get("Response.renlania_reference"));
        }

        [Fact]
        public void sendLogsTheExchangeAtTheConfiguredLevel()
        {
            string logfile = Path.GetTempFileName();
            Document response = agent("<logfile>" + logfile + "</logfile><logging>5</logging>").send(DocumentTests.parse(DocumentTests.REQUEST));
            string log = File.ReadAllText(logfile);
            Assert.Contains(">> Merchant reference = ORDER-1", log);
            Assert.Contains(">> <Request>", log);
            Assert.Contains("************1111", log);
            Assert.DoesNotContain("4111111111111111", log);
            Assert.Contains("<< Received HTTP response 200", log);
            Assert.Contains("<< " + response.getXML(), log);

            File.Delete(logfile);
            agent("<logfile>" + logfile + "</logfile><logging>1</logging>").send(DocumentTests.parse(DocumentTests.REQUEST));
            Assert.False(File.Exists(logfile));
        }

        [Fact]
        public void sendFailuresAreReported()
        {
            Document request = DocumentTests.parse(DocumentTests.REQUEST);
            Assert.Throws<RenlaNia.Exceptions.BadConfigException>(() => new Agent().send(request));

            Config config = new Config();
            config.setConfigurationString("<Configuration><host>http://127.0.0.1:" + freePort() + "/</host></Configuration>");
            Assert.Throws<RenlaNia.Exceptions.ConnectionException>(() => new Agent(config).send(request));

            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            config.setHost("http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/");
            config.setTimeout(1);
            Assert.Throws<RenlaNia.Exceptions.TimeoutException>(() => new Agent(config).send(request));
            silent.Stop();

            config.setConfigurationString("<Configuration><host></host></Configuration>");
            Assert.Contains("Could not parse hostname", Assert.Throws<RenlaNia.Exceptions.ConnectionException>(() => new Agent(config).send(request)).Message);
            config.setConfigurationString("<Configuration><host>http://127.0.0.1:" + port + "/</host><proxy>http://[bad</proxy></Configuration>");
            Assert.Contains("Could not parse proxy", Assert.Throws<RenlaNia.Exceptions.ConnectionException>(() => new Agent(config).send(request)).Message);
        }

#pragma warning disable 618
        [Fact]
        public void lenientPolicyAcceptsAnUntrustedRootOnly()
        {
            ICertificatePolicy before = ServicePointManager.CertificatePolicy;
            Agent agent = new Agent();
            agent.setStrictCertificatePolicy(false);
            ICertificatePolicy lenient = ServicePointManager.CertificatePolicy;
            Assert.True(lenient.CheckValidationResult(null, null, null, 0));
            Assert.True(lenient.CheckValidationResult(null, null, null, unchecked((int)0x800B0109)));
            Assert.False(lenient.CheckValidationResult(null, null, null, unchecked((int)0x800B010B)));
            agent.setStrictCertificatePolicy(true);
            Assert.Same(before, ServicePointManager.CertificatePolicy);
            agent.setStrictCertificatePolicy(false);
            new Agent().setStrictCertificatePolicy(true);
            Assert.Same(before, ServicePointManager.CertificatePolicy);
        }
#pragma warning restore 618
    }
}
