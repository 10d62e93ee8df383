/*
 * Converts between a descriptor object's tagged fields and a byte image. The image is a header (an
 * ASCII format tag with one trailing zero byte, a version and the total length) followed by one
 * record per field: a 3-byte tag, a length byte and the value bytes. MemoryFormatDescriptor
 * reflects over its subclass to build one MemoryFieldDescriptor per field carrying a
 * MemoryFieldAttribute. MemoryFormatter walks that same collection to write records in Serialize
 * and to match tags back to fields in Deserialize. With EnableCRC set, the image is stored in
 * 32-byte blocks of 30 data bytes plus 2 check bytes, added on write and stripped before read.
 */
using System;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Text;
using System.Runtime.InteropServices;

using PyxiSimLib;

namespace TordaNia
{
	/// <summary>
	/// Holds one descriptor and reads or writes its fields; Formatted reflects only the most recent
	/// Deserialize call.
	/// </summary>
	public class MemoryFormatter
	{
		MemoryFormatDescriptor mfd;
		/// <summary>
		/// The descriptor's own collection, so its order is the record order Serialize writes.
		/// </summary>
		PropertyDescriptorCollection pdc;
		bool formatted;
		/// <summary>
		/// Set when at least one record in the last Deserialize matched a field; it is that call's
		/// return value.
		/// </summary>
		bool fields;

		/// <summary>
		/// Header size Deserialize expects: 6 tag bytes, 2 version bytes and 2 length bytes. It
		/// therefore fits only a 5-character FormatTag, because Serialize writes the tag plus one
		/// extra byte.
		/// </summary>
		const ushort headerLength = 10;
		/// <summary>
		/// With EnableCRC on, the last 2 bytes of each block hold the check value, leaving 30 for
		/// data.
		/// </summary>
		const int blocksize = 32;

		/// <summary>
		/// Must match between the Serialize and the Deserialize of one image, since one inserts
		/// check bytes and the other removes them.
		/// </summary>
		public bool EnableCRC = false;
		
		public MemoryFormatter(MemoryFormatDescriptor mfd)
		{
			this.mfd = mfd;
			pdc = mfd.GetProperties(null);
		}

		public bool Formatted
		{
			get { return formatted; }
		}
		
		/// <summary>
		/// Returns false when the header tag or version differs, leaving fields untouched;
		/// otherwise it returns true only if some record's tag matched a field. Unknown tags are
		/// skipped, and fields with no record keep their current values.
		/// </summary>
		public bool Deserialize(byte[] memory)
		{
			if (EnableCRC)
			{
				// Removes the check bytes so the reader sees the contiguous data Serialize
				// produced.
				memory = CompressMemory(memory);
			}
			BinaryReader br = new BinaryReader(new MemoryStream(memory));

			byte[] ba = br.ReadBytes(headerLength - sizeof(ushort) - sizeof(ushort));
			ushort version = br.ReadUInt16();
			ushort bytes = br.ReadUInt16();
			// Compares only the first 5 tag bytes, skipping the zero byte Serialize appends after
			// the tag.
			if (Encoding.ASCII.GetString(ba, 0, headerLength - sizeof(ushort) - sizeof(ushort) - 1) == mfd.FormatTag && version == mfd.FormatVersion)
			{
				formatted = true;
			}
			else
			{
				formatted = false;
				return false;
			}

			// The stored length includes the header, so it is subtracted first; a stored 361
			// leaves 351 bytes of records.
			int bytesRemaining = bytes - headerLength;
			fields = false;

			while (bytesRemaining > 0)
			{
				string tag = Encoding.ASCII.GetString(br.ReadBytes(3));
				byte length = br.ReadByte();

				// Each record costs 4 bytes of overhead (3 tag bytes and 1 length byte) plus its
				// value, so an int record takes 8.
				bytesRemaining -= sizeof(uint)/sizeof(byte) + length;
				// Zero-length records, such as empty strings, carry no value and leave the field
				// unchanged.
				if (length == 0)
				{
					continue;
				}
				byte[] fieldValue = br.ReadBytes(length);

				if (SetFieldValue(tag, fieldValue))
				{
					fields = true;
				}
			}

			return fields;
		}
		
