using System;
using System.Reflection;
using System.Windows.Media;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;
using System.IO;
using System.Collections.Generic;

namespace TouchDesigner.Helper
{
    /// <summary>
    /// A class for performing a 'deep clone' of a class
    /// </summary>
    public static class ClassCopy
    {
        /// <summary>
        /// Public method to deep clone class object
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="instance"></param>
        /// <returns></returns>
        public static T DeepClone<T>(this T instance)
            where T : class
        {
            return DeepClone(instance, new Dictionary<object, object>(new ReferenceComparer()));
        }

        private static T DeepClone<T>(T instance, Dictionary<object, object> cloned)
            where T : class
        {
            // A null instance gives null.
            if (instance == null)
                return default(T);

            Type type = instance.GetType();
            Type objtype = instance.GetType();
            T clonedObj;
            BindingFlags priFlags = BindingFlags.FlattenHierarchy | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

            HashSet<string> notSerilized = new HashSet<string>();
            String name;

            // Serializable types are copied in a single BinaryFormatter round trip. The
            // field-by-field copy below is used only for other types.
            if (type.IsSerializable)
            {
                try
                {
                    using (MemoryStream stream = new MemoryStream())
                    {
                        BinaryFormatter formatter = new BinaryFormatter();
                        formatter.Serialize(stream, instance);
                        stream.Position = 0;
                        clonedObj = (T)formatter.Deserialize(stream);
                    }
                }
                catch (Exception)
                {
                    throw;
                }

                try
                {
                    objtype = null;
                    while (objtype != null)
                    {
                        foreach (var field1 in objtype.GetFields(priFlags))
                        {
                            if (field1.IsNotSerialized == true)
                            {
                                name = field1.Name.FirstLetterToUpperCase();
                                notSerilized.Add(name);
                            }
                        }
                        objtype = objtype.BaseType;
                    }
                }
                catch (Exception)
                {
                    throw;
                }

            }
            else
            {
                object existing;
                if (cloned.TryGetValue(instance, out existing))
                    return (T)existing;
                clonedObj = CreateInstance<T>(type);
                cloned[instance] = clonedObj;

                objtype = type;
                // Walks up the BaseType chain because GetFields never returns private fields of
                // base classes. FlattenHierarchy affects only static members.
                while (objtype != null)
                {
                    foreach (var field1 in objtype.GetFields(priFlags))
                    {
                        // NonSerialized fields keep whatever the new instance's constructor set,
                        // or default if no constructor ran.
                        if (field1.IsNotSerialized == true)
                        {
                            name = field1.Name.FirstLetterToUpperCase();
                            notSerilized.Add(name);
                        }
                        else if (field1.FieldType != typeof(FontFamily)) {

                            // FontFamily fields are not copied and keep the new instance's value.
                            var val = field1.GetValue(instance);
                            // Nulls and value-type fields are copied as is, so reference fields
                            // inside a struct stay shared with the source.
                            if (val == null || field1.FieldType.IsValueType)
                                field1.SetValue(clonedObj, val);
                            else
                            {
                                // Each reference field goes through DeepClone again. Its own
                                // runtime type decides between the serializable path and the
                                // field-by-field path.
                                val = DeepClone(val, cloned);
                                field1.SetValue(clonedObj, val);
                            }
                        }

                    }
                    objtype = objtype.BaseType;
                }

            }
            return clonedObj;
        }

        /// <summary>
        /// Create a new instance of the class based on it's type. 
        /// First tries to locate the default parameterless constructor for the class. If it finds one it will 
        /// be used to create the instance. If there is no parameterless constructor then the UninitializedObject 
        /// method is used to create the object. This will cause problems if the constructor would normally  
        /// have initialized certain values on the class as these will never be run. For these situations you should add  
        /// a parameterless constructor to the problem classes.
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        private static T CreateInstance<T>(Type t)
            where T : class
        {
            // GetConstructor(Type.EmptyTypes) finds only a public parameterless constructor.
            // Without one, GetUninitializedObject is used, and field initializers do not run
            // either.
            if ((t.GetConstructor(Type.EmptyTypes)) != null)
                return Activator.CreateInstance(t) as T;
            else
                return FormatterServices.GetUninitializedObject(t) as T;

        }

        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            bool IEqualityComparer<object>.Equals(object x, object y) { return ReferenceEquals(x, y); }
            int IEqualityComparer<object>.GetHashCode(object obj) { return RuntimeHelpers.GetHashCode(obj); }
        }

    }
}
