/*
 * Lets an enum field carry a text value in an attribute, and reads it back by reflection through
 * an extension method on Enum.
 */
namespace Collector
{
    using System;

    /// <summary>
    /// The text an enum field stands for, read with GetStringValue.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class StringValueAttribute : Attribute
    {
        public String StringValue { get; private set; }

        public StringValueAttribute(String value)
        {
            StringValue = value;
        }
    }

    public static class StringValueExtensions
    {
        public static String GetStringValue(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attributes = (StringValueAttribute[])field.GetCustomAttributes(typeof(StringValueAttribute), false);
            // A field without the attribute yields null, not its name.
            return attributes.Length > 0 ? attributes[0].StringValue : null;
        }
    }
}
