/*
 * Turns enum values into display text: Description prefers a DescriptionAttribute on the value's
 * field and otherwise title-cases the name with underscores as spaces, and
 * GetAllValuesAndDescriptions pairs each member name of an enum type with that text.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace TouchDesigner.TypeConverter
{
    public static class EnumHelper
    {
        public static string Description(this Enum eValue)
        {
            object[] attributes = eValue.GetType().GetField(eValue.ToString()).GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);

            if(attributes.Any())
            {
                return (attributes.First() as DescriptionAttribute).Description;
            }

            // If no description is found, the least we can do is replace underscores with spaces
            TextInfo ti = CultureInfo.CurrentCulture.TextInfo;
            // Lowering first is needed because ToTitleCase leaves all-caps words unchanged; for
            // example, "MY_VALUE" becomes "My Value".
            return ti.ToTitleCase(ti.ToLower(eValue.ToString().Replace("_", " ")));
        }

        public static IEnumerable<KeyValuePair<string, string>> GetAllValuesAndDescriptions(Type t)
        {
            if (!t.IsEnum)
                throw new ArgumentException($"{nameof(t)} must be an enum type");

            // Keys come from ToString, so the key is the member name and not the number.
            return Enum.GetValues(t).Cast<Enum>().Select(e => new KeyValuePair<string, string> (e.ToString(), e.Description()));
        }
    }
}
