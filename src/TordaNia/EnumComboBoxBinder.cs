/*
 * Binds a ComboBox to every value of an enum type and reads or sets its selection as that enum.
 */
using System;
using System.Windows.Forms;

namespace TordaNia {
    internal class EnumComboBoxBinder<TEnum> where TEnum : struct, IConvertible {
        private readonly ComboBox _comboBox;

        public EnumComboBoxBinder(ComboBox comboBox) {
            if (!typeof(TEnum).IsEnum) {
                throw new ArgumentException("TEnum must be an enumerated type");
            }

            _comboBox = comboBox;
            _comboBox.DataSource = Enum.GetValues(typeof(TEnum));
        }

        public TEnum CurrentValue {
            // Casting throws if nothing is selected, since SelectedItem is then null.
            get { return (TEnum)_comboBox.SelectedItem; }
            set { _comboBox.SelectedItem = value; }
        }
    }
}
