using System;
using System.Xml;
using RenlaNia;

namespace RenlaNia.Example
{
    /// <summary>
    /// Looks up the card of a request and sends the request to RenlaNia MTPS
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Runs the example
        /// </summary>
        /// <param name="args">The configuration file, the request file and the folder of the card range files</param>
        public static void Main(string[] args)
        {
            try
            {
                Agent agent = new Agent();
                agent.setConfigFile(args[0]);

                XmlDocument xml = new XmlDocument();
                xml.Load(args[1]);
                Document request = new Document(xml);

                CardInfo cardInfo = new CardInfo(args[2]);
                cardInfo.setCardNumberFromDocument(request);
                if (cardInfo.locateCardDetails())
                {
                    Console.WriteLine("Card: " + cardInfo.getScheme() + ", " + cardInfo.getIssuer() + ", " + cardInfo.getCountry());
                }
                else
                {
                    Console.WriteLine("Card: range not known");
                }

                Document response = agent.send(request);
                Console.WriteLine("Reference: " + response.get("Response.renlania_reference"));
                Console.WriteLine("Status: " + response.get("Response.status") + " " + response.get("Response.reason"));
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed: " + e.Message);
            }
        }
    }
}