		/// <summary>
		/// Builds the image in a MemoryStream, patches the total length into the header and copies
		/// the result into memory, which must hold the whole image. With formatOnly set, only the
		/// header is written, giving a stored length of 10 for a 5-character tag.
		/// </summary>
		public void Serialize(byte[] memory, bool formatOnly)
		{
			MemoryStream ms = new MemoryStream();
			// Presizing makes GetBuffer return at least memory.Length bytes, which CRCMemory
			// divides into blocks.
			ms.Capacity = memory.Length;
			BinaryWriter bw = new BinaryWriter(ms);
			
			// One byte longer than the tag; the extra byte stays zero and is the byte Deserialize
			// skips.
			byte[] fullFormatTag = new byte[mfd.FormatTag.Length + sizeof(byte)];
			Encoding.ASCII.GetBytes(mfd.FormatTag, 0, mfd.FormatTag.Length, fullFormatTag, 0);
			bw.Write(fullFormatTag);
			bw.Write(mfd.FormatVersion);
			// Placeholder for the total length, overwritten once all records are written.
			bw.Write((ushort)0);
			if (!formatOnly)
			{
				foreach (MemoryFieldDescriptor mfdi in pdc)
				{
					MemoryFieldAttribute mfa = mfdi.MemoryFieldAttribute;
					FieldInfo fi = mfdi.FieldInfo;
					byte[] val = null;
					object fieldVal = fi.GetValue(mfd);
					switch (Type.GetTypeCode(fi.FieldType))
					{
						case TypeCode.Int32:
							val = BitConverter.GetBytes((int)fieldVal);
							break;
						case TypeCode.Int16:
							val = BitConverter.GetBytes((short)fieldVal);
							break;
						case TypeCode.UInt32:
							val = BitConverter.GetBytes((uint)fieldVal);
							break;
						case TypeCode.UInt16:
							val = BitConverter.GetBytes((ushort)fieldVal);
							break;
						case TypeCode.DateTime:
							// Stored as seconds since 1970-01-01 UTC, rounded, in 4 bytes;
							// 1970-01-02 00:00 UTC becomes 86400.
							DateTime utcFieldVal = ((DateTime)fieldVal).ToUniversalTime();
							DateTime utcEpoch = new DateTime(1970,1,1);
							int dtVal = 0;
							if (utcFieldVal > utcEpoch)
							{
								// We can't marshal out time out in the past so if we
								// have a date before the epoch encode a zero.
								dtVal = Convert.ToInt32(utcFieldVal.Subtract(utcEpoch).TotalSeconds);
							}
							val = BitConverter.GetBytes(dtVal);
							break;
						case TypeCode.Boolean:
							// Booleans take 4 bytes, and only the first byte holds 1 or 0.
							val = new byte[4];
							val[0] = BitConverter.GetBytes((bool)fieldVal)[0];
							break;
						case TypeCode.String:
							// Truncated to mfa.Size characters at one ASCII byte each, so a field
							// with no Size writes an empty value.
							val = Encoding.ASCII.GetBytes(((string)fieldVal).ToCharArray(0, Math.Min(((string)fieldVal).Length, mfa.Size)));
							break;
					}
					bw.Write(Encoding.ASCII.GetBytes(mfa.tag));
					// The single length byte limits a value to 255 bytes.
					bw.Write((byte)val.Length);
					bw.Write(val);
				}
			}
			
			// The total number of bytes written, header included, which Deserialize reads back as
			// the length.
			ushort dataLength = (ushort)ms.Position;
			// Offset of the length field: the tag bytes plus the 2-byte version, 6 + 2 = 8 for
			// "QBMem".
			ushort lengthPosition = (ushort)(fullFormatTag.Length + Marshal.SizeOf(mfd.FormatVersion));
			ms.Seek(lengthPosition, SeekOrigin.Begin);
			bw.Write(dataLength);
			if (EnableCRC)
			{
				CRCMemory(ms.GetBuffer(), memory);
			}
			else
			{
				// Copies only the image's ms.Length bytes; the rest of memory keeps its old
				// contents.
				System.Array.Copy(ms.GetBuffer(), memory, ms.Length);
			}
		}

