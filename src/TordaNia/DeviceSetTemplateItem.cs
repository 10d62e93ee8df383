/*
 * Models one device slot in a template so that a property grid shows its fixed properties plus
 * extra settings that depend on the device type. The item implements ICustomTypeDescriptor:
 * GetProperties adds one DynamicPropertyDescriptor for each entry in a string-keyed dictionary to
 * the reflected properties. The DeviceType setter keeps that dictionary in step with the type: it
 * keeps only LowSpeedDrawerProperties entries, adds one for drawers, and empties it for no device.
 * LowSpeedDrawerProperties wraps the flexbar flags in an expandable type so the grid can show them
 * as a nested node.
 */
using System.ComponentModel;
using System;
using System.Collections.Generic;
using PyxiSimLib;

namespace TordaNia
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class LowSpeedDrawerProperties
    {
        FlexbarSet.FlexbarConfigFlags flexbarConfig;

        public FlexbarSet.FlexbarConfigFlags FlexbarConfig
        {
            get { return flexbarConfig; }
            set { flexbarConfig = value; }
        }

    }

    /// <summary>
    /// Exposes one dictionary value as a property. The value is held inside the descriptor itself
    /// and GetValue ignores the component, so each descriptor stands for exactly one value.
    /// </summary>
    public class DynamicPropertyDescriptor : PropertyDescriptor
    {
        private Type propertyType;
        private object property;
        private object defaultValue;

        public DynamicPropertyDescriptor(string name, Type propertyType, object property, object defaultValue)
            :
            base(name, null)
        {
            this.propertyType = propertyType;
            this.property = property;
            this.defaultValue = defaultValue;
        }

        public override TypeConverter Converter
        {
            get
            {
                // The base converter is looked up from PropertyType; for LowSpeedDrawerProperties
                // that gives its ExpandableObjectConverter, which lets the grid expand the value.
                return base.Converter;
            }
        }

        public override Type ComponentType
        {
            get
            {
                // Reports the value's own type rather than the owning item's type.
                return propertyType;
            }
        }
        
        public override bool IsReadOnly
        {
            get
            {
                // Read-only only when the descriptor's attributes include ReadOnlyAttribute.Yes;
                // the constructor passes no attributes, so the property is editable.
                return Attributes.Matches(ReadOnlyAttribute.Yes);
            }
        }

        public override Type PropertyType
        {
            get
            {
                return this.propertyType;
            }
        }

        public override bool CanResetValue(object component)
        {
            // With no default nothing can be reset. Otherwise a reset is offered once the held
            // value no longer equals the default.
            if (defaultValue == null)
                return false;
            else
                return !GetValue(component).Equals(defaultValue);
        }

        public override object GetValue(object component)
        {
            return this.property;
        }

        public override void ResetValue(object component)
        {
            SetValue(component, defaultValue);
        }

        public override void SetValue(object component, object value)
        {
            this.property = value;
        }

        public override bool ShouldSerializeValue(object component)
        {
            object val = GetValue(component);

            // A null value with a null default is not serialized. Otherwise the value is
            // serialized only when it differs from the default under Equals.
            if (defaultValue == null && val == null)
                return false;

            return !val.Equals(defaultValue);
        }
    }

    public class DeviceSetTemplateItem : ICustomTypeDescriptor
    {
        DeviceTypes deviceType;
        uint deviceID;
        private string name = "No Device";

        /// <summary>
        /// The attribute and the AddIncludeType call in the constructor both name
        /// LowSpeedDrawerProperties to the dictionary as a value type it may hold.
        /// </summary>
        [SerializableDictionaryIncludeAttribute(typeof(LowSpeedDrawerProperties))]
        SerializableDictionary<string, object> dynamicProperties = new SerializableDictionary<string, object>();

        public DeviceSetTemplateItem()
        {
            dynamicProperties.AddIncludeType(typeof(LowSpeedDrawerProperties));
        }

        public override string ToString()
        {
            return name;
        }

        [Browsable(false)]
        [SerializableDictionaryIncludeAttribute(typeof(LowSpeedDrawerProperties))]
        public SerializableDictionary<string, object> DynamicProperties
        {
            get { return dynamicProperties; }
            set { this.dynamicProperties = value; }
        }

        void ClearDynamicProperties(Type exceptType)
        {
            // Iterates over a copied list so that entries can be removed from the dictionary
            // during the loop. The type check is exact: a null value, or a subclass of exceptType,
            // is removed too.
            foreach (KeyValuePair<string, object> pair in new List<KeyValuePair<string, object>>(dynamicProperties))
            {
                if (pair.Value == null || !(pair.Value.GetType().Equals(exceptType)))
                    dynamicProperties.Remove(pair.Key);
            }
        }

        public DeviceTypes DeviceType
        {
            get
            {
                return deviceType;
            }
            set
            {
                deviceType = value;
                // Example: changing from a drawer to another real device type keeps the existing
                // LowSpeedDrawerProperties entry, because it is the excepted type, and adds none;
                // changing to DTNoDevice empties the dictionary and resets the name.
                if (deviceType != DeviceTypes.DTNoDevice)
                {
                    ClearDynamicProperties(typeof(LowSpeedDrawerProperties));
                    DeviceFactory.DeviceTypeInfo info = DeviceFactory.GetDeviceTypeInfo(deviceType, DeviceBusType.None);
                    // The name is replaced with the factory's description of the type, so any name
                    // typed in earlier is overwritten whenever the type changes.
                    Name = info.Attribute.Description;
                    switch (deviceType)
                    {
                        case DeviceTypes.DTDrawer:
                            // The key check keeps drawer settings that were already set when the
                            // type is assigned again.
                            if (!dynamicProperties.ContainsKey("LowSpeedDrawerProperties"))
                                dynamicProperties.Add("LowSpeedDrawerProperties", new LowSpeedDrawerProperties());
                            break;
                    }
                }
                else
                {
                    name = "No Device";
                    dynamicProperties.Clear();
                }
            }
        }

        [DisplayName("Description")]
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        public uint DeviceID
        {
            get
            {
                return deviceID;
            }
            set
            {
                deviceID = value;
            }

        }

        /// <summary>
        /// No custom converter.
        /// </summary>
        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        /// <summary>
        /// No custom events are implemented.
        /// </summary>
        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        /// <summary>
        /// No custom events are implemented.
        /// </summary>
        EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        /// <summary>
        /// No custom component name is implemented.
        /// </summary>
        public String GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        /// <summary>
        /// No custom property owner is implemented.
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            // Every property, dynamic ones included, is owned by the item itself; dynamic
            // descriptors ignore the owner anyway.
            return this;
        }

        /// <summary>
        /// Gets the attributes for this class.
        /// </summary>
        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        /// <summary>
        /// Called to get the properties of this type. Returns the declared properties
        /// matching the given attributes, followed by one property for each entry
        /// in the dynamic properties dictionary.
        /// </summary>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // Queries by Type rather than by instance, so reflection supplies the declared
            // properties without calling back into this method.
            PropertyDescriptorCollection pds = TypeDescriptor.GetProperties(GetType(), attributes);
            PropertyDescriptorCollection properties = new PropertyDescriptorCollection(null);
            foreach (PropertyDescriptor pd in pds)
            {
                properties.Add(pd);
            }

            // Dynamic entries are added whatever the attribute filter is.
            foreach (KeyValuePair<string, object> pair in dynamicProperties)
            {
                // The current value is also passed as the default. Example: a new descriptor for a
                // drawer entry starts with CanResetValue and ShouldSerializeValue both false,
                // because its value equals its default.
                DynamicPropertyDescriptor pd = new DynamicPropertyDescriptor(pair.Key, pair.Value.GetType(), pair.Value, pair.Value);
                properties.Add(pd);
            }
            return properties;
        }

        /// <summary>
        /// Called to get the properties of this type.
        /// </summary>
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            return this.GetProperties(null);
        }

        /// <summary>
        /// No custom editor is implemented.
        /// </summary>
        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        /// <summary>
        /// No custom default property.
        /// </summary>
        public PropertyDescriptor GetDefaultProperty()
        {
            // Takes the default property from the Type, so it comes from declared attributes only
            // and never from the dictionary.
            return TypeDescriptor.GetDefaultProperty(this.GetType());
        }

        /// <summary>
        /// No custom default event.
        /// </summary>
        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        /// <summary>
        /// No custom class name is implemented.
        /// </summary>
        public string GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }
    }

}
