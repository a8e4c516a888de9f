/*
 * Converts a contact's display name and phone number to and from the text form stored as a tile's
 * data. ToString writes "name\nnumber", and ToPhoneChooserResult reads that back by splitting on
 * the newline. ToSMSChooseResult reads a list of such pairs joined with "; ". Equality and hashing
 * use both fields, so a contact counts as a duplicate only when its name and number both match.
 */
using System.Collections.Generic;
using System.Linq;

namespace MegaTile2.Classes
{
    public static class StringExtensions
    {
        public static PhoneChooserResult ToPhoneChooserResult(this string item)
        {
            // For example, "Ann\n555" splits into "Ann" and "555". Any fields after the second are
            // ignored.
            string[] fields = item.Split('\n');
            // Text with no newline, including an empty string, has no number part and gives null
            // instead of a result.
            if (fields.Length < 2)
            {
                return null;
            }
            string name = fields[0];
            string number = fields[1];
            return new PhoneChooserResult
                   {
                       DisplayName = name,
                       PhoneNumber = number
                   };
        }

        public static PhoneChooserResult[] ToSMSChooseResult(this string items)
        {
            var result = new List<PhoneChooserResult>();
            // Splits on ';', and each part drops the leading space that the "; " join added, so
            // the name reads as it was written.
            foreach (string item in items.Split(';'))
            {
                // Empty or malformed parts give null and are skipped, so an empty input string
                // yields an empty array.
                PhoneChooserResult tile = item.TrimStart(' ').ToPhoneChooserResult();
                if (tile != null)
                {
                    result.Add(tile);
                }
            }
            return result.ToArray();
        }
    }

    public class PhoneChooserResult
    {
        public PhoneChooserResult()
        {
        }

        public PhoneChooserResult(string displayName, string phoneNumber)
        {
            DisplayName = displayName;
            PhoneNumber = phoneNumber;
        }

        public string DisplayName { get; set; }

        public string PhoneNumber { get; set; }

        public override string ToString()
        {
            return string.Format("{0}\n{1}", DisplayName, PhoneNumber);
        }

        public override bool Equals(object obj)
        {
            var target = obj as PhoneChooserResult;
            return target != null && PhoneNumber.Equals(target.PhoneNumber) && DisplayName.Equals(target.DisplayName);
        }

        public override int GetHashCode()
        {
            // Equal objects concatenate to the same string, so this hash agrees with Equals.
            return (PhoneNumber + DisplayName).GetHashCode();
        }
    }
}
