/*
 * Maps an XML document holding one identifier element to C# objects for both XML and runtime
 * serialization. MyDocument is the root element, and its ReadElement builds a MyIdentifierType
 * from the reader when it meets DocumentID in the XmlNs namespace, then stores it in the base
 * class's Elements collection. MyIdentifierType keeps the identifier text in a private field and
 * its scheme metadata in the base class's Attributes collection, keyed by the static qualified
 * names. Both types override hooks that the XmlObject base calls while reading and writing, and
 * each has a SerializationInfo constructor.
 */
namespace Fennoza.Xml.Serialization.Example
{
    /// <summary>
    /// The debugger shows only ID, so two instances with different scheme attributes look the same
    /// while debugging.
    /// </summary>
    [global::System.Serializable()]
    [global::System.Diagnostics.DebuggerDisplay("{ID}")]
    public class MyIdentifierType: global::Fennoza.Xml.Serialization.XmlObject, global::System.IEquatable<MyIdentifierType>, global::System.IEquatable<global::System.String>
    {
        /// <summary>
        /// Each attribute name has an empty namespace, so these keys match unqualified attributes
        /// such as schemeID="x" on the element.
        /// </summary>
        public static readonly global::System.Xml.XmlQualifiedName SchemeIDName = new global::System.Xml.XmlQualifiedName("schemeID", string.Empty);

        public virtual global::System.String SchemeID
        {
            get
            {
                // Returns the value stored under SchemeIDName in Attributes, with null passed as
                // the fallback. The other scheme properties below follow the same pattern with
                // their own keys.
                return Attributes.Unbox<global::System.String>(SchemeIDName, default(global::System.String));
            }
            set
            {
                Attributes[SchemeIDName] = value;
            }
        }

        public static readonly global::System.Xml.XmlQualifiedName SchemeNameName = new global::System.Xml.XmlQualifiedName("schemeName", string.Empty);

        public virtual global::System.String SchemeName
        {
            get
            {
                return Attributes.Unbox<global::System.String>(SchemeNameName, default(global::System.String));
            }
            set
            {
                Attributes[SchemeNameName] = value;
            }
        }

        public static readonly global::System.Xml.XmlQualifiedName SchemeAgencyIDName = new global::System.Xml.XmlQualifiedName("schemeAgencyID", string.Empty);

        public virtual global::System.String SchemeAgencyID
        {
            get
            {
                return Attributes.Unbox<global::System.String>(SchemeAgencyIDName, default(global::System.String));
            }
            set
            {
                Attributes[SchemeAgencyIDName] = value;
            }
        }

        public static readonly global::System.Xml.XmlQualifiedName SchemeAgencyNameName = new global::System.Xml.XmlQualifiedName("schemeAgencyName", string.Empty);

        public virtual global::System.String SchemeAgencyName
        {
            get
            {
                return Attributes.Unbox<global::System.String>(SchemeAgencyNameName, default(global::System.String));
            }
            set
            {
                Attributes[SchemeAgencyNameName] = value;
            }
        }

        public static readonly global::System.Xml.XmlQualifiedName SchemeVersionIDName = new global::System.Xml.XmlQualifiedName("schemeVersionID", string.Empty);

        public virtual global::System.String SchemeVersionID
        {
            get
            {
                return Attributes.Unbox<global::System.String>(SchemeVersionIDName, default(global::System.String));
            }
            set
            {
                Attributes[SchemeVersionIDName] = value;
            }
        }

        public static readonly global::System.Xml.XmlQualifiedName SchemeDataURIName = new global::System.Xml.XmlQualifiedName("schemeDataURI", string.Empty);

        public virtual global::System.String SchemeDataURI
        {
            get
            {
                return Attributes.Unbox<global::System.String>(SchemeDataURIName, default(global::System.String));
            }
            set
            {
                Attributes[SchemeDataURIName] = value;
            }
        }

        public static readonly global::System.Xml.XmlQualifiedName SchemeURIName = new global::System.Xml.XmlQualifiedName("schemeURI", string.Empty);

        public virtual global::System.String SchemeURI
        {
            get
            {
                return Attributes.Unbox<global::System.String>(SchemeURIName, default(global::System.String));
            }
            set
            {
                Attributes[SchemeURIName] = value;
            }
        }

        /// <summary>
        /// The identifier lives in a plain field, not in Attributes, so binary serialization saves
        /// it separately as "_id".
        /// </summary>
        private string _id = null;

        public virtual string ID
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        /// <summary>
        /// A null id is allowed; WriteContents then writes no text and GetHashCode returns 0.
        /// </summary>
        public MyIdentifierType(string id)
        {
            ID = id;
        }

        /// <summary>
        /// Only ID is compared, so two identifiers with the same text but different scheme
        /// attributes are equal.
        /// </summary>
        public bool Equals(MyIdentifierType other)
        {
            return (other == null) ? false : string.Equals(other.ID, ID);
        }

        /// <summary>
        /// string.Equals treats two nulls as equal, so an instance whose ID is null equals a null
        /// string.
        /// </summary>
        public bool Equals(string id)
        {
            return string.Equals(ID, id);
        }

        #region Serialization

