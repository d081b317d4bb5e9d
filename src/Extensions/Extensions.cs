using System;
using BrateRex.Qx.ORM.OpenAccess;

namespace BrateRex.Qx.Extensions
{
    /// <summary>One shared instance per service or helper type.</summary>
    public static class SC<T> where T : new()
    {
        public static readonly T I = new T();
    }

    public static class StringExtensions
    {
        public static string FormatWith(this string format, params object[] args)
        {
            return string.Format(format, args);
        }

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>The value of the named property; throws for a name the entity does not have.</summary>
        public static object GetValue(this object entity, string strPropertyName)
        {
            var property = entity.GetType().GetProperty(strPropertyName);
            if (property == null) throw new MissingMemberException(entity.GetType().Name, strPropertyName);
            return property.GetValue(entity, null);
        }
    }

    public class DatePick
    {
    }
}
