/*
 * Keeps the simulator's user options and saves them as XML in a file under the user's folder. It
 * also keeps two registries of this assembly's types, built once when the class is first used: one
 * list of properties viewers and one list of database sync classes. A saved description string
 * picks a type from these lists by reflection, and that type then formats, shows or syncs a cubie.
 * Load reads a fresh instance from the file and copies its values into this one, so option objects
 * already handed out stay current.
 */
using System;
using System.Collections;
using System.Drawing;
using BraraZo.Dispensing.DeviceManagement.DeviceCommunication;
using System.Windows.Forms;
using System.Reflection;
using System.Xml.Serialization;
using System.IO;

namespace TordaNia
{
	public class Options
	{
		/// <summary>
		/// Only the file name; the Filename property joins it to the user file path each time it is
		/// read.
		/// </summary>
		const string filename = "PyxiSim.opt";
		private static string Filename { get { return Path.Combine(PyxiSimForm.UserFilePath, filename); } }
		/// <summary>
		/// Fills both registries before any static member is used, so each list always starts with
		/// its default entry at index 0.
		/// </summary>
		static Options()
		{
			GetPropertiesViewers();
			GetDatabaseSyncClasses();
		}

		public static readonly ArrayList cubiePropertiesViewers = new ArrayList();
		public static readonly ArrayList DBSyncClasses = new ArrayList();

		#region GetPropertiesViewers
		/// <summary>
		/// Adds the default hex viewer, which maps to CubieProperties, and then every type in this
		/// assembly that carries CubiePropertiesViewerAttribute directly (inherit is false). Only
		/// the first such attribute per type is used, and DeclaringType is set on it so later
		/// lookups can go from description to type.
		/// </summary>
		private static void GetPropertiesViewers()
		{
			CubiePropertiesViewerAttribute cpa = new CubiePropertiesViewerAttribute("<Default (Hex)>");
			cpa.DeclaringType = typeof(CubieProperties);
			cubiePropertiesViewers.Add(cpa);
			foreach (Type t in Assembly.GetExecutingAssembly().GetTypes())
			{
				object[] attr = t.GetCustomAttributes(typeof(CubiePropertiesViewerAttribute), false);
				if (attr.Length > 0)
				{
					cpa = (CubiePropertiesViewerAttribute)attr[0];
					cpa.DeclaringType = t;
					cubiePropertiesViewers.Add(cpa);
				}
			}
		}
		#endregion

		#region GetDatabaseSyncClasses
		/// <summary>
		/// Puts the "&lt;None&gt;" entry first, then every type in this assembly marked with
		/// DatabaseSyncAttribute. The "&lt;None&gt;" entry gets no DeclaringType here.
		/// </summary>
		private static void GetDatabaseSyncClasses()
		{
			DatabaseSyncAttribute dsa = new DatabaseSyncAttribute("<None>");
			DBSyncClasses.Add(dsa);
			foreach (Type t in Assembly.GetExecutingAssembly().GetTypes())
			{
				object[] attr = t.GetCustomAttributes(typeof(DatabaseSyncAttribute), false);
				if (attr.Length > 0)
				{
					dsa = (DatabaseSyncAttribute)attr[0];
					dsa.DeclaringType = t;
					DBSyncClasses.Add(dsa);
				}
			}
		}
		#endregion

		#region The option classes
		/// <summary>
		/// These objects are never replaced; the property setters below copy values into them
		/// instead.
		/// </summary>
		readonly CubieOptions cubie = new CubieOptions();
		readonly DatabaseOptions database = new DatabaseOptions();
		readonly GeneralOptions general = new GeneralOptions();
		readonly RFIDOptions rfid = new RFIDOptions();

		public class GeneralOptions
		{
			public bool bringToForegroundOnStatusChange = false;
			public bool showDesktopToolbar = true;
			public bool alwaysOnTopWhileConnected = false;
			public bool loadLastDeviceSet = true;
			public DeviceDomainFlags deviceDomainPreference = DeviceDomainFlags.All;
			public ConnectionType defaultConnectionType = ConnectionType.Pccp;
		}

		public class CubieOptions
		{
			public bool autoSetOpenToNotify = false;
			public bool insertOnDrop = true;
			public string propertiesViewer = string.Empty;
			public bool autoFormatCubies = false;

			/// <summary>
			/// The cubie fields are for the Legacy pocket type and the cubieII fields for every
			/// other type; the three methods below choose between them.
			/// </summary>
			public bool incrementCubieFromLastUsed = false;
			public ulong cubieLastUsed = 1;
			public bool allowCubieDuplicateSerialNumbers = false;

