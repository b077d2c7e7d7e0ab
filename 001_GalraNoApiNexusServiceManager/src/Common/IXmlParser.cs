/*
 * Declares a parser that returns one element, chosen by id, from XML text.
 */
namespace GalraNo.Api.Nexus.ServiceManager.Common
{
    public interface IXmlParser
    {
        string GetXmlElementByIdFromXml(string xmlStringDocument, string id);
    }
}
