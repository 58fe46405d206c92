/*
 * Turns objects into tab-indented XML text and back with XmlSerializer, working only on strings.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace BraroLin.IxbeNia.GalroNix.ManagedCelDriver.XmlEntites
{
    internal static class XmlTools
    {
        public static string Serialize(object obj)
        {
            // The serializer is built for the object's runtime type, so a derived object is
            // written as itself; a null obj throws here.
            XmlSerializer ser = new XmlSerializer(obj.GetType());
            StringBuilder builder = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "\t";
            using (StringWriter strWriter = new StringWriter(builder))
            {
                // The XmlWriter is closed before builder is read, which flushes all output into
                // it; because a StringWriter is UTF-16, the XML declaration says utf-16.
                using (XmlWriter writer = XmlWriter.Create(strWriter, settings))
                {
                    ser.Serialize(writer, obj);
                }
            }
            return builder.ToString();
        }

        public static T Deserialize<T>(string xml)
        {
            T result;
            XmlSerializer ser = new XmlSerializer(typeof(T));
            XmlReaderSettings settings = new XmlReaderSettings();
            // DTDs are skipped and no resolver is set, so DOCTYPE declarations and external
            // entities are not processed.
            settings.DtdProcessing = DtdProcessing.Ignore;
            settings.XmlResolver = null;
            using (StringReader reader = new StringReader(xml))
            {
                using (XmlReader xmlReader = XmlReader.Create(reader, settings))
                {
                    // Text that does not match T's XML shape makes XmlSerializer throw
                    // InvalidOperationException.
                    result = (T)ser.Deserialize(xmlReader);
                }
            }
            return result;
        }
    }
}
