using System;
using System.ComponentModel;
using System.Linq;

namespace Client.Extensions
{
    /// <summary>
    /// Extension methods to provide helpers for enumeration values.
    /// </summary>
    public static class EnumExtensions<T>
    {
        /// <summary>
        /// Gets the description associated with the <see cref="DescriptionAttribute"/> of the specified enumeration value.
        /// </summary>
        /// <param name="enumValue">The enumeration value for which to retrieve the description.</param>
        /// <returns>
        /// The description of the <see cref="DescriptionAttribute"/> if found; otherwise the string value of the enumeration value.
        /// </returns>
        public static string GetDescription(T enumValue)
        {
            var attributes = enumValue.GetType().GetField(enumValue.ToString())?.GetCustomAttributes(typeof(DescriptionAttribute), false) as DescriptionAttribute[];
            if (attributes?.Length > 0)
                return attributes[0].Description;
            else
                return enumValue.ToString();
        }

        /// <summary>
        /// Gets the enumeration value of the specified description.
        /// </summary>
        /// <param name="description">The description from which to return the enumeration value.</param>
        /// <returns>
        /// The enumeration value described by the specified description.
        /// </returns>
        public static T FromDescription(string description)
        {
            foreach (var fieldInfo in typeof(T).GetFields())
            {
                var attributes = fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), true);
                if (attributes.Length > 0)
                {
                    if (attributes.Cast<DescriptionAttribute>().Any(attr => attr.Description.Equals(description)))
                        return (T)fieldInfo.GetValue(null);
                }
                if (fieldInfo.Name.Equals(description))
                    return (T)fieldInfo.GetValue(null);
            }
            return default(T);
        }
    }
}
