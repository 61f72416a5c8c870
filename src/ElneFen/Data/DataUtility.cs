using System;
using System.Reflection;
using System.Collections.Generic;

namespace ElneFen.Data
{
    /// <summary>
    /// Utility class to convert PList to instance.
    /// 
    /// This class is used when property name of instance and key string of PList are identical.
    /// 
    /// This class used reflection to get metadata of target class.
    /// Metadata information includes methods, properties, fields in human-readable format.
    /// </summary>
    /// <typeparam name="T"> target type of instance to translate PList into  </typeparam>
    public class DataUtility<T>
    {
        public static T LoadFromPlist(PList plist)
        {
            T targetInstance = (T)Activator.CreateInstance(typeof(T));

            Type targetType = typeof(T);

            foreach (KeyValuePair<string, object> keyValuePair in plist)
            {
                // GetProperty returns null for a key with no public property, so an unknown key
                // throws here. SetValue throws when the value's type differs from the property's.
                targetType.GetProperty(keyValuePair.Key).SetValue(targetInstance, keyValuePair.Value, null);
            }

            return targetInstance;
        }
    }
}