		/// <summary>
		/// Block i takes source bytes i*30 to i*30+29 and writes them at i*32, followed by 2 check
		/// bytes. The block count is source.Length / 32, so a 416-byte buffer gives 13 blocks
		/// carrying 390 data bytes.
		/// </summary>
		void CRCMemory(byte[] source, byte[] destination)
		{
			int blocks = source.Length / blocksize;
			for (int i = 0; i < blocks; i++)
			{
				Array.Copy(source, i * (blocksize - 2), destination, i * blocksize, blocksize - 2);
				// The check value is the bitwise complement of CalculateCRC over the block's 30
				// data bytes, passed through Utils.Swap and written at block offset 30.
				BitConverter.GetBytes(Utils.Swap((ushort)~CalculateCRC(source, i * (blocksize - 2), blocksize - 2))).CopyTo(destination, i * blocksize +  blocksize - 2);
			}
		}

		/// <summary>
		/// Table-driven 16-bit check starting from 0xFFFF. For each byte, the byte is XORed with
		/// the high byte to index both tables; the new high byte is the high-table entry XOR the
		/// old low byte, and the new low byte is the low-table entry.
		/// </summary>
		private static ushort CalculateCRC(byte[] data, int index, int length)
		{
			byte crchi = 0xFF;
			byte crclo = 0xFF;
			for (int i = 0; i < length; i++)
			{
				int t = (crchi ^ data[index + i]);
				crchi = (byte)(CrcLutHi[t] ^ crclo);
				crclo = CrcLutLo[t];
			}
			return (ushort) ((crchi << 8) | crclo); 
		}


		/// <summary>
		/// Finds the first descriptor with the given tag, converts the bytes by the field's type
		/// and stores the value, returning false when no tag matches. It writes through FieldInfo
		/// rather than MemoryFieldDescriptor.SetValue, so Dirty is not set.
		/// </summary>
		private bool SetFieldValue(string tag, byte[] ba)
		{
			bool match = false;
			foreach ( MemoryFieldDescriptor mfdi in pdc )
			{
				MemoryFieldAttribute mfa = mfdi.MemoryFieldAttribute;
				if ( tag == mfa.tag )
				{
					FieldInfo fi = mfdi.FieldInfo;
					object fieldVal = null;
					switch (Type.GetTypeCode(fi.FieldType))
					{
						case TypeCode.Int16:
							fieldVal = BitConverter.ToInt16(ba, 0);
							break;
						case TypeCode.Int32:
							fieldVal = BitConverter.ToInt32(ba, 0);
							break;
						case TypeCode.UInt16:
							fieldVal = BitConverter.ToUInt16(ba, 0);
							break;
						case TypeCode.UInt32:
							fieldVal = BitConverter.ToUInt32(ba, 0);
							break;
						case TypeCode.DateTime:
							int dtVal = BitConverter.ToInt32(ba, 0);
							// A stored 0 stands for any date at or before the epoch, so it reads
							// back as the 0-tick DateTime rather than 1970-01-01.
							if (dtVal == 0)
							{
								fieldVal = new DateTime(0);
							}
							else
							{
								DateTime utcEpoch = new DateTime(1970, 1, 1);
								utcEpoch = utcEpoch.AddSeconds(dtVal);
								// The epoch has an unspecified kind, which ToLocalTime treats as
								// UTC; 86400 reads back as 1970-01-02 00:00 UTC in local time.
								fieldVal = utcEpoch.ToLocalTime();
							}
							break;
						case TypeCode.Boolean:
							// Only the first byte decides, and any nonzero value is true.
							fieldVal = BitConverter.ToBoolean(ba, 0);
							break;
						case TypeCode.String:
							// Reads at most mfa.Size bytes, even if the record is longer.
							fieldVal = Encoding.ASCII.GetString(ba, 0, Math.Min(ba.Length, mfa.Size));
							break;
					}
					fi.SetValue(mfd, fieldVal);
					match = true;
					break;
				}
			}
			return match;
		}

