/*
 * Lets designer serialization recreate an object by calling its public parameterless constructor.
 * String and other conversions keep the expandable-object behavior of the base converter.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Runtime.InteropServices;

namespace SysaVo.WinForms.Internal
{
    [global::System.Runtime.InteropServices.ComVisible(false)]
    public class InstanceDescriptorConverter : global::System.ComponentModel.ExpandableObjectConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // Claiming InstanceDescriptor support is what lets the designer ask ConvertTo for one.
            if (destinationType == typeof(global::System.ComponentModel.Design.Serialization.InstanceDescriptor))
            {
                return true;
            }
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(global::System.ComponentModel.Design.Serialization.InstanceDescriptor))
            {
                global::System.Reflection.ConstructorInfo constructorInfo = value.GetType().GetConstructor(global::System.Type.EmptyTypes);
                // No arguments are passed and isComplete is false, so the descriptor only creates
                // a blank instance and the serializer must still write the object's properties
                // itself.
                return new global::System.ComponentModel.Design.Serialization.InstanceDescriptor(constructorInfo, null, false);
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
