using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace SysaVo.WinForms.Internal
{
    /// <summary>
    /// Presents one collection element as a property whose display name is its index, so the grid
    /// can list items one by one.
    /// </summary>
    public class ListItemPropertyDescriptor : PropertyDescriptor
    {
        object item;
        int index;
        bool changed;

        /// <summary>
        /// The base name comes from item.ToString(); the base refuses an empty name, so a null
        /// item, or one whose text is empty, is named by its index. The collection converter
        /// passes every element through, nulls included.
        /// </summary>
        public ListItemPropertyDescriptor(object item, int index)
            : base(String.IsNullOrEmpty(item?.ToString()) ? "[" + index + "]" : item.ToString(), null)
        {
            this.index = index;
            this.item = item;

            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(this.item);
            // Subscribing to every property of the item routes edits made inside the expanded item
            // back through this descriptor.
            foreach (PropertyDescriptor pd in pdc)
            {
                // The handler stays attached to the item after the grid drops this descriptor, so
                // the item keeps this descriptor alive.
                pd.AddValueChanged(this.item, new EventHandler(OnItemChanged));
            }
        }

        public override object GetValue(object component)
        {
            return item;
        }

        void OnItemChanged(object sender, EventArgs e)
        {
            OnValueChanged(item, EventArgs.Empty);
            // Serialization is requested only after a nested property changed; an item never
            // edited is not marked for saving.
            changed = true;
        }

        public override bool ShouldSerializeValue(object component)
        {
            return changed;
        }

        public override string DisplayName
        {
            get
            {
                // Index 3 displays as "[3]"; the name passed to the base stays the item's text.
                return String.Format(System.Globalization.CultureInfo.CurrentCulture, "[{0}]", index);
            }
        }

        public override Type PropertyType
        {
            get
            {
                return item == null ? typeof(object) : item.GetType();
            }
        }

        /// <summary>
        /// The grid hands in the collection as the component; where it is a list, the new value
        /// replaces the element at this index there too.
        /// </summary>
        public override void SetValue(object component, object value)
        {
            item = value;
            IList list = component as IList;
            if (list != null)
                list[index] = value;
            changed = true;
            OnValueChanged(component, EventArgs.Empty);
        }

        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override Type ComponentType
        {
            get
            {
                return item == null ? typeof(object) : item.GetType();
            }
        }

        public override bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public override TypeConverter Converter
        {
            get
            {
                return TypeDescriptor.GetConverter(PropertyType);
            }
        }

        public override void ResetValue(object component)
                {
                }

                protected override void FillAttributes(IList attributeList)
                {
                        base.FillAttributes(attributeList);
                        // Makes the grid refresh the parent collection row, and its count text,
                        // when a nested value changes.
                        attributeList.Add(new NotifyParentPropertyAttribute(true));
                }
        }
}
