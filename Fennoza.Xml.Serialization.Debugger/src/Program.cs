/*
 * Reads an XML file into a MyDocument, changes the scheme name of its document ID, and writes the
 * document to a second file as indented UTF-8.
 */
using System.Text;
using Fennoza.Xml.Serialization;
using Fennoza.Xml.Serialization.Example;
using System.Xml;
using System.Diagnostics;

namespace Fennoza.Xml.Serialization.Debugger
{
    class Program
    {
        static void Main(string[] args)
        {
            // Both paths are resolved against the process working directory.
            var pathIn      = "../../_io/deserializeme.xml";
            var pathOut     = "../../_io/serialized.xml";

            // Whitespace-only nodes are skipped, so the reader does not pass them to MyDocument.
            var readerSettings = new XmlReaderSettings() { IgnoreWhitespace = true };

            MyDocument document = null;
            // The reader is disposed as soon as the constructor returns.
            using (var reader = XmlReader.Create(pathIn, readerSettings))
                document = new MyDocument(reader);

            document.DocumentID.SchemeName = "A new scheme name";

            var writerSettings = new XmlWriterSettings()
            {
                Encoding = Encoding.UTF8,
                Indent = true,
            };

            // Disposing the writer flushes the buffered output to the file.
            using (var writer = XmlWriter.Create(pathOut, writerSettings))
                document.WriteXml(writer);

        }
    }
}