		/// <summary>
		/// Reverses CRCMemory by keeping the first 30 bytes of each 32-byte block and dropping the
		/// 2 check bytes. A trailing partial block is dropped, so 100 bytes give 3 blocks and 90
		/// data bytes.
		/// </summary>
		private byte[] CompressMemory(byte[] mem)
		{
			int blocks = mem.Length / blocksize;
			byte[] compressedMemory = new byte[blocks * (blocksize - 2)];
			for (int i = 0; i < blocks; i++)
			{
				Array.Copy(mem, i * blocksize, compressedMemory, i * (blocksize - 2), blocksize - 2);
			}
			return compressedMemory;
		}

		/// <summary>
		/// Indexed by the high byte XOR the input byte, so each index is 0 to 255; CrcLutLo is
		/// indexed the same way.
		/// </summary>
		private static byte[] CrcLutHi = new byte[] 
        {0x00,0x10,0x20,0x30,0x40,0x50,0x60,0x70,0x81,0x91,0xA1,0xB1,0xC1,0xD1,0xE1,0xF1,0x12,0x02,0x32,0x22,
         0x52,0x42,0x72,0x62,0x93,0x83,0xB3,0xA3,0xD3,0xC3,0xF3,0xE3,0x24,0x34,0x04,0x14,0x64,0x74,0x44,0x54,
         0xA5,0xB5,0x85,0x95,0xE5,0xF5,0xC5,0xD5,0x36,0x26,0x16,0x06,0x76,0x66,0x56,0x46,0xB7,0xA7,0x97,0x87,
         0xF7,0xE7,0xD7,0xC7,0x48,0x58,0x68,0x78,0x08,0x18,0x28,0x38,0xC9,0xD9,0xE9,0xF9,0x89,0x99,0xA9,0xB9,
         0x5A,0x4A,0x7A,0x6A,0x1A,0x0A,0x3A,0x2A,0xDB,0xCB,0xFB,0xEB,0x9B,0x8B,0xBB,0xAB,0x6C,0x7C,0x4C,0x5C,
         0x2C,0x3C,0x0C,0x1C,0xED,0xFD,0xCD,0xDD,0xAD,0xBD,0x8D,0x9D,0x7E,0x6E,0x5E,0x4E,0x3E,0x2E,0x1E,0x0E,
         0xFF,0xEF,0xDF,0xCF,0xBF,0xAF,0x9F,0x8F,0x91,0x81,0xB1,0xA1,0xD1,0xC1,0xF1,0xE1,0x10,0x00,0x30,0x20,
         0x50,0x40,0x70,0x60,0x83,0x93,0xA3,0xB3,0xC3,0xD3,0xE3,0xF3,0x02,0x12,0x22,0x32,0x42,0x52,0x62,0x72,
         0xB5,0xA5,0x95,0x85,0xF5,0xE5,0xD5,0xC5,0x34,0x24,0x14,0x04,0x74,0x64,0x54,0x44,0xA7,0xB7,0x87,0x97,
         0xE7,0xF7,0xC7,0xD7,0x26,0x36,0x06,0x16,0x66,0x76,0x46,0x56,0xD9,0xC9,0xF9,0xE9,0x99,0x89,0xB9,0xA9,
         0x58,0x48,0x78,0x68,0x18,0x08,0x38,0x28,0xCB,0xDB,0xEB,0xFB,0x8B,0x9B,0xAB,0xBB,0x4A,0x5A,0x6A,0x7A,
         0x0A,0x1A,0x2A,0x3A,0xFD,0xED,0xDD,0xCD,0xBD,0xAD,0x9D,0x8D,0x7C,0x6C,0x5C,0x4C,0x3C,0x2C,0x1C,0x0C,
         0xEF,0xFF,0xCF,0xDF,0xAF,0xBF,0x8F,0x9F,0x6E,0x7E,0x4E,0x5E,0x2E,0x3E,0x0E,0x1E}; 
        
