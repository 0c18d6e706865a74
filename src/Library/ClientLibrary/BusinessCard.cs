/*
 * Deserializes a CardDetail from an XML file with XmlSerializer; the using block closes the file
 * stream whether or not deserialization throws.
 */
using System.IO;
using System.Xml.Serialization;
using PELDEBEX.Client.Framework.Business;

namespace PELDEBEX.Library.ClientLibrary
{
    /// <summary>
    /// Reads business card files.
    /// </summary>
    public static class BusinessCard
    {
        public static CardDetail getCardFromXml(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                return (CardDetail)new XmlSerializer(typeof(CardDetail)).Deserialize(stream);
            }
        }
    }
}
