using System.Linq;
using System.Reflection;

namespace MegaTile2.Classes
{
    public static class EnumHelper
    {
        /// <summary>
        /// The members of an enum, in the order they are declared.
        /// </summary>
        public static T[] GetEnumValues<T>()
        {
            return typeof(T).GetFields(BindingFlags.Static | BindingFlags.Public).Select(f => (T)f.GetValue(null)).ToArray();
        }
    }
}
