using System.Xml;

namespace RenlaNia
{
    /// <summary>
    /// An XML document sent to or received from RenlaNia MTPS
    /// </summary>
    public class Document
    {
        private const string PAN_PATH = "Request.Transaction.CardTxn.Card.pan";

        private XmlDocument document;

        /// <summary>
        /// Wraps an XML document
        /// </summary>
        /// <param name="document">The request or response XML</param>
        public Document(XmlDocument document)
        {
            this.document = document;
        }

        /// <summary>
        /// Retrieves the wrapped XML document
        /// </summary>
        /// <returns>The XML document</returns>
        public XmlDocument getXmlDocument()
        {
            return document;
        }

        /// <summary>
        /// Retrieves the text of an element by its path
        /// </summary>
        /// <param name="path">Element names joined by '.', beginning with the root element's, e.g. Response.status</param>
        /// <returns>The element's text, or "" when the path is not in the document</returns>
        public string get(string path)
        {
            XmlElement element = locate(document, path);
            if (element == null)
            {
                return "";
            }
            return element.InnerText;
        }

        /// <summary>
        /// Retrieves the XML text of the document
        /// </summary>
        /// <returns>The XML text</returns>
        public string getXML()
        {
            return document.OuterXml;
        }

        /// <summary>
        /// Retrieves the XML text of the document with all but the last four digits of the card number masked,
        /// leaving the document itself unchanged
        /// </summary>
        /// <returns>The XML text, fit for a log</returns>
        public string getSanitizedXML()
        {
            XmlDocument copy = (XmlDocument)document.Clone();
            XmlElement pan = locate(copy, PAN_PATH);
            if (pan != null && pan.InnerText.Length > 4)
            {
                string number = pan.InnerText;
                pan.InnerText = new string('*', number.Length - 4) + number.Substring(number.Length - 4);
            }
            return copy.OuterXml;
        }

        private static XmlElement locate(XmlDocument xml, string path)
        {
            string[] names = path.Split('.');
            XmlElement element = xml.DocumentElement;
            if (element == null || element.Name != names[0])
            {
                return null;
            }
            for (int i = 1; i < names.Length && element != null; i++)
            {
                element = element[names[i]];
            }
            return element;
        }
    }
}
