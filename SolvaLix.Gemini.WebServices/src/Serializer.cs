using System.IO;
using System.Xml.Serialization;

namespace SolvaLix.Gemini.WebServices
{
    /// <summary>
    /// Reads an XML response body back into the entity type it was written from; the counterpart
    /// of the XmlSerializer that BaseService writes request bodies with.
    /// </summary>
    public static class Serializer
    {
        public static T ConvertToObject<T>(Stream stream)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            return (T)serializer.Deserialize(stream);
        }
    }
}