			/// <summary>
			/// Equal to 2^32 (4294967296), so by default the cubieII counter starts above the whole
			/// 32-bit range.
			/// </summary>
			public ulong cubieIILastUsed = 0x100000000;
			public bool incrementCubieIIFromLastUsed = false;
			public bool allowCubieIIDuplicateSerialNumbers = false;

			public bool IncrementFromLastUsed(PocketType type)
			{
				return type == PocketType.Legacy ? this.incrementCubieFromLastUsed : this.incrementCubieIIFromLastUsed;
			}

			public UInt40 LastUsed(PocketType type)
			{
				return type == PocketType.Legacy ? this.cubieLastUsed : this.cubieIILastUsed;
			}

			public bool AllowDuplicateSerialNumbers(PocketType type)
			{
				return type == PocketType.Legacy ? this.allowCubieDuplicateSerialNumbers : this.allowCubieIIDuplicateSerialNumbers;
			}
		}

		public enum TagDisplayFormat
		{
			Hexadecimal,
			Octal
		}

		public class RFIDOptions
		{
			public TagDisplayFormat tagDisplayFormat = TagDisplayFormat.Hexadecimal;
		}

		public class DatabaseOptions
		{
			public string databaseSyncClass = string.Empty;
		}
		#endregion

		// form options
		public Point appFormLocation = PyxiSimForm.ActiveForm.Location;
		/// <summary>
		/// These initializers read the active form each time an Options is built, including when
		/// XmlSerializer builds one in Load.
		/// </summary>
		public Size appFormSize = PyxiSimForm.ActiveForm.Size;
		public Point toolbarLocation = PyxiSimForm.ActiveForm.desktopToolbar.Location;

		private string lastDeviceSet = string.Empty;
		
		// properties
		public string LastDeviceSet
		{
			get { return lastDeviceSet; }
			set { lastDeviceSet = value; }
		}
		/// <summary>
		/// XmlSerializer saves and loads through these read/write properties. The setters copy each
		/// member into the existing object, so a member added to an options class must also be
		/// copied here, or Load will not restore it.
		/// </summary>
		public GeneralOptions General
		{
			get	{ return general; }
			set 
			{ 
				general.bringToForegroundOnStatusChange = value.bringToForegroundOnStatusChange;
				general.showDesktopToolbar = value.showDesktopToolbar;
				general.alwaysOnTopWhileConnected = value.alwaysOnTopWhileConnected;
				general.loadLastDeviceSet = value.loadLastDeviceSet;
				general.deviceDomainPreference = value.deviceDomainPreference;
				general.defaultConnectionType = value.defaultConnectionType;
			}
		}
		public CubieOptions Cubie
		{
			get { return cubie; }
			set 
			{
				cubie.insertOnDrop = value.insertOnDrop;
				cubie.autoSetOpenToNotify = value.autoSetOpenToNotify;
				cubie.propertiesViewer = value.propertiesViewer;
				cubie.autoFormatCubies = value.autoFormatCubies;

				cubie.incrementCubieFromLastUsed = value.incrementCubieFromLastUsed;
				cubie.cubieLastUsed = value.cubieLastUsed;
				cubie.allowCubieDuplicateSerialNumbers = value.allowCubieDuplicateSerialNumbers;

				cubie.incrementCubieIIFromLastUsed = value.incrementCubieIIFromLastUsed;
				cubie.cubieIILastUsed = value.cubieIILastUsed;
				cubie.allowCubieIIDuplicateSerialNumbers = value.allowCubieIIDuplicateSerialNumbers;
			}
		}
		public RFIDOptions RFID
		{
			get { return rfid; }
			set 
			{ 
				rfid.tagDisplayFormat = value.tagDisplayFormat;
			}
		}
		public DatabaseOptions Database
		{
			get { return database; }
			set
			{
				database.databaseSyncClass = value.databaseSyncClass;
			}
		}

		#region Save()
		/// <summary>
		/// Writes every public field and read/write property of this object, overwriting the file.
		/// If anything fails, a message box is shown and the writer is still closed.
		/// </summary>
		public void Save()
		{
			StreamWriter sw = null;
			try
			{
				XmlSerializer serializer = new XmlSerializer(typeof(Options));
				sw = new StreamWriter(Filename, false);
				serializer.Serialize(sw, this);
			}
			catch
			{
				MessageBox.Show("Could not save option file.");
			}
			finally
			{
				if (sw != null)
				{
					sw.Close();
				}
			}
		}
		#endregion