		private static byte[] CrcLutLo = new byte[] 
        {0x00,0x21,0x42,0x63,0x84,0xA5,0xC6,0xE7,0x08,0x29,0x4A,0x6B,0x8C,0xAD,0xCE,0xEF,0x31,0x10,0x73,0x52,
         0xB5,0x94,0xF7,0xD6,0x39,0x18,0x7B,0x5A,0xBD,0x9C,0xFF,0xDE,0x62,0x43,0x20,0x01,0xE6,0xC7,0xA4,0x85,
         0x6A,0x4B,0x28,0x09,0xEE,0xCF,0xAC,0x8D,0x53,0x72,0x11,0x30,0xD7,0xF6,0x95,0xB4,0x5B,0x7A,0x19,0x38,
         0xDF,0xFE,0x9D,0xBC,0xC4,0xE5,0x86,0xA7,0x40,0x61,0x02,0x23,0xCC,0xED,0x8E,0xAF,0x48,0x69,0x0A,0x2B,
         0xF5,0xD4,0xB7,0x96,0x71,0x50,0x33,0x12,0xFD,0xDC,0xBF,0x9E,0x79,0x58,0x3B,0x1A,0xA6,0x87,0xE4,0xC5,
         0x22,0x03,0x60,0x41,0xAE,0x8F,0xEC,0xCD,0x2A,0x0B,0x68,0x49,0x97,0xB6,0xD5,0xF4,0x13,0x32,0x51,0x70,
         0x9F,0xBE,0xDD,0xFC,0x1B,0x3A,0x59,0x78,0x88,0xA9,0xCA,0xEB,0x0C,0x2D,0x4E,0x6F,0x80,0xA1,0xC2,0xE3,
         0x04,0x25,0x46,0x67,0xB9,0x98,0xFB,0xDA,0x3D,0x1C,0x7F,0x5E,0xB1,0x90,0xF3,0xD2,0x35,0x14,0x77,0x56,
         0xEA,0xCB,0xA8,0x89,0x6E,0x4F,0x2C,0x0D,0xE2,0xC3,0xA0,0x81,0x66,0x47,0x24,0x05,0xDB,0xFA,0x99,0xB8,
         0x5F,0x7E,0x1D,0x3C,0xD3,0xF2,0x91,0xB0,0x57,0x76,0x15,0x34,0x4C,0x6D,0x0E,0x2F,0xC8,0xE9,0x8A,0xAB,
         0x44,0x65,0x06,0x27,0xC0,0xE1,0x82,0xA3,0x7D,0x5C,0x3F,0x1E,0xF9,0xD8,0xBB,0x9A,0x75,0x54,0x37,0x16,
         0xF1,0xD0,0xB3,0x92,0x2E,0x0F,0x6C,0x4D,0xAA,0x8B,0xE8,0xC9,0x26,0x07,0x64,0x45,0xA2,0x83,0xE0,0xC1,
         0x1F,0x3E,0x5D,0x7C,0x9B,0xBA,0xD9,0xF8,0x17,0x36,0x55,0x74,0x93,0xB2,0xD1,0xF0};
    }

