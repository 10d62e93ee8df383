/*
 * Reads a Cubie's memory image as a tagged label record and loads the recognized values into
 * annotated fields. Deserialize drops the last 2 bytes of every 32-byte block and checks a 10-byte
 * header. It then walks tag-length-value records. SetFieldValue uses reflection to match each tag
 * against the MemoryField attributes on this class's fields, then stores the decoded value.
 * Formatted and HasFields report what Deserialize has found; MedID, Quantity and BarcodeLabelKeys
 * read the loaded fields.
 */
using System;
using System.IO;
using System.Text;
using System.Reflection;

namespace TordaNia
{
    public class CubieFormatter : System.ComponentModel.ICustomTypeDescriptor
    {
        /// <summary>
        /// Only the first 5 of the 6 header tag bytes are compared with this.
        /// </summary>
        private const string formattedTag = "QBMem";
        private const UInt16 formattedVersion = 1;
        /// <summary>
        /// Counted inside totalSize: 6 tag bytes, 2 version bytes and 2 size bytes.
        /// </summary>
        private const UInt16 headerLength = 10;
        private readonly Cubie cubie;

        /// <summary>
        /// Tags and sizes here drive SetFieldValue; a String field needs a nonzero Size or it
        /// decodes as an empty string.
        /// </summary>
        [MemoryField("IID", TypeCode.String, Size = 15)]
        protected string medID = String.Empty;
        [MemoryField("OID", TypeCode.String, Size = 10)]
        protected string ownerID = String.Empty;
        [MemoryField("CUR", TypeCode.UInt32)]
        protected uint curQty = 0;
        /// <summary>
        /// Neither flag is ever reset, so after one successful Deserialize they stay true even if a
        /// later call fails.
        /// </summary>
        private bool fields = false;
        private bool formatted = false;

        public bool Formatted
        {
            get { return formatted; }
        }

        public bool HasFields
        {
            get { return fields; }
        }

        [System.ComponentModel.Browsable(false)]
        public string BarcodeLabelKeys
        {
            get
            {
                // Width is right-aligned in at least 1 character, ownerID and medID are
                // left-padded to 10 and 15 without truncation, and doubled braces emit literal
                // ones; width 2, owner "AB", med "X" give "^B^U2AB" plus 8 spaces, "X" plus 14
                // spaces, then "0{(}C{)}~".
                return String.Format("^B^U{0,1}{1,-10}{2,-15}0{{(}}C{{)}}~",
                    cubie.Width, ownerID, medID);
            }
        }

        public string MedID
        {
            get { return medID; }
        }

        public uint Quantity
        {
            get { return curQty; }
        }

        public CubieFormatter(Cubie cubie)
        {
            // Keeps only the reference; memory is read when Deserialize runs, so later changes to
            // the cubie's image are seen.
            this.cubie = cubie;
        }

        #region ICustomTypeDescriptor Members

        /// <summary>
        /// Every ICustomTypeDescriptor member in this region returns null.
        /// </summary>
        public System.ComponentModel.TypeConverter GetConverter()
        {
            return null;
        }

        public System.ComponentModel.EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return null;
        }

        System.ComponentModel.EventDescriptorCollection System.ComponentModel.ICustomTypeDescriptor.GetEvents()
        {
            return null;
        }

        public string GetComponentName()
        {
            return null;
        }

        public object GetPropertyOwner(System.ComponentModel.PropertyDescriptor pd)
        {
            return null;
        }

        public System.ComponentModel.AttributeCollection GetAttributes()
        {
            return null;
        }

