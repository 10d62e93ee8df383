using System;
using System.ComponentModel.Design;

namespace TordaNia
{
    /// <summary>
    /// Collection editor for the device lists of device set templates.
    /// </summary>
    public class MyCollectionEditor : CollectionEditor
    {
        public MyCollectionEditor(Type type) : base(type)
        {
        }
    }
}