	/// <summary>
	/// tag is the 3-character record key Deserialize reads back, and Name replaces the field name
	/// in its descriptor. Size caps string length in characters, and DefaultValue drives
	/// CanResetValue, ResetValue and ShouldSerializeValue.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
		public class MemoryFieldAttribute : Attribute
	{
		public string name;
		public string tag;
		public int size;
		public object defaultValue;

		public MemoryFieldAttribute(string tag)
		{
			this.tag = tag;
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public object DefaultValue
		{
			get { return defaultValue; }
			set { defaultValue = value; }
		}
		
		public int Size
		{
			get { return size; }
			set { size = value; }
		}
	}

	/// <summary>
	/// Presents one tagged field as a property of a MemoryFormatDescriptor, read and written by
	/// reflection.
	/// </summary>
	public class MemoryFieldDescriptor : PropertyDescriptor
	{
		FieldInfo fi;
		MemoryFieldAttribute mfa;
		public MemoryFieldDescriptor(string name,
			FieldInfo fi,
			Attribute[] attrs) : base (name, attrs)
		{
			// Taken from the attribute set passed in; MemoryFormatDescriptor creates descriptors
			// only for fields that carry this attribute.
			mfa = (MemoryFieldAttribute)Attributes[typeof(MemoryFieldAttribute)];
			this.fi = fi;
		}

		public MemoryFieldDescriptor(FieldInfo fi,
			Attribute[] attrs) : this(fi.Name, fi, attrs)
		{
		}

		public FieldInfo FieldInfo
		{
			get { return fi; }
		}
		
		public MemoryFieldAttribute MemoryFieldAttribute
		{
			get { return mfa; }
		}
		
		public override Type ComponentType
		{
			get
			{	
				return fi.DeclaringType;
			}
		}

		public override bool IsReadOnly
		{
			get
			{
				// Read-only only when the field carries ReadOnlyAttribute.Yes.
				return Attributes.Matches(ReadOnlyAttribute.Yes);
			}
		}

		public override Type PropertyType
		{
			get
			{
				return fi.FieldType;
			}
		}

		public override bool CanResetValue(object component)
		{
			// Without a default there is nothing to reset to; otherwise a reset is offered only
			// when the value differs from it.
			if (mfa.DefaultValue == null)
			{
				return false;
			}
			return !GetValue(component).Equals(mfa.DefaultValue);
		}

		public override object GetValue(object component)
		{
			return fi.GetValue(component);
		}

		public override void ResetValue(object component)
		{
			SetValue(component, mfa.DefaultValue);
		}

		public override void SetValue(object component, object value)
		{
			// The component must be a MemoryFormatDescriptor, and edits made through this
			// descriptor mark it dirty.
			fi.SetValue(component, value);
			((MemoryFormatDescriptor)component).Dirty = true;
		}

		public override bool ShouldSerializeValue(object component)
		{
			object val = GetValue(component);
			// Both null means the value equals the absent default.
			if (mfa.DefaultValue == null && val == null)
			{
				return false;
			}
			return !val.Equals(mfa.DefaultValue);
		}
	}

	/// <summary>
	/// Supplies the reflected field descriptors as properties and defers everything else to
	/// TypeDescriptor, passing true so TypeDescriptor does not call back into this instance.
	/// </summary>
	public class MemoryFormatDescriptor : ICustomTypeDescriptor
	{
		PropertyDescriptorCollection pdc = new PropertyDescriptorCollection(null);

		/// <summary>
		/// Subclasses set formatTag and formatVersion in their constructors; the header is written
		/// with them and checked against them.
		/// </summary>
		protected string formatTag = string.Empty;
		protected string defaultProperty = string.Empty;
		protected bool dirty = false;
		protected ushort formatVersion = 0;

		public bool Dirty
		{
			get { return dirty; }
			set { dirty = value; }
		}
		
		public string FormatTag
		{
			get { return formatTag; }
		}

		public ushort FormatVersion
		{
			get { return formatVersion; }
		}

