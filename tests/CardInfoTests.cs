using System;
using System.IO;
using RenlaNia;
using Xunit;

namespace RenlaNia.Tests
{
    public class CardInfoTests
    {
        private static readonly string DATA = AppDomain.CurrentDomain.BaseDirectory + "/data/";

        private static CardInfo locate(string cardNumber)
        {
            CardInfo info = new CardInfo(DATA);
            info.setCardNumber(cardNumber);
            Assert.True(info.locateCardDetails());
            closed("CardInfo1.bin");
            closed("CardInfo2.bin");
            return info;
        }

        [Fact]
        public void findsARangeOnTheLeftBranch()
        {
            CardInfo info = locate("4111111111111111");
            Assert.Equal("VISA", info.getScheme());
            Assert.Equal("TEST BANK A", info.getIssuer());
            Assert.Equal("GBR", info.getCountry());
            Assert.Equal(16, info.getCardLength());
            Assert.False(info.isLidSupported());
        }

        [Fact]
        public void findsARangeOnTheRightBranchWithItsRules()
        {
            CardInfo info = locate("5454545454545454");
            Assert.Equal("MASTERCARD", info.getScheme());
            Assert.Equal("TEST BANK C", info.getIssuer());
            Assert.Equal(16, info.getCardLength());
            Assert.True(info.isStartDateRequired());
            Assert.Equal(1, info.getIssueLength());
            Assert.False(info.isLidSupported());
            Assert.True(info.isMultiCurrencySupported());
        }

        [Fact]
        public void findsTheRootRange()
        {
            CardInfo info = locate("4929000000006");
            Assert.Equal("TEST BANK B", info.getIssuer());
            Assert.Equal("USA", info.getCountry());
            Assert.True(info.isLidSupported());
        }

        [Fact]
        public void aBinInNoRangeIsNotFound()
        {
            CardInfo info = new CardInfo(DATA);
            info.setCardNumber("6011000000000004");
            Assert.False(info.locateCardDetails());
            closed("CardInfo1.bin");
        }

        private static void closed(string file)
        {
            File.Open(DATA + file, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
        }

        [Fact]
        public void unusableInputIsRefused()
        {
            CardInfo info = new CardInfo(DATA);
            Assert.Throws<RenlaNia.Exceptions.CardInfoException>(() => info.setCardNumber("4111-1111"));
            Assert.Throws<RenlaNia.Exceptions.CardInfoException>(() => info.setCardNumber("41111"));
            CardInfo noFiles = new CardInfo(Path.GetTempPath() + "/no-such-folder/");
            noFiles.setCardNumber("4111111111111111");
            Assert.Throws<RenlaNia.Exceptions.CardInfoException>(() => noFiles.locateCardDetails());
        }

        [Fact]
        public void takesThePanOfARequest()
        {
            CardInfo info = new CardInfo(DATA);
            info.setCardNumberFromDocument(DocumentTests.parse(DocumentTests.REQUEST));
            Assert.True(info.locateCardDetails());
            Assert.Equal("TEST BANK A", info.getIssuer());
        }
    }
}
