/*
 * Exercises the XML serialization base types through xUnit facts. Sample subclasses XmlObject and
 * logs each attribute, element and text callback, so tests can check the order in which reading
 * hands nodes over. Reader builds readers that start on the root element, Write renders an object,
 * optionally opening a root element first, and RoundTrip pushes a value through BinaryFormatter
 * and back. Other facts cover the example document types, XmlNodeDictionary keys and removal,
 * XmlEnum names, XmlCodeContentType, and a run of the separate debugger executable whose output
 * file is checked.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Fennoza.Xml.Serialization;
using Fennoza.Xml.Serialization.Example;
using Xunit;

namespace Fennoza.Xml.Serialization.Tests
{
    /// <summary>
    /// Red carries an XmlEnum name, so its XML form is "red", while Blue keeps its member name; the
    /// enum, parsing and writing tests rely on this difference.
    /// </summary>
    public enum Colour
    {
        [XmlEnum("red")] Red,
        Blue,
    }

    /// <summary>
    /// A subclass as callers write one: it logs what it is handed and keeps "a" attributes,
    /// "item" elements (nested as Sample) and its text.
    /// </summary>
    public class Sample : XmlObject
    {
        public readonly List<string> Log = new List<string>();
        public string Text;

        public Sample() { }

        /// <summary>
        /// The read tests expect this to consume the element under the reader and call the
        /// overrides below. It should stop on that element's end tag, or move past it when the
        /// element is empty.
        /// </summary>
        public Sample(XmlReader reader) : base(reader) { }

        protected override void ReadAttribute(XmlReader reader)
        {
            Log.Add("@" + reader.LocalName);
            // The key uses an empty namespace, so lookups must use Attributes["a", ""].
            if (reader.LocalName == "a")
                Attributes[new XmlQualifiedName("a", "")] = reader.ReadContentAsString();
            else
                base.ReadAttribute(reader);
        }

        protected override void ReadElement(XmlReader reader)
        {
            Log.Add("<" + reader.LocalName);
            // An item child is read recursively as another Sample, so its attributes, item
            // children and text land in that nested instance rather than in this one.
            if (reader.LocalName == "item")
                Elements[new XmlQualifiedName("item", "")] = new Sample(reader);
            else
                base.ReadElement(reader);
        }

        protected override void ReadText(XmlReader reader)
        {
            Log.Add("text");
            Text = reader.ReadContentAsString();
        }

        /// <summary>
        /// Exposes the protected ReadContentAs so tests can call it on a fresh Sample with any
        /// positioned reader.
        /// </summary>
        public object ContentAs(Type type, XmlReader reader)
        {
            return ReadContentAs(type, reader);
        }
    }

    public class JobTests
    {
        static XmlReader Reader(string xml)
        {
            // Ignoring whitespace keeps indentation out of the node stream, and MoveToContent
            // places the reader on the root element before the caller reads.
            XmlReader reader = XmlReader.Create(new StringReader(xml), new XmlReaderSettings { IgnoreWhitespace = true });
            reader.MoveToContent();
            return reader;
        }

        static string Write(XmlObject o, string root)
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                // With a null root the object writes its own start element, as MyDocument does;
                // Sample needs one opened for it. Disposing the writer closes that element, which
                // is why no WriteEndElement appears.
                if (root != null)
                    writer.WriteStartElement(root);
                o.WriteXml(writer);
            }
            return sb.ToString();
        }

        static T RoundTrip<T>(T o)
        {
            // The stream is rewound to position zero between the two calls; otherwise Deserialize
            // would start reading at the end.
            BinaryFormatter formatter = new BinaryFormatter();
            using (MemoryStream stream = new MemoryStream())
            {
                formatter.Serialize(stream, o);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }

        [Fact]
        public void DebuggerRewritesTheDocumentWithTheNewSchemeName()
        {
            // Four levels up from the test output reaches the folder that holds the debugger
            // project.
            string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
            string output = Path.Combine(root, "Fennoza.Xml.Serialization.Debugger/bin/Debug");
            string written = Path.Combine(root, "Fennoza.Xml.Serialization.Debugger/_io/serialized.xml");
            // Removing the previous output first means the file read below must come from this
            // run. File.Delete does not throw when the file is absent.
            File.Delete(written);

            // The debugger runs directly, without the shell, from its build output folder, and the
            // test waits for it to finish.
            ProcessStartInfo start = new ProcessStartInfo("mono", "Fennoza.Xml.Serialization.Debugger.exe") { WorkingDirectory = output, UseShellExecute = false };
            using (Process process = Process.Start(start))
            {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }

            string text = File.ReadAllText(written, Encoding.UTF8);
            Assert.Contains("encoding=\"utf-8\"", text);
            // A newline followed by a two-space indent before DocumentID shows the output is
            // indented.
            Assert.Contains("\n  <DocumentID", text);
            XNamespace ns = MyDocument.XmlNs;
            // DocumentID must be looked up in the document's namespace; a bare name would not
            // match.
            XElement id = XDocument.Parse(text).Root.Element(ns + "DocumentID");
            // The run is expected to change only schemeName, keeping schemeID and the element
            // text.
            Assert.Equal("A new scheme name", (string)id.Attribute("schemeName"));
            Assert.Equal("ISBN", (string)id.Attribute("schemeID"));
            Assert.Equal("978-0-00-000000-2", id.Value);
        }

        [Fact]
        public void ExampleTypesReadAndWriteADocument()
        {
            // The input holds decoys: a DocumentID nested in an unknown element, a schemeName
            // attribute in another namespace, and a DocumentID in urn:other. Only the direct child
            // in MyDocument.XmlNs and its unqualified attributes should be read.
            MyDocument document = new MyDocument(Reader(
                "<MyDocument xmlns='" + MyDocument.XmlNs + "' xmlns:o='urn:other'>" +
                "<Unknown><DocumentID>nested</DocumentID></Unknown>" +
                "<DocumentID schemeID='S' schemeAgencyID='A' o:schemeName='foreign'>42</DocumentID>" +
                "<o:DocumentID>other</o:DocumentID></MyDocument>"));

            Assert.Equal("42", document.DocumentID.ID);
            Assert.Equal("S", document.DocumentID.SchemeID);
            Assert.Equal("A", document.DocumentID.SchemeAgencyID);
            Assert.Null(document.DocumentID.SchemeName);

            // Writing emits only what was recognised. The unknown element, the foreign attribute,
            // the other-namespace element and the o prefix declaration are all absent.
            Assert.Equal("<MyDocument xmlns=\"" + MyDocument.XmlNs + "\"><DocumentID schemeID=\"S\" schemeAgencyID=\"A\">42</DocumentID></MyDocument>", Write(document, null));

            MyIdentifierType other = new MyIdentifierType("42") { SchemeID = "T" };
            // Equality goes by ID alone: a different SchemeID still compares equal, and a string
            // "42" equals the typed value, yet the same string passed as object does not.
            Assert.True(document.DocumentID.Equals(other));
            Assert.True(document.DocumentID.Equals("42"));
            Assert.Equal(other.GetHashCode(), document.DocumentID.GetHashCode());
            Assert.False(other.Equals(new MyIdentifierType("43")));
            Assert.False(other.Equals((object)"42"));
        }

        [Fact]
        public void ReadingHandsOnAttributesThenContentsAndStopsOnItsEndTag()
        {
            XmlReader reader = Reader("<r><s a='1' b='2'><x><item/></x><item a='3'><item>deep</item></item><!--c--></s><next/></r>");
            // Read moves from r onto s, so the Sample reads s rather than the root.
            reader.Read();
            Sample sample = new Sample(reader);

            // Only s's direct children are logged, attributes first. The item inside x and the
            // comment produce no entries, since x goes to the base handler.
            Assert.Equal(new[] { "@a", "@b", "<x", "<item" }, sample.Log);
            Assert.Equal("1", sample.Attributes["a", ""]);
            Sample item = (Sample)sample.Elements["item", ""];
            Assert.Equal("3", item.Attributes["a", ""]);
            Assert.Equal("deep", ((Sample)item.Elements["item", ""]).Text);
            // The reader is left on s's end tag, not on the following next element.
            Assert.Equal(XmlNodeType.EndElement, reader.NodeType);
            Assert.Equal("s", reader.LocalName);
        }

        [Fact]
        public void ReadingAnEmptyElementMovesPastIt()
        {
            XmlReader reader = Reader("<r><s a='1'/><next/></r>");
            reader.Read();
            Sample sample = new Sample(reader);

            Assert.Equal(new[] { "@a" }, sample.Log);
            // Unlike the previous case, an empty element leaves the reader on the next sibling.
            Assert.Equal("next", reader.LocalName);
        }

        [Fact]
        public void WritingPutsAttributesThenElements()
        {
            Sample sample = new Sample();
            sample.Attributes["n", ""] = 5;
            sample.Attributes["c", ""] = Colour.Red;
            sample.Elements["list", ""] = new List<object> { 1, new List<string> { "x", "y" } };
            Sample inner = new Sample();
            inner.Attributes["b", ""] = true;
            sample.Elements["inner", ""] = inner;
            sample.Elements["none", ""] = null;
            sample.Elements["blue", ""] = Colour.Blue;
            sample.Elements["five", ""] = (Colour)5;

            // Attributes come before elements. A list becomes one element per item, with the inner
            // list flattened into the same name. Null becomes an empty element, Red is written by
            // its XML name, and the undefined value 5 is written as its number.
            Assert.Equal("<s n=\"5\" c=\"red\"><list>1</list><list>x</list><list>y</list><inner b=\"true\" /><none /><blue>Blue</blue><five>5</five></s>", Write(sample, "s"));
        }

        [Fact]
        public void WritingAndReadingRefuseABadWriterOrNull()
        {
            Sample sample = new Sample();
            StringBuilder sb = new StringBuilder();
            // No start element is open on this writer, and WriteXml is expected to raise
            // SerializationException, unlike Write, which opens one first.
            using (XmlWriter writer = XmlWriter.Create(sb))
                Assert.Throws<SerializationException>(() => sample.WriteXml(writer));
            Assert.Throws<ArgumentNullException>(() => sample.WriteXml(null));
            Assert.Throws<ArgumentNullException>(() => sample.ReadXml(null));
        }

        [Fact]
        public void ReadContentAsReadsSimpleTypesEnumsAndSerializables()
        {
            Sample sample = new Sample();
            Assert.Equal(12, sample.ContentAs(typeof(int), Reader("<v>12</v>")));
            // Enum text matches case-insensitively here: "bLuE" gives Blue.
            Assert.Equal(Colour.Blue, sample.ContentAs(typeof(Colour), Reader("<v>bLuE</v>")));

            XmlReader attribute = Reader("<v when='2.5'/>");
            // Content can be read from an attribute as well as from element text.
            attribute.MoveToFirstAttribute();
            Assert.Equal(2.5, sample.ContentAs(typeof(double), attribute));

            // The root is named d, not MyDocument, and the read still succeeds, so the element's
            // own name is not required to match.
            MyDocument document = (MyDocument)sample.ContentAs(typeof(MyDocument), Reader("<d xmlns='" + MyDocument.XmlNs + "'><DocumentID>7</DocumentID></d>"));
            Assert.Equal("7", document.DocumentID.ID);
            Assert.ThrowsAny<Exception>(() => sample.ContentAs(typeof(MyIdentifierType), Reader("<v>1</v>")));
        }

        [Fact]
        public void NodeDictionaryKeysByNameAndNamespace()
        {
            XmlNodeDictionary d = new XmlNodeDictionary();
            d.Add("id", "urn:a", 1);
            // The same local name in two namespaces gives two keys, and a null value is stored
            // like any other.
            d.Add("id", "urn:b", null);

            Assert.Equal(2, d.Count);
            // Unbox returns the stored value, or the fallback when the key is missing (9 for
            // urn:c); a stored null comes back as null, not as the fallback.
            Assert.Equal(1, d.Unbox<int>("id", "urn:a", 9));
            Assert.Equal(9, d.Unbox<int>("id", "urn:c", 9));
            Assert.Null(d.Unbox<string>("id", "urn:b", "fallback"));
            Assert.Throws<ArgumentException>(() => d.Add("id", "urn:a", 2));
            Assert.Throws<KeyNotFoundException>(() => d["id", ""]);
        }

        [Fact]
        public void NodeDictionaryRemovesAPairOnlyWithTheSameValueInstance()
        {
            XmlNodeDictionary d = new XmlNodeDictionary();
            XmlQualifiedName key = new XmlQualifiedName("k", "");
            // The value is boxed once here. The 1 in the first two pairs is boxed separately, so
            // pair Contains and Remove match values by instance, not by Equals.
            object value = 1;
            d[key] = value;
            ICollection<KeyValuePair<XmlQualifiedName, object>> pairs = d;

            Assert.False(pairs.Contains(new KeyValuePair<XmlQualifiedName, object>(key, 1)));
            Assert.False(pairs.Remove(new KeyValuePair<XmlQualifiedName, object>(key, 1)));
            Assert.True(pairs.Contains(new KeyValuePair<XmlQualifiedName, object>(key, value)));
            Assert.True(pairs.Remove(new KeyValuePair<XmlQualifiedName, object>(key, value)));
            Assert.False(d.ContainsKey(key));
        }

        [Fact]
        public void XmlEnumParsesAndNamesMembers()
        {
            Assert.Equal(Colour.Red, XmlEnum<Colour>.Parse("red"));
            Assert.Equal(Colour.Red, XmlEnum<Colour>.Parse("Red"));
            Assert.Equal(Colour.Red, XmlEnum<Colour>.Parse("RED", Colour.Red));
            Assert.Equal(Colour.Blue, XmlEnum<Colour>.Parse("blue", Colour.Blue));
            Assert.Null(XmlEnum<Colour?>.Parse("blue"));
            Assert.Equal(Colour.Blue, XmlEnum<Colour?>.Parse("Blue"));
            Assert.Equal("red", XmlEnum<Colour>.ToString(Colour.Red));
            Assert.Equal("Blue", XmlEnum<Colour?>.ToString(Colour.Blue));
            // A null nullable value is written as an empty string.
            Assert.Equal("", XmlEnum<Colour?>.ToString(null));
        }

        [Fact]
        public void CodeContentTypeHoldsAnEnumOrFreeText()
        {
            // Implicit conversions build the type from an enum value or from a string. "Blue"
            // matches a member name and becomes a standard value; "purple" stays free text.
            XmlCodeContentType<Colour> standard = Colour.Red;
            XmlCodeContentType<Colour> free = "purple";
            XmlCodeContentType<Colour> named = "Blue";

            Assert.True(standard.IsStandardValue);
            Assert.Equal("red", standard.AsString);
            Assert.False(free.IsStandardValue);
            Assert.Null(free.AsEnum);
            Assert.Equal(Colour.Blue, named.AsEnum);
            Assert.True(standard.Equals((object)new XmlCodeContentType<Colour>("red")));
            // "blue" matches no name, so it stays free text and differs from the Blue value.
            Assert.False(named.Equals((object)new XmlCodeContentType<Colour>("blue")));
            Assert.Throws<ArgumentException>(() => new XmlCodeContentType<Colour>(""));
        }

        [Fact]
        public void CodeContentTypeReadsElementTextAndWritesText()
        {
            // The element's text is read and its attribute is ignored; an empty element is
            // rejected.
            XmlCodeContentType<Colour> code = new XmlCodeContentType<Colour>(Reader("<c a='x'>red</c>"));
            Assert.Equal(Colour.Red, code.AsEnum);
            Assert.Throws<ArgumentException>(() => new XmlCodeContentType<Colour>(Reader("<c></c>")));

            Sample sample = new Sample();
            sample.Attributes["code", ""] = code;
            sample.Elements["code", ""] = new XmlCodeContentType<Colour>("purple");
            // The same type is written as an attribute value or as element text.
            Assert.Equal("<s code=\"red\"><code>purple</code></s>", Write(sample, "s"));
        }

        [Fact]
        public void BinarySerializationRoundTripsStores()
        {
            MyDocument document = new MyDocument { DocumentID = new MyIdentifierType("42") { SchemeName = "N" } };
            MyDocument copy = RoundTrip(document);
            Assert.Equal("42", copy.DocumentID.ID);
            Assert.Equal("N", copy.DocumentID.SchemeName);

            XmlNodeDictionary d = new XmlNodeDictionary();
            d.Add("k", "urn:a", "v");
            Assert.Equal("v", RoundTrip(d)["k", "urn:a"]);

            // Both the enum form and the free-text form survive binary serialization.
            XmlCodeContentType<Colour> standard = RoundTrip<XmlCodeContentType<Colour>>(Colour.Blue);
            Assert.Equal(Colour.Blue, standard.AsEnum);
            XmlCodeContentType<Colour> free = RoundTrip<XmlCodeContentType<Colour>>("purple");
            Assert.False(free.IsStandardValue);
            Assert.Equal("purple", free.AsString);
        }
    }
}