		/// <summary>
		/// Reflects the runtime type's instance fields, public and non-public. Each field with a
		/// MemoryFieldAttribute gets a descriptor holding all of its attributes, so Category and
		/// ReadOnly reach the descriptor too.
		/// </summary>
		protected MemoryFormatDescriptor()
		{
			FieldInfo[] fiArr = this.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
			ArrayList attrList = new ArrayList();
			foreach (FieldInfo fi in fiArr)
			{
				attrList.Clear();
				object[] attrInstArr = fi.GetCustomAttributes(false);
				if (attrInstArr.Length == 0)
				{
					continue;
				}
				MemoryFieldAttribute mfa = null;
				foreach (object attrInst in attrInstArr)
				{
					if (attrInst is Attribute) 
					{
						attrList.Add(attrInst);
						if (attrInst is MemoryFieldAttribute)
						{
							mfa = (MemoryFieldAttribute)attrInst;
						}
					}
				}
				if (mfa == null)
				{
					continue;
				}
				// Falls back to the field name when the attribute gives no Name.
				pdc.Add(new MemoryFieldDescriptor(mfa.Name != null ? mfa.Name : fi.Name, fi,(Attribute[])attrList.ToArray(typeof(Attribute))));
			}
		}

		public TypeConverter GetConverter()
		{
			return TypeDescriptor.GetConverter(this, true);
		}

		public EventDescriptorCollection GetEvents(Attribute[] attributes)
		{
			return TypeDescriptor.GetEvents(this, attributes, true);
		}

		EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
		{
			return TypeDescriptor.GetEvents(this, true);
		}

		public string GetComponentName()
		{
			return TypeDescriptor.GetComponentName(this, true);
		}

		public object GetPropertyOwner(PropertyDescriptor pd)
		{
			return this;
		}

		public AttributeCollection GetAttributes()
		{
			return TypeDescriptor.GetAttributes(this, true);
		}
		
		/// <summary>
		/// The filter is ignored; every caller gets the same collection that MemoryFormatter
		/// iterates.
		/// </summary>
		public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
		{
			return pdc;
		}

		PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
		{
			return GetProperties(null);
		}

		public object GetEditor(Type editorBaseType)
		{
			return TypeDescriptor.GetEditor(this, editorBaseType, true);
		}

		public PropertyDescriptor GetDefaultProperty()
		{
			// Case-insensitive lookup by display name; when several descriptors share the name,
			// the first in the collection is returned.
			return pdc.Find(defaultProperty, true);
		}

		public EventDescriptor GetDefaultEvent()
		{
			return TypeDescriptor.GetDefaultEvent(this, true);
		}

		public string GetClassName()
		{
			return TypeDescriptor.GetClassName(this, true);
		}
	}

	/// <summary>
	/// Defines 31 tagged fields under tag "QBMem", version 1. With every string at its Size limit,
	/// an image is 361 bytes: 10 for the header, 148 for the fixed-size fields and 203 for the
	/// strings with their record overhead. Pending fields reuse the loaded fields' display names
	/// and differ only by Category.
	/// </summary>
	public class CubieMemoryFormatDescriptor : MemoryFormatDescriptor 
	{
		[MemoryFieldAttribute("FDT", Name="Fill Date/Time")]
		public DateTime fillDateTime;
		
		[MemoryFieldAttribute("MVC", Name="Vend Count")]
		public ushort vendCount;

		[MemoryFieldAttribute("SEQ", Name="Sequence")]
		public ushort sequence;

		[MemoryFieldAttribute("CUR", Name="Quantity")]
		[Category("Loaded Med Information")]
		public int quantity;

		[MemoryFieldAttribute("EXP", Name="Expiration Date/Time")]
		[Category("Loaded Med Information")]
		public DateTime expiration;

		[MemoryFieldAttribute("FDS", Name="Fractional Dose")]
		[Category("Loaded Med Information")]
		public bool fractional;

