/*
 * Mirrors RSA ToXmlString output; XmlSerializer reads the Base64 element text into bytes.
 */
using System.Xml.Serialization;

namespace GalraNo.Api.Nexus.Common.Cryptography
{
    [XmlRoot("RSAKeyValue")]
    public class PublicKey
    {
        public byte[] Modulus { get; set; }

        public byte[] Exponent { get; set; }
    }
}
