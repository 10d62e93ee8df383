/*
 * Holds a type, width, height, serial number and a fixed 2048-byte memory image, and saves them to
 * and loads them from a binary file whose name is built from those properties. Serial numbers are
 * tracked through SerialNumberManager. Assigning SerialNumber reserves the value, so the full
 * constructor, FromFile once it reads the serial, and Clone all reserve one. ReleaseSerialNumber
 * frees the serial number again. Options read from PyxiSimForm decide where new serial numbers
 * start and whether clones may share one.
 */
using System;
using System.IO;
using BraraZo.Dispensing.DeviceManagement.DeviceCommunication;


namespace TordaNia
{
	/// <summary>
	/// Summary description for Cubie.
	/// </summary>
	[Serializable()]
    public class Cubie
    {
        public const ushort MaxMemory = 2048;
        public const string Extension = ".vqb";
        /// <summary>
        /// Its length stays MaxMemory: FromFile reads into it in place and Clone swaps in a copy of
        /// the same size; the Memory property hands out this array itself, so callers' writes
        /// change the image.
        /// </summary>
        private byte[] memory = new byte[MaxMemory];
        private bool open = false;
        private UInt40 serialNumber;
        private byte _width;
        private byte _height;
        private PocketType _type;

        /// <summary>
        /// Leaves every field at its default and reserves no serial number.
        /// </summary>
        public Cubie()
        {
        }//end()

        public Cubie(PocketType type, byte width, byte height, UInt40 serialNumber)
        {
            this._type = type;
            this._width = width;
            this._height = height;
            this.SerialNumber = serialNumber;
        }

        //Gets the connector offset (i.e. what "row" the connector connect is in).
        //If the connector is on the bottom, return 0. Otherwise return required row.
        public int ConnectorOffset
        {
            get
            {
                // Legacy cubies wider than 1 give 1; DaVinci cubies give 1 at width 3 and 2 at
                // width 5; any other case gives 0, e.g. a DaVinci of width 4 returns 0.
                int offset = 0;
                if (_type == PocketType.Legacy && _width > 1)
                {
                    offset = 1;
                }
                else if (_type == PocketType.DaVinci)
                {
                    if (_width == 3)
                    {
                        offset = 1;
                    }
                    else if (_width == 5)
                    {
                        offset = 2;
                    }
                }
                return offset;
            }
        }//end ConnectorOffset()

        public PocketType Type
        {
            get { return this._type; }
        }

        public byte Width
        {
            get { return this._width; }
        }

        public byte Height
        {
            get { return this._height; }
        }

        public byte[] Memory
        {
            get { return this.memory; }
        }

        public UInt40 SerialNumber
        {
            get { return this.serialNumber; }
            // Reserves each assigned value; the previously held serial number is not released
            // here.
            set
            {
                this.serialNumber = value;
                this.ReserveSerialNumber();
            }
        }

        public bool Open
        {
            get { return this.open; }
            set { this.open = value; }
        }
        
        #region simulator methods
        public static UInt40 GetNextSerialNumber(PocketType type)
        {
            // Starts from 1 unless the options say to continue from the last used number for this
            // type.
            UInt40 firstSerialNumber = 1;
            if (PyxiSimForm.Options.Cubie.IncrementFromLastUsed(type))
            {
                firstSerialNumber = PyxiSimForm.Options.Cubie.LastUsed(type);
            }
            // The second argument is UInt32.MaxValue for Legacy cubies and UInt40.MaxValue for
            // every other type.
            return SerialNumberManager.GetNextAvailableSerialNumber(firstSerialNumber, type == PocketType.Legacy ? UInt32.MaxValue : UInt40.MaxValue);
        }

        public void ReleaseSerialNumber()
        {
            SerialNumberManager.FreeSerialNumber(this.serialNumber);
        }

        public void ReserveSerialNumber()
        {
            SerialNumberManager.AllocateSerialNumber(this.serialNumber);
        }

        /// <summary>
        /// Gets the file name for this Cubie. The file name is the cubie
        /// type, configuration and serial number.
        /// </summary>
        /// <returns></returns>
        public string GetFileName()
        {
            // For type byte 1, height 2 and width 3 this builds "Gen1-2Ux3-" plus the serial
            // formatted with "X8" and the .vqb extension; the name is relative, so it resolves
            // against the current directory.
            return Path.ChangeExtension("Gen" + (byte)this._type + "-" + this._height + "Ux" + this._width + "-" + this.serialNumber.ToString("X8"), Extension);
        }

        /// <summary>
        /// Writes this Cubie object to a file.
        /// </summary>
        public string ToFile()
        {
            System.Console.WriteLine("Cubie.ToFile() called.");
            FileInfo fileInfo = new FileInfo(this.GetFileName());
            // FileInfo.Create overwrites any existing file with this name.
            FileStream file = fileInfo.Create();
            BinaryWriter writer = new BinaryWriter(file);

            // Layout: type byte, width, height, serial as an 8-byte ulong, then the 2048 memory
            // bytes, 2059 bytes in all; FromFile reads the same order.
            writer.Write((byte)this._type);
            writer.Write(this._width);
            writer.Write(this._height);
            writer.Write((ulong)this.serialNumber);
            writer.Write(this.memory);
            file.Close();
            return fileInfo.FullName;
        }

        public void DeleteFile()
        {
            // Deletes by the current name, so it has to run before type, size or serial change;
            // FileInfo.Delete does nothing when the file is absent.
            FileInfo fileInfo = new FileInfo(this.GetFileName());
            fileInfo.Delete();
        }

        /// <summary>
        /// Returns false on any exception, including a missing file; fields read before the failure
        /// stay changed.
        /// </summary>
        public bool FromFile(string filename)
        {
            try
            {
                using (Stream file = File.Open(filename, FileMode.Open))
                {
                    BinaryReader reader = new BinaryReader(file);
                    this._type = (PocketType)reader.ReadByte();
                    this._width = reader.ReadByte();
                    this._height = reader.ReadByte();
                    // Assigned through the property, so the loaded serial is reserved.
                    this.SerialNumber = (UInt40)reader.ReadUInt64();
                    // Read may fill fewer bytes than the buffer, e.g. from a short file; unfilled
                    // bytes keep their previous contents and no error is raised.
                    reader.Read(this.memory, 0, this.memory.Length);
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        public Cubie Clone()
        {
            // MemberwiseClone shares the array, so it is replaced with a copy to keep the two
            // images independent.
            Cubie newCubie = (Cubie)this.MemberwiseClone();
            newCubie.memory = (byte[])this.memory.Clone();
            // Without duplicates the clone gets a fresh serial, reserved by the setter; with
            // duplicates it keeps the copied serial and reserves it once more.
            if (!PyxiSimForm.Options.Cubie.AllowDuplicateSerialNumbers(this._type))
            {
                newCubie.SerialNumber = GetNextSerialNumber(this._type);
            }
            else
            {
                newCubie.ReserveSerialNumber();
            }
            return newCubie;
        }

        #endregion
    }
}