		[MemoryFieldAttribute("MIN", Name="Minimum Quantity")]
		[Category("Loaded Med Information")]
		public uint minQuantity;

		[MemoryFieldAttribute("MAX", Name="Maximum Quantity")]
		[Category("Loaded Med Information")]
		public uint maxQuantity;

		[MemoryFieldAttribute("RSD", Name="Standard Stock")]
		[Category("Loaded Med Information")]
		public bool standardStock;

		[MemoryFieldAttribute("ODT", Name="Outdate")]
		[Category("Loaded Med Information")]
		public bool outdate;

		[MemoryFieldAttribute("OVR", Name="Override")]
		[Category("Loaded Med Information")]
		public bool allowOverride;

		[MemoryFieldAttribute("PCT", Name="Quantity")]
		[Category("Pending Med Information")]
		public int pendingQuantity;

		[MemoryFieldAttribute("PEX", Name="Expiration Date/Time")]
		[Category("Pending Med Information")]
		public DateTime pendingExpiration;

		[MemoryFieldAttribute("PFD", Name="Fractional Dose")]
		[Category("Pending Med Information")]
		public bool pendingFractional;

		[MemoryFieldAttribute("PMN", Name="Minimum Quantity")]
		[Category("Pending Med Information")]
		public uint pendingMinQuantity;

		[MemoryFieldAttribute("PMX", Name="Maximum Quantity")]
		[Category("Pending Med Information")]
		public uint pendingMaxQuantity;

		[MemoryFieldAttribute("PSS", Name="Standard Stock")]
		[Category("Pending Med Information")]
		public bool pendingStandardStock;

		[MemoryFieldAttribute("POD", Name="Outdate")]
		[Category("Pending Med Information")]
		public bool pendingOutdate;

		[MemoryFieldAttribute("POR", Name="Override")]
		[Category("Pending Med Information")]
		public bool pendingOverride;
		
		/// <summary>
		/// A 25-character loader version is stored as its first 20 characters.
		/// </summary>
		[MemoryFieldAttribute("LAV", Name="Loader Version", Size=20)]
		public string loaderVersion = string.Empty;

		[MemoryFieldAttribute("SID", Name="Supplier Site ID", Size=15)]
		public string supplierSiteID = string.Empty;

		[MemoryFieldAttribute("OID", Name="Owner ID", Size=10)]
		public string ownerID = string.Empty;
		
		[MemoryFieldAttribute("FAC", Name="Destination Site ID", Size=15)]
		public string destinationSiteID = string.Empty;

		[MemoryFieldAttribute("STN", Name="Destination Station ID", Size=10)]
		public string destinationStationID = string.Empty;

		[MemoryFieldAttribute("FID", Name="Fill User ID", Size=10)]
		public string fillUserID = string.Empty;

		[MemoryFieldAttribute("RID", Name="Rx Check User ID", Size=10)]
		public string rxCheckUserID = string.Empty;
		
		[MemoryFieldAttribute("PAT", Name="Patient ID", Size=15)]
		public string patientID = string.Empty;
		
		[MemoryFieldAttribute("NDC", Name="NDC", Size=10)]
		public string itemNDC = string.Empty;

		[MemoryFieldAttribute("LOT", Name="Lot", Size=10)]
		public string lot = string.Empty;

		[MemoryFieldAttribute("IID", Name="Med ID", Size=15)]
		[Category("Loaded Med Information")]
		public string medID = string.Empty;

		[MemoryFieldAttribute("PID", Name="Med ID", Size=15)]
		[Category("Pending Med Information")]
		public string pendingMedID = string.Empty;

		public CubieMemoryFormatDescriptor()
		{
			// A 5-character tag keeps the header at the 10 bytes Deserialize expects.
			formatTag = "QBMem";
			formatVersion = 1;
			// Matches the display name of both the IID and PID fields.
			defaultProperty = "Med ID";
		}
	}
}