        public MyIdentifierType(global::System.Xml.XmlReader reader)
            : base(reader)
        {
        }

        protected override void ReadAttribute(global::System.Xml.XmlReader reader)
        {
            // An attribute is accepted when it has no namespace or the document namespace. For
            // example, schemeID in any other namespace misses the switch and falls through to
            // base.ReadAttribute.
            if (reader.NamespaceURI.Length == 0 || reader.NamespaceURI.Equals(MyDocument.XmlNs))
            {
                switch (reader.LocalName)
                {
                    case "schemeID":
                    {
                        // Each matched case returns at once, so a recognised attribute never
                        // reaches base.ReadAttribute.
                        SchemeID = reader.ReadContentAsString();
                        return;
                    }
                    case "schemeName":
                    {
                        SchemeName = reader.ReadContentAsString();
                        return;
                    }
                    case "schemeAgencyID":
                    {
                        SchemeAgencyID = reader.ReadContentAsString();
                        return;
                    }
                    case "schemeAgencyName":
                    {
                        SchemeAgencyName = reader.ReadContentAsString();
                        return;
                    }
                    case "schemeVersionID":
                    {
                        SchemeVersionID = reader.ReadContentAsString();
                        return;
                    }
                    case "schemeDataURI":
                    {
                        SchemeDataURI = reader.ReadContentAsString();
                        return;
                    }
                    case "schemeURI":
                    {
                        SchemeURI = reader.ReadContentAsString();
                        return;
                    }
                }
            }
            base.ReadAttribute(reader);
        }

        protected override void ReadText(global::System.Xml.XmlReader reader)
        {
            // The element's text content becomes ID. An empty element such as <DocumentID/> never
            // calls this hook unless the base does, and in that case ID keeps its previous value.
            ID = reader.ReadContentAsString();
        }

        protected override void WriteContents(global::System.Xml.XmlWriter writer)
        {
            // A null ID writes no text node, so the element is written with attributes only.
            if (ID != null)
            {
                writer.WriteString(ID);
            }
        }

        public MyIdentifierType(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            // The key "_id" must match the one used in GetObjectData, or reading an instance back
            // fails to find the value.
            _id = info.GetString("_id");
        }

        [global::System.Security.Permissions.SecurityPermission(global::System.Security.Permissions.SecurityAction.LinkDemand, Flags = global::System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context)
        {
            // The identifier is added before the base call. The base then adds its own state to
            // the same SerializationInfo.
            info.AddValue("_id", _id);
            base.GetObjectData(info, context);
        }

        #endregion

        #region Overrides
    
        /// <summary>
        /// A string argument gives null through the as-cast, so Equals(object) returns false for
        /// strings even when Equals(string) would return true.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as MyIdentifierType);
        }
    
        public override int GetHashCode()
        {
            // The hash uses only ID, which keeps it consistent with Equals. A null ID hashes to 0.
            return ID == null ? 0 : ID.GetHashCode();
        }

        public override string ToString()
        {
            // Returns ID unchanged, so ToString can return null.
            return ID;
        }

        #endregion
    }

    [global::System.Serializable()]
    public sealed class MyDocument: global::Fennoza.Xml.Serialization.XmlObject
    {
        /// <summary>
        /// MyIdentifierType also accepts attributes in this namespace, so changing it affects how
        /// both types read their input.
        /// </summary>
        public const string XmlNs = @"http://tempuri.org/fennoza_xmlobject/example";

        public MyDocument()
        {
        }
    
        public static readonly global::System.Xml.XmlQualifiedName DocumentIDName = new global::System.Xml.XmlQualifiedName(@"DocumentID", XmlNs);

        public MyIdentifierType DocumentID
        {
            get
            {
                // DocumentID is read from Elements under DocumentIDName. When no such element was
                // read or set, null is returned as the fallback.
                return Elements.Unbox<MyIdentifierType>(DocumentIDName, default(MyIdentifierType));
            }
            set
            {
                Elements[DocumentIDName] = value;
            }
        }

        #region Serialization

        public MyDocument(global::System.Xml.XmlReader reader)
            : base(reader)
        {
        }

        protected override void ReadElement(global::System.Xml.XmlReader reader)
        {
            // Unlike attribute reading, an element with no namespace is not matched here and goes
            // to base.ReadElement.
            if (reader.NamespaceURI.Equals(XmlNs))
            {
                switch (reader.LocalName)
                {
                    case "DocumentID":
                    {
                        // The new identifier reads its attributes and text from the current reader
                        // position through its XmlReader constructor.
                        DocumentID = new MyIdentifierType(reader);
                        return;
                    }
                }
            }
            base.ReadElement(reader);
        }

        public override void WriteXml(global::System.Xml.XmlWriter writer)
        {
            // The null check runs before anything is written, so a null writer leaves no partial
            // output.
            if (writer == null) throw new global::System.ArgumentNullException("writer");
          
            // The root element is opened here with XmlNs as its namespace. base.WriteXml is then
            // called with this element still open.
            writer.WriteStartElement(@"MyDocument", XmlNs);

            base.WriteXml(writer);
        }

        public MyDocument(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        
        #endregion
    }
}
