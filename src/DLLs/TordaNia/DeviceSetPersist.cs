using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Reflection;

namespace TordaNia
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = false)]
	[Serializable]
	public class DeviceSetPersistStaticAttribute : Attribute
	{
		public DeviceSetPersistStaticAttribute()
			: base()
		{
		}
	}

	internal static class DeviceSetPersistStatic
	{
		static private Dictionary<Type, PropertyInfo> persistProperties;

		static DeviceSetPersistStatic()
		{
			persistProperties = new Dictionary<Type, PropertyInfo>();

			Type[] types = Assembly.GetExecutingAssembly().GetTypes();
			foreach (Type t in types)
			{
				if (t.GetCustomAttributes(typeof(DeviceSetPersistStaticAttribute), false).Length != 0)
				{
					PropertyInfo[] properties = t.GetProperties(BindingFlags.Public | BindingFlags.Static);
					foreach (PropertyInfo propertyInfo in properties)
					{
						if (propertyInfo.GetCustomAttributes(typeof(DeviceSetPersistStaticAttribute), false).Length != 0)
						{
							persistProperties.Add(propertyInfo.PropertyType, propertyInfo);
						}
					}
				}
			}
		}

		static public void Serialize(Stream stream)
		{
			BinaryFormatter formatter = new BinaryFormatter();
			foreach (KeyValuePair<Type, PropertyInfo> kp in persistProperties)
			{
				formatter.Serialize(stream, kp.Value.GetValue(null, null));
			}
		}

		static public void Deserialize(Stream stream)
		{
			BinaryFormatter formatter = new BinaryFormatter();

			while (true)
			{
				try
				{
					object obj = formatter.Deserialize(stream);
					persistProperties[obj.GetType()].SetValue(null, obj, null);
				}
				catch (SerializationException)
				{
					break;
				}
			}
		}
	}
}
