/*
 * Converts objects to and from XML strings with XmlSerializer, building a serializer for the
 * requested type on each call. Serialize returns an empty string for null input and logs and
 * rethrows failures; Deserialize logs failures and returns the type's default, which is null for
 * ApplicationOptions.
 */
namespace SelsaRen.Monitor.Wpf.Options
{
    internal class OptionsSerializer
    {
        public static string Serialize<T>(T value)
        {
            try
            {
                if (value == null)
                {
                    return string.Empty;
                }

                System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
                System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
                settings.Encoding = new System.Text.UnicodeEncoding(false, false); // no BOM in a .NET string
                settings.Indent = false;
                settings.OmitXmlDeclaration = false;

                using (System.IO.StringWriter textWriter = new System.IO.StringWriter())
                {
                    // The inner using must end before ToString, because disposing the XmlWriter
                    // flushes its buffered output into the StringWriter; reading earlier could
                    // return truncated text.
                    using (System.Xml.XmlWriter xmlWriter = System.Xml.XmlWriter.Create(textWriter, settings))
                    {
                        xmlSerializer.Serialize(xmlWriter, value);
                    }
                    return textWriter.ToString()
                           ;
                }
            }
            catch (System.Exception ex)
            {
                SelsaRen.Common.Logging.Logger.Error("Serialize", new object[] { ex });
                // The rethrow keeps the original stack trace; ApplicationOptions.Save catches the
                // exception and logs it a second time.
                throw;
            }
        }

        public static T Deserialize<T>(string xml)
        {
            try
            {
                System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
                System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
                // No settings need modifying here

                using (System.IO.StringReader textReader = new System.IO.StringReader(xml))
                {
                    using (System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(textReader, settings))
                    {
                        // The XML root must match T's XmlRoot name, such as EvvoNo for
                        // ApplicationOptions, or deserialization fails and reaches the catch
                        // below.
                        return (T)xmlSerializer.Deserialize(xmlReader);
                    }
                }
            }
            catch (System.Exception ex)
            {
                SelsaRen.Common.Logging.Logger.Error("Deserialize", new object[] { ex });
                return default(T);
            }
        }
    }
}
