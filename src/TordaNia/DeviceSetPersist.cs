/*
 * Saves and restores the public static properties marked with DeviceSetPersistStaticAttribute.
 * Each value is written as one BinaryFormatter object, and objects are read back until the
 * formatter fails. The static constructor finds the properties once, by reflection over this
 * assembly. Loading binds every type name through DeviceSetBinder, which admits only listed types.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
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

		/// <summary>
		/// Only marked properties of marked classes are taken. They are keyed by property type, so
		/// each must have a distinct type; Dictionary.Add throws on a duplicate, which fails the
		/// type initializer.
		/// </summary>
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

		/// <summary>
		/// Values are written in dictionary order; reading maps each object by type, so the order
		/// need not match.
		/// </summary>
		static public void Serialize(Stream stream)
		{
			BinaryFormatter formatter = new BinaryFormatter();
			foreach (KeyValuePair<Type, PropertyInfo> kp in persistProperties)
			{
				formatter.Serialize(stream, kp.Value.GetValue(null, null));
			}
		}

		/// <summary>
		/// Reads until a SerializationException, which both the end of the stream and a type the
		/// binder rejects raise. Each object goes to the property whose type equals its exact
		/// runtime type, so a subtype finds no key.
		/// </summary>
		static public void Deserialize(Stream stream)
		{
			BinaryFormatter formatter = new BinaryFormatter { Binder = new DeviceSetBinder() };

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

	/// <summary>
	/// Lets a device set file name only the types a device set is made of: the simulator's own (and
	/// its device library's), their collections, and the system types they hold. Any other type
	/// stops the load, so that a file cannot make the formatter build arbitrary objects.
	/// </summary>
	internal class DeviceSetBinder : SerializationBinder
	{
		private static readonly Assembly[] ownAssemblies = { typeof(DeviceSet).Assembly,
			typeof(BraraZo.Dispensing.DeviceManagement.DeviceCommunication.UInt40).Assembly, typeof(Wintellect.PowerCollections.OrderedSet<>).Assembly };

		private static readonly Type[] systemTypes = { typeof(string), typeof(Rectangle), typeof(List<>), typeof(Dictionary<,>), typeof(KeyValuePair<,>),
			Type.GetType("System.Collections.Generic.GenericEqualityComparer`1"), Type.GetType("System.DelegateSerializationHolder"),
			Type.GetType("System.DelegateSerializationHolder+DelegateEntry"), Type.GetType("System.Reflection.MemberInfoSerializationHolder") };

		/// <summary>
		/// The assembly and type names come from the stream; a name that does not resolve is
		/// rejected like a disallowed one.
		/// </summary>
		public override Type BindToType(string assemblyName, string typeName)
		{
			Type type = Type.GetType(typeName + ", " + assemblyName);
			if (type == null || !Allowed(type))
				throw new SerializationException("A device set file may not hold " + typeName + ".");
			return type;
		}

		/// <summary>
		/// Arrays are judged by element type, and constructed generics by their definition plus
		/// every argument. So Dictionary&lt;uint, DeviceControl&gt; passes, while a List of a type
		/// from another assembly fails.
		/// </summary>
		private static bool Allowed(Type type)
		{
			if (type.IsArray)
				return Allowed(type.GetElementType());
			if (type.IsGenericType && !type.IsGenericTypeDefinition)
				return Allowed(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(Allowed);
			return type.IsPrimitive || type.IsEnum || ownAssemblies.Contains(type.Assembly) || systemTypes.Contains(type);
		}
	}
}