        public System.ComponentModel.PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            return null;
        }

        System.ComponentModel.PropertyDescriptorCollection System.ComponentModel.ICustomTypeDescriptor.GetProperties()
        {
            return null;
        }

        public object GetEditor(Type editorBaseType)
        {
            return null;
        }

        public System.ComponentModel.PropertyDescriptor GetDefaultProperty()
        {
            return null;
        }

        public System.ComponentModel.EventDescriptor GetDefaultEvent()
        {
            return null;
        }

        public string GetClassName()
        {
            return null;
        }

        #endregion

        /// <summary>
        /// Deserialize Cubie memory into a collection of label keys.  This
        /// function stores QB Tech specific memory formatting into a hash table.
        /// </summary>
        /// <returns>true if memory makes up a valid label.</returns>
        public bool Deserialize()
        {
            // The 2048-byte image becomes 64 blocks of 30 bytes, 1920 in all; BinaryReader reads
            // the header integers little-endian.
            BinaryReader memReader = new BinaryReader(
                new MemoryStream(CompressMemory(cubie.Memory)));
            byte[] memTag = memReader.ReadBytes(6);
            ushort formatTag = memReader.ReadUInt16();
            ushort totalSize = memReader.ReadUInt16();

            if ((System.Text.Encoding.ASCII.GetString(
                memTag, 0, 5) == formattedTag) &&
                (formatTag == formattedVersion))
            {
                formatted = true;
            }
            else
            {
                return false;
            }

            // E.g. totalSize 37 leaves 27 record bytes: an IID record of length 15 uses 19,
            // leaving 8, then a CUR record of length 4 uses 8, ending the loop at 0.
            int len = totalSize - headerLength;
            string tag;
            int fieldLen;
            byte[] field;
            // Get all fields.
            while (len > 0)
            {
                tag = System.Text.Encoding.ASCII.GetString(
                    memReader.ReadBytes(3));
                // ReadByte throws EndOfStreamException if the records run past the 1920 bytes, so
                // totalSize has to describe records that fit.
                fieldLen = memReader.ReadByte();
                len -= 4 + fieldLen;
                // A zero-length record carries no value and is skipped after its 4 header bytes
                // are counted.
                if (fieldLen != 0)
                {
                    field = memReader.ReadBytes(fieldLen);
                    if (SetFieldValue(tag, field))
                    {
                        fields = true;
                    }
                }
            }
            // True only if at least one record matched an annotated field.
            return fields;
        }

        private bool SetFieldValue(string tag, byte[] ba)
        {
            // GetType() is the runtime type, and NonPublic instance fields include the protected
            // annotated ones; only the first MemoryField attribute on each field is used.
            FieldInfo[] fieldInfos = this.GetType().GetFields(
                BindingFlags.Instance | BindingFlags.NonPublic);

            bool ret = false;
            foreach (FieldInfo fieldInfo in fieldInfos)
            {
                object[] memAttributes = fieldInfo.GetCustomAttributes(typeof(MemoryFieldAttribute), false);
                if (memAttributes.Length > 0)
                {
                    MemoryFieldAttribute fieldTag = (MemoryFieldAttribute)memAttributes[0];
                    if (tag == fieldTag.tag)
                    {
                        // Get value stored in memory and format it.
                        object objVal = null;
                        switch (fieldTag.typeCode)
                        {
                            case TypeCode.UInt32:
                                {
                                    // BitConverter reads 4 bytes in the machine's byte order and
                                    // throws ArgumentException if fewer than 4 are present.
                                    objVal = BitConverter.ToUInt32(ba, 0);
                                    break;
                                }
                            case TypeCode.String:
                                {
                                    // Truncates to Size, e.g. a 20-byte IID value keeps its first
                                    // 15 characters.
                                    objVal = Encoding.ASCII.GetString(
                                        ba, 0, Math.Min(ba.Length, fieldTag.Size));
                                    break;
                                }
                        }
                        // For a type code other than UInt32 or String, objVal stays null and null
                        // is stored.
                        fieldInfo.SetValue(this, objVal);
                        ret = true;
                        // Stops at the first field whose tag matches.
                        break;
                    }
                }
            }
            return ret;
        }

        private byte[] CompressMemory(byte[] mem)
        {
            // 32 data bytes are followed by 2 CRC bytes in serial mem.
            // We need to detach the data field.
            int fields = mem.Length/32;
            // Integer division drops a trailing partial block, e.g. 70 bytes give 2 blocks and 60
            // output bytes.
            byte[] compMem = new byte[fields*30];

            for (int i = 0; i < fields; i++)
            {
                Array.Copy(mem, i*32, compMem, i*30, 30);
            }

            return compMem;
        }

        /// <summary>
        /// This class is used to identify fields in the Cubie memory.
        /// </summary>
        [AttributeUsage(AttributeTargets.Field)]
        public class MemoryFieldAttribute : Attribute
        {
            /// <summary>
            /// Defaults to 0 and is set through the Size named argument of the attribute.
            /// </summary>
            public int size = 0;
            public string tag;
            public TypeCode typeCode;

            public MemoryFieldAttribute(string tag, TypeCode typeCode)
            {
                this.tag = tag;
                this.typeCode = typeCode;
            }

            public int Size
            {
                set { size = value; }
                get { return size; }
            }
        }
    }
}
