/*
 * Serves as the abstract base for objects that read and write their own XML through
 * IXmlSerializable; attribute and child-element values live in two lazily created
 * XmlNodeDictionary instances. ReadXml runs ReadAttributes and then ReadContents, which walks the
 * children by reader depth and hands each child to ReadElement and any text to ReadText. These
 * per-node hooks default to ignoring or skipping, so subclasses decide what is kept. WriteXml goes
 * the other way: it writes each stored attribute, then each stored element, flattening collections
 * into repeated elements and rendering values through WriteObject. Both dictionaries also travel
 * through ISerializable, and derived classes such as XmlCodeContentType add their own data.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;


namespace Fennoza.Xml.Serialization
{
    [Serializable]
    public abstract class XmlObject : ISerializable, IXmlSerializable
    {
        protected XmlObject()
        {
        }

        private const Int32 _attributesInitialSize = 8;
        /// <summary>
        /// Stays null until Attributes is first read, so HasAttributes and serialization can tell
        /// an untouched object apart without allocating.
        /// </summary>
        XmlNodeDictionary _attributes;

        public virtual XmlNodeDictionary Attributes
        {
            get
            {
                EnsureAttributes();
                return this._attributes;
            }
        }

        private void EnsureAttributes()
        {
            if (this._attributes == null)
                this._attributes = new XmlNodeDictionary(_attributesInitialSize);
        }

        /// <summary>
        /// Checks the field, not the property, so asking never allocates.
        /// </summary>
        public virtual bool HasAttributes()
        {
            return this._attributes != null && this._attributes.Count > 0;
        }

        private const Int32 _elementsInitialSize = 16;
        XmlNodeDictionary _elements;

        public virtual XmlNodeDictionary Elements
        {
            get
            {
                EnsureElements();
                return this._elements;
            }
        }

        private void EnsureElements()
        {
            if (this._elements == null)
                this._elements = new XmlNodeDictionary(_elementsInitialSize);
        }

        public virtual bool HasElements()
        {
            return this._elements != null && this._elements.Count > 0;
        }

        /// <summary>
        /// Reaches element values only; attributes are reached through Attributes.
        /// </summary>
        public virtual object this[XmlQualifiedName qName]
        {
            get
            {
                return Elements[qName];
            }
            set
            {
                Elements[qName] = value;
            }
        }

        /// <summary>
        /// Going through Elements allocates the dictionary on the first call, even when the answer
        /// is false.
        /// </summary>
        public virtual bool Contains(XmlQualifiedName qName)
        {
            return Elements.ContainsKey(qName);
        }

        protected XmlException NewXmlException(XmlReader r, string message, Exception innerException)
        {
            // Line and position are added only when the reader exposes IXmlLineInfo; otherwise the
            // exception carries just the message and inner exception.
            IXmlLineInfo lineInfo = r as IXmlLineInfo;
            if (lineInfo == null)
                return new XmlException(message, innerException);

            return new XmlException(message, innerException, lineInfo.LineNumber, lineInfo.LinePosition);
        }

        /// <summary>
        /// ReadXml is virtual and runs here before any derived constructor body. Overrides
        /// therefore see derived fields set only by their initializers.
        /// </summary>
        protected XmlObject(XmlReader reader)
            : this()
        {
            ReadXml(reader);
        }

        protected virtual void ReadAttributes(XmlReader reader)
        {
            // Leaves the reader on the last attribute; MoveToContent in ReadContents takes it back
            // to the owning element.
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    ReadAttribute(reader);
                }
                while (reader.MoveToNextAttribute());
            }
        }

        /// <summary>
        /// The default ignores each attribute; an override reads the attribute the reader is
        /// currently on, for example into Attributes.
        /// </summary>
        protected virtual void ReadAttribute(XmlReader reader)
        {
        }

        protected virtual void ReadContents(XmlReader reader)
        {
            reader.MoveToContent();
            // In the element and end-element paths, a non-empty element returns with the reader on
            // its own end tag, not past it. An empty element is consumed whole by Skip below.
            if (!reader.IsEmptyElement)
            {
                // This is the depth of our own element. Children sit one level deeper, so getting
                // back to this depth or less means we have reached our end tag.
                int stackDepth = reader.Depth;
                // Move to our contents
                while (reader.Read())
                {
                    // Skips whitespace, comments and processing instructions. Only elements, end
                    // tags and text match the switch; CDATA and other content kinds fall through
                    // to the next Read.
                    XmlNodeType nodeType = reader.MoveToContent();
                    switch (nodeType)
                    {
                        case XmlNodeType.Element:
                            { // Parse element content, which we do not know if we can be sure of
                                // Example: for <a><b/><c/></a> with a at depth 0, skipping b lands
                                // on c at depth 1 and the loop goes on; skipping c lands on </a>
                                // at depth 0 and the method returns.
                                do
                                {
                                    ReadElement(reader);
                                    // We are done, when we have ended up with a depth that is too shallow.
                                    // This happens when our elements have ended.
                                    if (stackDepth >= reader.Depth)
                                        return;
                                }
                                while (reader.IsStartElement());
                                // Text after a skipped child is ours, and the outer Read would step past it.
                                if (reader.NodeType == XmlNodeType.Text)
                                    goto case XmlNodeType.Text;
                                break;
                            }
                        case XmlNodeType.EndElement:
                            {
                                // This happens when we have no elements or text nodes and our element has ended.
                                // Exit if we have too shallow a depth
                                if (stackDepth >= reader.Depth)
                                    return;
                                break;
                            }
                        case XmlNodeType.Text:
                            {
                                // We have a text node, so we read out the contents of this node.
                                ReadText(reader);
                                // Text ends the walk: after ReadText, nothing further inside this
                                // element is visited here.
                                return;
                            }
                    }
                }
            }
            else
            {
                reader.Skip();
            }
        }

        protected virtual void ReadElement(XmlReader reader)
        {
            // The default consumes the whole child subtree, so the depth checks in ReadContents
            // see the next sibling or our end tag. An override must likewise leave the reader past
            // the child.
            reader.Skip();
        }

        protected virtual void ReadText(XmlReader reader)
        {
            reader.Skip();
        }

        protected virtual object ReadContentAs(Type type, XmlReader reader)
        {
            // Only CLR object types that implement IXmlSerializable are constructed and left to
            // read themselves from the current element. TypeCode.Object excludes primitives,
            // string, decimal and DateTime. Such a type needs a public parameterless constructor.
            if (Type.GetTypeCode(type) == TypeCode.Object && typeof(IXmlSerializable).IsAssignableFrom(type))
            {
                IXmlSerializable o = (IXmlSerializable)type.GetConstructor(new Type[0]).Invoke(null);
                o.ReadXml(reader);
                return o;
            }
            else
            {
                // Steps from the start tag into its content so the typed read sees the text.
                if (reader.NodeType == XmlNodeType.Element)
                    reader.Read();
                if (type.IsEnum)
                {
                    // Parses case-insensitively, by member name or by numeric text.
                    return Enum.Parse(type, reader.ReadContentAsString(), true);
                }
                else
                {
                    // Converts through XmlReader's typed read, with no namespace resolver.
                    return reader.ReadContentAs(type, null);
                }
            }
        }

        protected virtual void WriteAttributes(XmlWriter writer)
        {
            // Checking HasAttributes first avoids creating the dictionary just to enumerate
            // nothing.
            if (HasAttributes())
            {
                foreach (KeyValuePair<XmlQualifiedName, object> pair in Attributes)
                {
                    WriteAttribute(pair.Key, pair.Value, writer);
                }
            }
        }

        protected virtual void WriteAttribute(XmlQualifiedName name, object value, XmlWriter writer)
        {
            writer.WriteStartAttribute(name.Name, name.Namespace);
            WriteObject(value, writer);
            writer.WriteEndAttribute();
        }

        protected virtual void WriteContents(XmlWriter writer)
        {
            if (HasElements())
            {
                foreach (KeyValuePair<XmlQualifiedName, object> pair in Elements)
                {
                    WriteElement(pair.Key, pair.Value, writer);
                }
            }
        }

        protected virtual void WriteElement(XmlQualifiedName name, object o, XmlWriter writer)
        {
            // A collection that is not IXmlSerializable becomes one element per item under the
            // same name, recursively. For example, name x with List<int>{1, 2} writes
            // <x>1</x><x>2</x>. An IXmlSerializable collection writes itself as a single element.
            if (o is ICollection && !(o is IXmlSerializable))
            {
                IEnumerator enumerator = ((IEnumerable)o).GetEnumerator();
                while (enumerator.MoveNext())
                {
                    WriteElement(name, enumerator.Current, writer);
                }
            }
            else
            {
                writer.WriteStartElement(name.Name, name.Namespace);
                WriteObject(o, writer);
                writer.WriteEndElement();
            }
        }

        protected virtual void WriteObject(object o, XmlWriter writer)
        {
            // A null value writes nothing, leaving an empty element or attribute.
            if (o != null)
            {
                if (o is IXmlSerializable)
                {
                    ((IXmlSerializable)o).WriteXml(writer);
                }
                else
                {
                    Type oType = o.GetType();
                    if (oType.IsEnum)
                    {
                        // Uses the XmlEnum name when one is declared, else the member name. A
                        // combined flags value such as "A, B" has no single field and is written
                        // as that text.
                        string name = o.ToString();
                        FieldInfo field = oType.GetField(name);
                        writer.WriteString(field != null && field.IsDefined(typeof(XmlEnumAttribute), false) ? ((XmlEnumAttribute[])field.GetCustomAttributes(typeof(XmlEnumAttribute), false))[0].Name : name);
                    }
                    else
                    {                        
                        // Other values go through XmlWriter's typed conversion to XML text.
                        writer.WriteValue(o);
                    }
                }
            }
        }

        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        public virtual void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            ReadAttributes(reader);
            ReadContents(reader);
        }

        public virtual void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            // WriteState.Element means the caller has opened our start tag and attributes are
            // still allowed. Attributes must come before content, hence the order below.
            if (writer.WriteState != System.Xml.WriteState.Element)
                throw new System.Runtime.Serialization.SerializationException(string.Format("Invalid write state {0}. WriteState must be Element.", writer.WriteState.ToString()));

            WriteAttributes(writer);
            WriteContents(writer);
        }

        protected XmlObject(SerializationInfo info, StreamingContext context)
        {
            // Either entry may be null if that dictionary was never created before serialization.
            this._attributes = (XmlNodeDictionary)info.GetValue("_attributes", typeof (XmlNodeDictionary));
            this._elements = (XmlNodeDictionary)info.GetValue("_elements", typeof(XmlNodeDictionary));
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Stores the fields, not the properties, so dictionaries that were never created are
            // kept as null instead of being allocated.
            info.AddValue("_attributes", this._attributes);
            info.AddValue("_elements", this._elements);
        }
    }      
}
