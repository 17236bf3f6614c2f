using System;
using System.ComponentModel;
using System.Reflection;

namespace EnumExtensions
{
    public static class EnumDescription
    {
        /// <summary>
        /// The [Description] text of an enum value, or its name where it has none.
        /// </summary>
        public static string ToDescription(this Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            DescriptionAttribute attribute = (field == null) ? null
                : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return (attribute == null) ? value.ToString() : attribute.Description;
        }
    }
}
