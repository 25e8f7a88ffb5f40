using System.Xml;
using RenlaNia;
using Xunit;

namespace RenlaNia.Tests
{
    public class DocumentTests
    {
        internal const string REQUEST = "<Request><Transaction><TxnDetails><merchantreference>ORDER-1</merchantreference>"
            + "<amount>10.00</amount></TxnDetails><CardTxn><Card><pan>4111111111111111</pan></Card></CardTxn></Transaction></Request>";

        internal static Document parse(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            return new Document(document);
        }

        [Fact]
        public void getReadsAPathAndGivesEmptyForAMissingOne()
        {
            Document document = parse(REQUEST);
            Assert.Equal("ORDER-1", document.get("Request.Transaction.TxnDetails.merchantreference"));
            Assert.Equal("", document.get("Request.Transaction.TxnDetails.currency"));
            Assert.Equal("", document.get("Response.Transaction.TxnDetails.merchantreference"));
        }

        [Fact]
        public void sanitizedXmlMasksThePanAndLeavesTheDocument()
        {
            Document document = parse(REQUEST);
            Assert.Contains("<pan>************1111</pan>", document.getSanitizedXML());
            Assert.Contains("<pan>4111111111111111</pan>", document.getXML());
        }
    }
}
