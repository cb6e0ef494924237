/*
 * Maps enum members to and from their XML text, and wraps a code that is either a member of enum E
 * or any other string. XmlEnum<E> finds fields by reflection, matching either an XmlEnum name or
 * the member name, and accepts E as an enum or a nullable enum. XmlCodeContentType<E> keeps a
 * nullable enum and a string side by side. Setting the text parses it through XmlEnum; setting the
 * enum clears the text so it is rebuilt lazily. It plugs into XmlObject's read/write pipeline as
 * an element's text content, and its equality works on the text form.
 */
using System;
using System.Reflection;
using System.Security.Permissions;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.Serialization;


namespace Fennoza.Xml.Serialization
{
    public static class XmlEnum<E>
    {
        private static readonly Type _xmlEnumAttributeType;

        static XmlEnum()
        {
            _xmlEnumAttributeType = typeof(System.Xml.Serialization.XmlEnumAttribute);
        }

        private static Type GetEnumType()
        {
            Type type = typeof(E);
            // Unwraps Nullable<X> to X so the same lookups serve the nullable use in
            // XmlCodeContentType; E must be an enum or a nullable enum.
            return type.IsEnum ? type : Nullable.GetUnderlyingType(type);
        }

        public static E Parse(string s, E fallback)
        {
            Type type = GetEnumType();

            FieldInfo[] fields = type.GetFields();
            foreach (var field in fields)
            {
                // Skips the special value__ field. Because && binds tighter than ||, a field
                // matches when either its XmlEnum name or its own member name equals s exactly and
                // case-sensitively, and the first match in field order wins.
                if (!field.IsSpecialName && (field.IsDefined(_xmlEnumAttributeType, false) && ((System.Xml.Serialization.XmlEnumAttribute[])field.GetCustomAttributes(_xmlEnumAttributeType, false))[0].Name.Equals(s) || field.Name.Equals(s)))
                    return (E)field.GetValue(null);
            }
            return fallback;
        }

        public static E Parse(string s)
        {
            // For a nullable E the default is null; for a plain enum it is the zero value.
            return Parse(s, default(E));
        }

        public static string ToString(E e)
        {
            Type type = GetEnumType();
            FieldInfo f = type.GetField(e.ToString());
            // Yields the XmlEnum name when one is declared, else the member name. Values with no
            // single named field find no field and give an empty string: a null nullable (whose
            // ToString is empty) or an undefined number such as 5 (whose ToString is "5").
            return f != null ? (f.IsDefined(_xmlEnumAttributeType, false) ? ((System.Xml.Serialization.XmlEnumAttribute[])f.GetCustomAttributes(_xmlEnumAttributeType, false))[0].Name : e.ToString()) : string.Empty;
        }
    }

    /// <summary>
    /// IsStandardValue reports whether the text matched a member of E; unmatched text is kept as it
    /// is.
    /// </summary>
    [Serializable]
    public class XmlCodeContentType<E> : XmlObject, IEquatable<String> where E : struct
    {
        public static implicit operator XmlCodeContentType<E>(string s)
        {
            return new XmlCodeContentType<E>(s);
        }

        public static implicit operator XmlCodeContentType<E>(E e)
        {
            return new XmlCodeContentType<E>(e);
        }

        public XmlCodeContentType(E value)
        {
            this.AsEnum = value;
        }

        public XmlCodeContentType(String name)
        {
            this.AsString = name;
        }

        private Nullable<E> _e;
        public virtual Nullable<E> AsEnum
        {
            get { return this._e;}
            // Clearing _s makes AsString regenerate from the new value on the next read instead of
            // returning stale text.
            set
            {
                this._s = null;
                this._e = value;
            }
        }

        private String _s;

        public virtual String AsString
        {
            get
            {
                // Derived lazily and cached; it is an empty string when _e is null.
                if (this._s == null)
                    this._s = XmlEnum<Nullable<E>>.ToString(this._e);
                return this._s;
            }
            set
            {
                if (String.IsNullOrEmpty(value))
                    throw new ArgumentException("String cannot be null or empty,", "value");
                // Unknown text leaves _e null through the null fallback while _s still keeps it.
                // For example, "X-Custom" gives IsStandardValue false and AsString "X-Custom".
                this._e = XmlEnum<Nullable<E>>.Parse(value, null);
                this._s = value;
            }
        }

        public Boolean IsStandardValue
        {
            get
            {
                return _e.HasValue;
            }
        }

        public bool Equals(string value)
        {
            // Ordinal, case-sensitive comparison of the text form. A value built from an enum
            // member with an XmlEnum name "foo" is therefore not equal to one built from the
            // member name "Foo".
            return AsString.Equals(value);
        }


        #region Constructors

        public XmlCodeContentType(XmlReader reader)
        {
            ReadXml(reader);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reads the element's text and moves past its end tag; attributes are not read. An empty
        /// element yields an empty string, which the AsString setter rejects with
        /// ArgumentException.
        /// </summary>
        public override void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            // Read element content directly.
            this.AsString = reader.ReadElementContentAsString();
        }

        public override void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            // Writes only the text into the element the caller has already opened, with no
            // write-state check and no attributes or child elements.
            writer.WriteString(this.AsString);
        }

        #endregion

        public XmlCodeContentType(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Restores both fields as stored, so text that was never derived stays null and is
            // computed on the first AsString read.
            this._e = (Nullable<E>)info.GetValue("_e", typeof (E));
            this._s = info.GetString("_s");
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_e", this._e);
            info.AddValue("_s", this._s);
            base.GetObjectData(info, context);
        }

        public override bool Equals(object obj)
        {
            XmlCodeContentType<E> other = obj as XmlCodeContentType<E>;
            return other != null && Equals(other.AsString);
        }

        public override int GetHashCode()
        {
            // Hashes the enum value when the text matched a member, otherwise the text itself.
            Nullable<E> e = AsEnum;
            if (e == null)
                return AsString.GetHashCode();
            else
                return AsEnum.Value.GetHashCode();
        }

        public override string ToString()
        {
            return AsString;
        }
    }

}
