using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace taltaTro.Hurricane.InterOp.Reflection
{
    /// <summary>
    /// Reflection helpers used to find, load and create plugin types at runtime, invoke members by
    /// name and copy object graphs property by property.
    /// </summary>
    public static class ReflectionHelper
    {
        #region Consts & Fields

        /// <summary>
        /// Removes version from string Regex.
        /// </summary>
        private static readonly Regex RemoveVersionRegex = new Regex(", Version=[\\d\\w\\.]{1,}, Culture=\\w{1,}, PublicKeyToken=[\\w\\d]*");
        #endregion

        /// <summary>
        /// Removes the version from assembly qualifed name.
        /// </summary>
        /// <param name="assemblyQualifiedName">Name of the assembly qualifed.</param>
        /// <returns></returns>
        public static string RemoveVersionFromAssemblyQualifiedName(this string assemblyQualifiedName)
        {
            return RemoveVersionRegex.Replace(assemblyQualifiedName, string.Empty);
        }

        /// <summary>
        /// Holds the result of a method invocation.
        /// </summary>
        public class InvokationResult
        {
            /// <summary>
            /// The ThrowedException.
            /// </summary>
            public Exception ThrowedException;
            /// <summary>
            /// A value indicating whether ExceptionOccurred.
            /// </summary>
            public bool ExceptionOccurred;
            /// <summary>
            /// The ReturnedObject.
            /// </summary>
            public object ReturnedObject;
        }

        #region Assemblies

        #region Load And Mapping

        /// <summary>
        /// Lades the unique.
        /// </summary>
        /// <param name="dll">The dll.</param>
        /// <returns></returns>
        public static Assembly LoadUnique(this FileInfo dll)
        {
            return LoadUnique(dll, false);
        }

        /// <summary>
        /// Lades the unique.
        /// </summary>
        /// <param name="dll">The dll.</param>
        /// <param name="asStream">if set to <c>true</c> [as stream].</param>
        /// <returns></returns>
        public static Assembly LoadUnique(this FileInfo dll, bool asStream)
        {
            // An assembly already in the app domain is reused, so a name match on the file name
            // stops the same assembly being loaded twice.
            var assembly = LoadFromAppDomain(Path.GetFileNameWithoutExtension(dll.FullName));
            if (assembly == null)
            {
                // The file route returns straight away; only the stream route falls through to the
                // shared return.
                if (!asStream)
                    return LoadAsFile(dll);

                assembly = LoadAsStream(dll);
            }

            return assembly;
        }
        /// <summary>
        /// Lades as stream.
        /// </summary>
        /// <param name="dll">The dll.</param>
        /// <returns></returns>
        public static Assembly LoadAsStream(this FileInfo dll)
        {
            // Loading from bytes gives the assembly no location on disk and leaves the file
            // unlocked.
            return Assembly.Load(File.ReadAllBytes(dll.FullName));
        }
        /// <summary>
        /// Lades as file.
        /// </summary>
        /// <param name="dll">The dll.</param>
        /// <returns></returns>
        public static Assembly LoadAsFile(this FileInfo dll)
        {
            return Assembly.LoadFrom(dll.FullName);
        }

        /// <summary>
        /// Lades the unique.
        /// </summary>
        /// <param name="assemblyName">Name of the assembly.</param>
        /// <returns></returns>
        public static Assembly LoadUnique(this string assemblyName)
        {
            var assembly = LoadFromAppDomain(assemblyName);
            // Falls back to a normal load only when no loaded assembly matches by full or short
            // name.
            return assembly ?? Assembly.Load(assemblyName);
        }

        /// <summary>
        /// Loads from application domain.
        /// </summary>
        /// <param name="assemblyName">Name of the assembly.</param>
        /// <returns></returns>
        public static Assembly LoadFromAppDomain(this string assemblyName)
        {
            // Matches either the full display name or the part before the first comma, so both
            // "MyLib" and "MyLib, Version=..." find the same assembly.
            return AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(asm => asm.FullName == assemblyName || asm.FullName.Substring(0, asm.FullName.IndexOf(',')) == assemblyName);
        }

        /// <summary>
        /// Scans the application domain for a specific type.
        /// </summary>
        /// <param name="qualifiedTypeName">Name of the qualified type.</param>
        /// <returns></returns>
        public static Type ScanAppDomainForType(this string qualifiedTypeName)
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();

            // After the version is removed a qualified name splits into exactly two parts, type
            // and assembly; anything else is treated as a bare type name.
            var inputs = qualifiedTypeName.RemoveVersionFromAssemblyQualifiedName().Split(',');
            if (inputs.Length == 2)
            {
                var assemblyName = inputs[1].Trim();
                var typeName = inputs[0].Trim();
                // First throws when no loaded assembly has that short name; GetType may still
                // return null if the type is absent.
                return assemblies
                    .First(asm => asm.GetName().Name == assemblyName)
                    .GetType(typeName);
            }

            // Takes the first loaded assembly that knows the type; throws when none does.
            return assemblies
                .Select(asm => asm.GetType(qualifiedTypeName))
                .First(x => x != null);
        }

        #endregion

        #region CreateInstance

        /// <summary>
        /// Creates the generic instance.
        /// </summary>
        /// <param name="type">Instance of Type.</param>
        /// <param name="genericTypes">The generic types.</param>
        /// <param name="constructorParameters">The constructor parameters.</param>
        /// <returns>A new object/instance of the type.</returns>
        public static object CreateGenericInstance(this Type type, Type[] genericTypes, params object[] constructorParameters)
        {
            // The generic arguments must match the arity and constraints of the open type, or
            // MakeGenericType throws.
            return CreateInstance(type.MakeGenericType(genericTypes), constructorParameters);
        }
        /// <summary>
        /// Creates the instance.
        /// </summary>
        /// <param name="type">Instance of Type.</param>
        /// <param name="constructorParameters">The constructor parameters.</param>
        /// <returns></returns>
        public static object CreateInstance(this Type type, params object[] constructorParameters)
        {
            return CreateInstanceOfType(type, constructorParameters);
        }

        /// <summary>
        /// Creates the instance as the input type.
        /// </summary>
        /// <typeparam name="T">The target type.</typeparam>
        /// <param name="type">Instance of the type.</param>
        /// <param name="constructorParameters">The constructor parameters.</param>
        /// <returns></returns>
        public static T CreateInstanceAs<T>(this Type type, params object[] constructorParameters)
        {
            return (T)CreateInstanceOfType(type, constructorParameters);
        }


        /// <summary>
        /// Creates the instance of.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static T CreateInstanceOf<T>()
        {
            return (T)Activator.CreateInstance(typeof(T));
        }

        /// <summary>
        /// Creates the instance of a specific type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="constructorParameters">The constructor parameters.</param>
        /// <returns></returns>
        public static object CreateInstanceOfType(this Type type, params object[] constructorParameters)
        {
            return Activator.CreateInstance(type, constructorParameters);
        }
        /// <summary>
        /// Creates the instance of a type, which is located in any external assembly.
        /// </summary>
        /// <param name="typeName">Name of the type.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="constructorParameters">The constructor parameters.</param>
        /// <returns></returns>
        public static object CreateInstanceOfExternalType(this string typeName, string fileName, params object[] constructorParameters)
        {
            // Type names are compared case-insensitively and without namespace; the first match
            // wins, and null comes back when none matches.
            return Assembly.LoadFrom(fileName)
                .GetTypes()
                .Where(type => type.Name.ToLower() == typeName.ToLower())
                .Select(type => CreateInstanceOfType(type, constructorParameters))
                .FirstOrDefault();
        }

        /// <summary>
        /// Creates the instance of a specific type.
        /// </summary>
        /// <param name="type">Instance of the type.</param>
        /// <param name="genericType">Target type</param>
        /// <param name="constructorParameters">The constructor parameters.</param>
        /// <returns></returns>
        public static object CreateInstanceOfType(this Type type, Type genericType, params object[] constructorParameters)
        {
            return Activator.CreateInstance(type.MakeGenericType(genericType), constructorParameters);
        }
        /// <summary>
        /// Creates the instance of generic type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="type">Instance of the type.</param>
        /// <param name="genericTypes">The generic types.</param>
        /// <param name="constructorParameters">The constructor parameters.</param>
        /// <returns></returns>
        public static T CreateInstanceOfGenericType<T>(this Type type, Type[] genericTypes, params object[] constructorParameters)
        {
            return (T)Activator.CreateInstance(type.MakeGenericType(genericTypes), constructorParameters);
        }
        /// <summary>
        /// Creates the instance of.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="constructorParameters">The constructor parameters.</param>
        /// <returns></returns>
        public static T CreateInstanceOf<T>(params object[] constructorParameters)
        {
            return (T)Activator.CreateInstance(typeof(T), constructorParameters);
        }
        #endregion

        #region Invokation

        /// <summary>
        /// Invokes the method.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="instance">Instance of the type.</param>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns></returns>
        public static T InvokeMethod<T>(this object instance, string methodName, params object[] parameters)
        {
            return (T)instance.InvokeMethod(methodName, parameters);
        }

        /// <summary>
        /// Invokes the method.
        /// </summary>
        /// <param name="instance">Instance of the type.</param>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns></returns>
        public static object InvokeMethod(this object instance, string methodName, params object[] parameters)
        {
            // GetMethod by name alone throws when the name is overloaded and gives null when it is
            // missing, which fails at Invoke.
            return instance.GetType().GetMethod(methodName).Invoke(instance, parameters);
        }

        /// <summary>
        /// Invokes the method and catching the result.
        /// </summary>
        /// <param name="instance">Instance of the type.</param>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns></returns>
        public static InvokationResult TryInvokeMethod(this object instance, string methodName, params object[] parameters)
        {
            // Exceptions are captured in the result instead of being thrown, so callers must check
            // ExceptionOccurred.
            var result = new InvokationResult();
            try
            {
                result.ReturnedObject = instance.InvokeMethod(methodName, parameters);
            }
            catch (Exception ex)
            {
                result.ThrowedException = ex;
                result.ExceptionOccurred = true;
            }
            return result;
        }
        #endregion

        #region Object Cloning

        /// <summary>
        /// Clones the object.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="objectToClone">The object to clone.</param>
        /// <returns></returns>
        public static T CloneObject<T>(this object objectToClone)
        {
            return (T)objectToClone.CloneObject();
        }

        /// <summary>
        /// Clones the object.
        /// </summary>
        /// <param name="objectToClone">The object to clone.</param>
        /// <returns></returns>
        public static object CloneObject(this object objectToClone)
        {
            // The clone is made through the parameterless constructor and then filled property by
            // property.
            var returnObject = objectToClone.GetType().CreateInstanceOfType();

            foreach (var property in objectToClone.GetType().GetProperties())
            {
                try
                {
                    var propertyValue = property.GetValue(objectToClone, null);
                    // Null values and read-only properties are left at whatever the constructor
                    // set.
                    if (propertyValue == null || !property.CanWrite)
                        continue;

                    // Value types and strings are copied by assignment; strings never change, so
                    // sharing them is harmless.
                    if (propertyValue.IsSimpleType())
                    {
                        returnObject.GetType().GetProperty(property.Name).SetValue(returnObject, propertyValue, null);
                        continue;
                    }

                    // Collections are rebuilt item by item rather than shared, so changes to the
                    // clone's list do not reach the source.
                    if (propertyValue is IEnumerable)
                    {
                        var clonedIEnumerableObject = propertyValue.TryCreateIEnumerable();
                        returnObject.GetType().GetProperty(property.Name).SetValue(returnObject, clonedIEnumerableObject, null);
                        continue;
                    }

                    // Any other reference is cloned recursively; an exception on one property
                    // skips only that property.
                    var value = propertyValue.CloneObject();
                    returnObject.GetType().GetProperty(property.Name).SetValue(returnObject, value, null);
                }
                catch
                {
                }
            }
            return returnObject;
        }

        /// <summary>
        /// Tries the create i enumerable.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private static object TryCreateIEnumerable(this object value)
        {
            // If both ways of copying fail, the result is a plain object, and assigning it to the
            // property then fails and is skipped by the caller.
            object result = new object();
            var valueType = value.GetType();
            try
            {
                try
                {
                    // The value's own collection type is tried first; this needs a parameterless
                    // constructor and a public Add method.
                    result = value.ConvertListIntoOwnerIEnumerable();
                }
                catch (Exception)
                {
                    result = value.ConvertListIntoNetStandardList(valueType);
                }
            }
            catch
            {
            }
            return result;
        }
        /// <summary>
        /// Converts list into net standard list: List, ArrayList.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="valueType">Type of the value.</param>
        /// <returns></returns>
        private static object ConvertListIntoNetStandardList(this object value, Type valueType)
        {
            object result;
            if (valueType.IsGenericType)
            {
                // Only the first generic argument is used, so a dictionary-like type becomes a
                // list of its first argument's type.
                var genericType = valueType.GetGenericArguments()[0];
                result = typeof(List<>).CreateInstanceOfType(genericType);
                foreach (var item in (IEnumerable)value)
                {
                    result.InvokeMethod("Add", item.IsSimpleType() ? item : item.CloneObject());
                }
            }
            else if (valueType.IsArray)
            {
                // An array is rebuilt as an array of its own element type, item by item.
                var items = (IList)value;
                var array = Array.CreateInstance(valueType.GetElementType(), items.Count);
                for (var index = 0; index < items.Count; index++)
                {
                    array.SetValue(items[index].IsSimpleType() ? items[index] : items[index].CloneObject(), index);
                }
                result = array;
            }
            else
            {
                // A non-generic collection becomes an ArrayList built from the value, so its items
                // are shared rather than cloned.
                result = typeof(ArrayList).CreateInstanceOfType(value);
            }
            return result;
        }

        /// <summary>
        /// Converts the list into the value's own IEnumerable.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private static object ConvertListIntoOwnerIEnumerable(this object value)
        {
            var result = value.GetType().CreateInstanceOfType();
            foreach (var item in (IEnumerable)value)
            {
                result.InvokeMethod("Add", item.IsSimpleType() ? item : item.CloneObject());
            }
            return result;
        }
        /// <summary>
        /// Determines whether the specified value is simple type.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static bool IsSimpleType(this object value)
        {
            // Every value type counts as simple, bool included, so structs are copied as a whole.
            return value is ValueType || value is string || value is bool;
        }
        #endregion

        #region Reflection Extension

        /// <summary>
        /// Gets the name of the property value.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns></returns>
        public static object GetPropertyValue(this object instance, string propertyName, params object[] parameters)
        {
            // Only the property with that name is read, so other indexers or throwing getters do
            // not get in the way.
            return instance.GetType().GetProperties()
                .Where(propertyInfo => propertyInfo.Name.ToLower() == propertyName.ToLower())
                .Select(propertyInfo => propertyInfo.GetValue(instance, parameters))
                .FirstOrDefault();
        }
        /// <summary>
        /// Gets the name of the property value.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns></returns>
        public static object GetPropertyValue(this object instance, string propertyName)
        {
            return instance.GetPropertyValue(propertyName, null);
        }
        /// <summary>
        /// Sets the name of the property value.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="value">The value.</param>
        public static void SetPropertyValue(this object instance, string propertyName, object value)
        {
            foreach (var propertyInfo in instance.GetType().GetProperties())
            {
                // Names compare case-insensitively; only the first matching property is set.
                if (propertyInfo.Name.ToLower() == propertyName.ToLower())
                {
                    propertyInfo.SetValue(instance, value, null);
                    break;
                }
            }
        }
        /// <summary>
        /// Invokes the generic method from static.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="genericTypes">The generic types.</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns></returns>
        public static object InvokeGenericMethodFromStatic(this Type type, string methodName, Type[] genericTypes, params object[] parameters)
        {
            // The method must be static, because Invoke is given a null target.
            return type.GetMethod(methodName).MakeGenericMethod(genericTypes).Invoke(null, parameters);
        }
        /// <summary>
        /// Invokes the generic method.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="genericTypes">The generic types.</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns></returns>
        public static object InvokeGenericMethod(this object instance, string methodName, Type[] genericTypes, params object[] parameters)
        {
            return instance.GetType().GetMethod(methodName).MakeGenericMethod(genericTypes).Invoke(instance, parameters);
        }
        /// <summary>
        /// Invokes the generic method.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="genericType">The generic types.</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns></returns>
        public static object InvokeGenericMethod(this object instance, string methodName, Type genericType, params object[] parameters)
        {
            return instance.InvokeGenericMethod(methodName, new Type[] { genericType }, parameters);
        }
        /// <summary>
        /// Tries the invoke generic method from static.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="genericTypes">The generic types.</param>
        /// <param name="parameters">The parameters.</param>
        public static void TryInvokeGenericMethodFromStatic(this Type type, string methodName, Type[] genericTypes, params object[] parameters)
        {
            // Any failure is swallowed and the return value is dropped.
            try
            {
                type.InvokeGenericMethodFromStatic(methodName, genericTypes, parameters);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Tries the invoke generic method.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="genericTypes">The generic types.</param>
        /// <param name="parameters">The parameters.</param>
        public static void TryInvokeGenericMethod(this object instance, string methodName, Type[] genericTypes, params object[] parameters)
        {
            try
            {
                instance.InvokeGenericMethod(methodName, genericTypes, parameters);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Tries the name of the set property value.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static bool TrySetPropertyValue(this object instance, string propertyName, object value)
        {
            // False means a setter or conversion threw; a name that matches nothing still returns
            // true.
            try
            {
                instance.SetPropertyValue(propertyName, value);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Finds the type.
        /// </summary>
        /// <param name="typeName">Name of the type.</param>
        /// <param name="assembly">The assembly.</param>
        /// <returns></returns>
        public static Type FindType(this string typeName, Assembly assembly)
        {
            // The first type whose short name matches case-insensitively is returned, or null when
            // none does.
            return assembly.GetTypes()
                .FirstOrDefault(type => type.Name.ToLower() == typeName.ToLower());
        }
        #endregion

        #endregion
    }
}
