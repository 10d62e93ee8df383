/*
 * Defines a named device set template that holds an editable list of device slots, for
 * property-grid style editing. The collection subclass adds nothing beyond attaching
 * CollectionEditor. ToString returns Name so lists and editors show each template by its name.
 */
using System.Collections.Generic;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using System.Drawing.Design;
using System.ComponentModel.Design;
using System.ComponentModel;
using System.Xml.Serialization;

namespace TordaNia
{
    [System.ComponentModel.Editor(typeof(CollectionEditor), typeof(UITypeEditor))]
    public class DeviceSetTemplateCollection : List<DeviceSetTemplate>
    {
        public DeviceSetTemplateCollection() { }
    }

    public class DeviceSetTemplate
    {

        string name = "Device Set Template";

        public override string ToString()
        {
            return name;
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// The Content serialization setting makes a designer save the list's items rather than
        /// replace the list object.
        /// </summary>
        [Category("Collections")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Editor(typeof(MyCollectionEditor), typeof(UITypeEditor))]
        public List<DeviceSetTemplateItem> Devices
        {
            get { return devices; }
            set { devices = value; }
        }
        private List<DeviceSetTemplateItem> devices = new List<DeviceSetTemplateItem>();

    }
}