		#region Load()
		/// <summary>
		/// A missing file is skipped and any error during reading is ignored, so the values already
		/// set stay in use. Deserialize builds a separate Options, and the lines below copy its
		/// values into this instance.
		/// </summary>
		public void Load()
		{
			XmlSerializer serializer = null;
			FileStream fs = null;

			try
			{
				serializer = new XmlSerializer(typeof(Options));
				FileInfo fi = new FileInfo(Filename);
				if (fi.Exists)
				{
					fs = fi.OpenRead();

					Options options = (Options)serializer.Deserialize(fs);
					this.lastDeviceSet = options.lastDeviceSet;
					this.General = options.General;
					this.Cubie = options.Cubie;
					this.RFID = options.RFID;
					this.Database = options.Database;
					this.appFormLocation = options.appFormLocation;
					this.toolbarLocation = options.toolbarLocation;
					this.appFormSize = options.appFormSize;
				}
			}
			catch
			{
			}
			finally
			{
				if (fs != null)
				{
					fs.Close();
				}
			}
		}
		#endregion

		#region GetCubiePropertiesViewerType
		/// <summary>
		/// Empty descriptions and descriptions with no match both give CubieProperties. For
		/// example, "&lt;Default (Hex)&gt;" finds entry 0, whose DeclaringType is CubieProperties.
		/// The first matching entry wins.
		/// </summary>
		public static Type GetCubiePropertiesViewerType(string description)
		{
			Type viewerType = null;
			if (description != string.Empty)
			{
				for (int i = 0; i < cubiePropertiesViewers.Count; i++)
				{
					if (((CubiePropertiesViewerAttribute)cubiePropertiesViewers[i]).Description == description)
					{
						viewerType = ((CubiePropertiesViewerAttribute)cubiePropertiesViewers[i]).DeclaringType;
						break;
					}
				}
			}

			if (viewerType != null)
			{
				return viewerType;
			}
			else // this is the default view
			{
				return typeof(CubieProperties);
			}
		}
		#endregion

		#region CubiePropertiesViewerCanFormat
		/// <summary>
		/// Reads a public static CanFormat property from the viewer type. If the lookup throws
		/// MissingMethodException, false is returned; other exceptions are not caught.
		/// </summary>
		public static bool CubiePropertiesViewerCanFormat(string description)
		{
			bool canFormat = false;
			try
			{
				canFormat = (bool)GetCubiePropertiesViewerType(description).InvokeMember("CanFormat", BindingFlags.Static | BindingFlags.Public | BindingFlags.GetProperty, null, null, null);
			}
			catch (MissingMethodException)
			{
				// do nothing, it is not static
			}
			return canFormat;
		}

		public bool PropertiesViewerCanFormat
		{
			get
			{
				return CubiePropertiesViewerCanFormat(this.cubie.propertiesViewer);
			}
		}
		#endregion

		#region FormatCubie
		/// <summary>
		/// The parameter hides the cubie field, so this.cubie is the options object that holds the
		/// viewer's description. The viewer type's public static FormatCubie method is called with
		/// the cubie; if the lookup throws MissingMethodException, nothing happens.
		/// </summary>
		public void FormatCubie(Cubie cubie)
		{
			try
			{
                GetCubiePropertiesViewerType(this.cubie.propertiesViewer).InvokeMember("FormatCubie", BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod, null, null, new object[] { cubie });
			}
			catch (MissingMethodException)
			{
			}
		}
		#endregion

		#region GetCubiePropertiesViewer
		public Form GetCubiePropertiesViewer(Cubie cubie)
		{
			// The chosen viewer type needs a constructor that takes the cubie, and it must be a
			// Form.
			return (Form)Activator.CreateInstance(GetCubiePropertiesViewerType(this.cubie.propertiesViewer), new Object[] { cubie });
		}
		#endregion

		#region GetDatabaseSyncInstance
		/// <summary>
		/// The index is declared outside the loop so that, after break, it still points at the
		/// matched entry whose Description is copied onto the instance. With no match, null is
		/// returned. With a match, the type's public static Instance property supplies the object.
		/// </summary>
		public static IDatabaseSync GetDatabaseSyncInstance(string description)
		{
			Type instanceType = null;
			int index;
			for (index = 0; index < DBSyncClasses.Count; index++)
			{
				if (((DatabaseSyncAttribute)DBSyncClasses[index]).Description == description)
				{
					instanceType = ((DatabaseSyncAttribute)DBSyncClasses[index]).DeclaringType;
					break;
				}
			}

			IDatabaseSync returnInstance = null;
			if (instanceType != null)
			{
				returnInstance = (IDatabaseSync)instanceType.InvokeMember("Instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.GetProperty, null, null, null);
				returnInstance.Description = ((DatabaseSyncAttribute)DBSyncClasses[index]).Description;
			}

			return returnInstance;
		}
		#endregion
	}
}
