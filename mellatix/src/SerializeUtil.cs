using System.IO;
using System.Text;
using System.Xml.Serialization;
using System;

namespace mellatix {

    public static class SerializeUtil {

        /// <summary>
        /// Convert object to xml without the xml declaration
        /// </summary>
        public static string Serialize(Object toSerialize) {
            XmlSerializer xmlSerializer = new XmlSerializer(toSerialize.GetType());
            StringWriter textWriter = new StringWriter();
            xmlSerializer.Serialize(textWriter, toSerialize);
            textWriter.Close();

            // Only the first line break splits, so dropping entry 0 removes only the declaration
            // line and the rest, line breaks in text content included, stays as it is.
            string[] xmlSplit = textWriter.ToString().Split(new string[] { "\r\n", "\n", "\r" }, 2, StringSplitOptions.None);
            if (xmlSplit.Length > 1) {
                StringBuilder xmlRemovedSchema = new StringBuilder();
                for (int n = 1; n < xmlSplit.Length; n++) {
                    xmlRemovedSchema.Append(xmlSplit[n]);
                }
                return xmlRemovedSchema.ToString();
            }
            // Single-line output can still start with the declaration, so everything up to "?>" is
            // cut.
            int rightSide = xmlSplit[0].IndexOf("?>");
            if (rightSide >= 0) {
                return xmlSplit[0].Substring(rightSide + 2);
            }
            return xmlSplit[0];
        }


        public static object Deserialize(string xamlText, Type typ) {
            XmlSerializer sp = new XmlSerializer(typ);
            // The utf-16 declaration is put back because Serialize removed it.
            StringReader textReader = new StringReader("<?xml version=\"1.0\" encoding=\"utf-16\"?>" + xamlText);
            object theData = sp.Deserialize(textReader);
            textReader.Close();
            return theData;
        }


    }

}
