/*
 * Deserializes RSAKeyValue XML into a PublicKey.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace GalraNo.Api.Nexus.Common.Cryptography
{
    public class PublicKeyXmlParser : IPublicKeyParser
    {
        public PublicKey ParseXmlParameters(string xmlParameters)
        {
            if (string.IsNullOrWhiteSpace(xmlParameters))
                return null;

            try
            {
                var xmlSerializer = new XmlSerializer(typeof(PublicKey));
                var stringReader = new StringReader(xmlParameters);

                return (PublicKey)xmlSerializer.Deserialize(stringReader);
            }
            catch (Exception)
            {
                // Blank input and any deserialization error both give null, so callers have to
                // handle null; RsaEncryptionService.ExportPublicKey then rebuilds the key from the
                // provider.
                return null;
            }
        }
    }
}
