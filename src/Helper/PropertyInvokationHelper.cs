/*
 * Reflection helpers that move values through public properties named at run time. The properties
 * are resolved against the static generic types T1 and T2, not the objects' runtime types. A
 * missing getter or setter, or a type mismatch, is reported as an ArgumentNullException that
 * carries the property name.
 */
using System;
using System.Reflection;

namespace TouchDesigner.Helper
{
    public static class PropertyInvokationHelper
    {
        public static void CopyProperty<T1,T2>(string propertyName, ref T1 src, ref T2 dst)
        {
            // GetProperty returns null for an unknown name, which makes the next line throw
            // NullReferenceException. GetGetMethod and GetSetMethod return only public accessors.
            var prop1 = typeof(T1).GetProperty(propertyName);
            var prop2 = typeof(T2).GetProperty(propertyName);

            MethodInfo mget = prop1.GetGetMethod();
            MethodInfo mset = prop2.GetSetMethod();

            if (mset != null && mget != null)
            {
                var value = mget.Invoke(src, null);
                mset.Invoke(dst, new object[] { value });
            }
            else
                throw new ArgumentNullException("Value mapping undefined for " + propertyName);
        }

        public static void GetPropertyValue<T1, T2>(string propertyName, T1 item, out T2 value)
        {
            MethodInfo mGet = typeof(T1).GetProperty(propertyName).GetGetMethod();

            if (mGet != null)
            {
                var res = mGet.Invoke(item, null);
                if (res == null)
                {
                    value = (T2)res;
                    return;
                }
                // The runtime type must equal T2 exactly, so a derived instance is rejected. A
                // null result is cast directly, which throws if T2 is a non-nullable value type.
                if (res.GetType() == typeof(T2))
                {
                    value = (T2)res;
                    return;
                }
                throw new ArgumentNullException("Value type missmatched for " + propertyName);
            }
            else
                throw new ArgumentNullException("Value mapping undefined for " + propertyName);
        }

        public static void SetPropertyValue<T1, T2>(string propertyName, T1 item, ref T2 value)
        {
            var prop = typeof(T1).GetProperty(propertyName);
            MethodInfo mSet = prop.GetSetMethod();
            if (mSet != null)
                if (prop.PropertyType == typeof(T2))
                    mSet.Invoke(item, new object[] { value });
                else
                {
                    throw new ArgumentNullException("Value type missmatched for " + propertyName);
                }
            else
                throw new ArgumentNullException("Value mapping undefined for " + propertyName);
        }
    }
}
