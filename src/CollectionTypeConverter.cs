/*
 * Formats collection-valued properties for a property grid. The grid cell shows the collection's
 * text with an item count, and expanding it lists one child row per element, each wrapped in a
 * ListItemPropertyDescriptor that carries its position. Expansion is offered only when the
 * property behind the grid context currently holds a non-empty collection. Other destination types
 * fall back to the expandable-object behavior.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

namespace SysaVo.WinForms.Internal
{
    public class CollectionTypeConverter : ExpandableObjectConverter
        {
               public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
               {
                       if (destinationType == typeof(string))
                       {
                               if (value == null)
                               {
                                       return "[NULL]";
                               }

                               // The value must implement ICollection, because the cast throws for
                               // anything else.
                               int count = ((System.Collections.ICollection)value).Count;

                               // For a value whose ToString gives T, three elements yield "T (3
                               // Items)", one yields "T (1 Item)" and zero yields "T (Empty)".
                               return String.Format("{0} ({1})", value.ToString(), (count == 1 ? "1 Item" : (count > 0 ? count.ToString(CultureInfo.CurrentCulture) + " Items" : "Empty")));
                       }

               return base.ConvertTo(context, culture, value, destinationType);
               }

               public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
               {
                       List<PropertyDescriptor> properties = new List<PropertyDescriptor>();
                       int index = 0;

                       // Indexes follow enumeration order, so each child row's index matches the
                       // element's position when the collection is a list.
                       foreach (object item in ((System.Collections.ICollection)value))
                       {
                               properties.Add(new ListItemPropertyDescriptor(item, index));
                               index++;
                       }

            return new PropertyDescriptorCollection(properties.ToArray());
               }

               public override bool GetPropertiesSupported(ITypeDescriptorContext context)
               {
                       // The live value can only be read when the context, its instance and its
                       // property descriptor are all present; if any is missing, no expansion is
                       // offered.
                       if (context != null)
                       {
                               if (context.Instance != null)
                               {
                                       if (context.PropertyDescriptor != null)
                                       {
                                               try
                                               {
                                                       object value = context.PropertyDescriptor.GetValue(context.Instance);

                                                       if (value != null)
                                                       {
                                                               System.Collections.ICollection col = (System.Collections.ICollection)value;
                                                               return (col.Count > 0);
                                }

                                               return false;
                           }
                           catch (Exception)
                           {
                                   // A getter that throws, or a value that is not an ICollection,
                                   // disables expansion instead of failing.
                                   return false;
                           }
                                       }
                               }
                       }

                       return false;
               }
        }
}
