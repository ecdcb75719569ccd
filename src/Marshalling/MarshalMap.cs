/*
 * Reads and writes binary records by layout: a subclass implements Configure and, inside it, calls
 * Map for each property and InsertData for each fixed value, in layout order. DoMapping creates a
 * new TDataObject, stores the input bytes in _data and runs Configure, so each Map call reads its
 * property from the bytes at once and returns how many bytes it used. DoUnMapping runs Configure
 * with _data null, so the same calls only record Mapping entries, then turns each recorded value
 * into bytes and appends them in recording order. ObjectInstance, _data and _mappings hold the
 * state of one run, so one instance cannot run two mappings at the same time.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Threading;
using taltaTro.Hurricane.Extensions;

namespace taltaTro.Hurricane.InterOp.Marshalling
{
    public abstract class MarshalMap<TDataObject> : IMarshalMap<TDataObject>
    {
        /// <summary>
        /// Set by DoMapping or DoUnMapping before Configure runs; Map writes the values it reads
        /// into this object.
        /// </summary>
        protected TDataObject ObjectInstance { get; private set; }
        public Type DataObjectType => typeof(TDataObject);

        /// <summary>
        /// Entries are kept in the order Configure recorded them. In DoUnMapping this order alone
        /// sets the output byte order, and StartIndex is not used there.
        /// </summary>
        private readonly List<Mapping> _mappings = new List<Mapping>();
        private byte[] _data;
        private Encoding _encoding = System.Text.Encoding.Default;

        /// <summary>
        /// The return value becomes calculatedSize in DoMapping and is ignored by DoUnMapping.
        /// length is data.Length when mapping and 0 when unmapping.
        /// </summary>
        public abstract long Configure(TDataObject instance, int length, long startIndex, MarshallingOperation unMap);

        /// <summary>
        /// The encoding is used for string reads, for string byte counts in ApplyValue and for
        /// string writes, so call this before the Map calls for string properties.
        /// </summary>
        protected void Encoding(Encoding encoding)
        {
            _encoding = encoding;
        }

        /// <summary>
        /// lenght is used only by string and byte[] properties. The return value lets Configure
        /// move its offset forward: for example, an int mapped at 0 returns 4, so the next field
        /// starts at 4.
        /// </summary>
        protected int Map<TValue>(Expression<Func<TDataObject, TValue>> selector, long startIndex, long lenght = 0)
        {
            // If the selector names a field rather than a property, the result is 0 and nothing is
            // recorded.
            var pinfo = GetPropertyInfo(selector);
            if (pinfo == null)
                return 0;

            var item = new Mapping
            {
                Property = pinfo,
                Lenght = lenght,
                StartIndex = startIndex,
                Type = pinfo.PropertyType
            };

            _mappings.Add(item);

            return ApplyValue(ObjectInstance, _data, item, startIndex, lenght);
        }

        /// <summary>
        /// Records a constant with no property behind it. On unmapping, its bytes are written at
        /// its place in the recorded order; for example, a byte constant adds one byte.
        /// </summary>
        protected int InsertData(object instance, long startIndex, long lenght = 0)
        {
            var item = new Mapping
            {
                Lenght = lenght,
                StartIndex = startIndex,
                Type = instance.GetType(),
                DefaultObject = instance
            };

            _mappings.Add(item);

            return ApplyValue(ObjectInstance, _data, item, startIndex, lenght);
        }

        /// <summary>
        /// Accepts only a plain member access such as x =&gt; x.Prop. A field gives null, and any
        /// other body, such as x =&gt; x.A + 1 or a boxing conversion, throws
        /// InvalidOperationException.
        /// </summary>
        private static PropertyInfo GetPropertyInfo<TValue>(Expression<Func<TDataObject, TValue>> selector)
        {
            Expression body = selector;
            if (body is LambdaExpression)
                body = ((LambdaExpression)body).Body;

            switch (body.NodeType)
            {
                case ExpressionType.MemberAccess:
                    var propertyExpression = body as MemberExpression;
                    if (propertyExpression == null)
                        return null;

                    return propertyExpression.Member as PropertyInfo;
                default:
                    throw new InvalidOperationException();
            }
        }

        public TDataObject DoMapping(byte[] data, ref long calculatedSize, long startIndex = 0)
        {
            var previousCulture = Thread.CurrentThread.CurrentCulture;
            var previousUICulture = Thread.CurrentThread.CurrentUICulture;

            // Needs a parameterless constructor. Each call starts from a new object.
            ObjectInstance = Activator.CreateInstance<TDataObject>();
            _data = data;
            _mappings.Clear();
            // startIndex is only passed on, and Configure decides every field offset.
            calculatedSize = Configure(ObjectInstance, data.Length, startIndex, MarshallingOperation.Map);

            Thread.CurrentThread.CurrentCulture = previousCulture;
            Thread.CurrentThread.CurrentUICulture = previousUICulture;

            return ObjectInstance;
        }

        public byte[] DoUnMapping(TDataObject dataObject)
        {
            ObjectInstance = dataObject;
            // Without data Map only records the layout, so the object keeps its own values.
            _data = null;
            _mappings.Clear();
            Configure(dataObject, 0, 0, MarshallingOperation.UnMap);

            byte[] result = new byte[0];

            var previousCulture = Thread.CurrentThread.CurrentCulture;
            var previousUICulture = Thread.CurrentThread.CurrentUICulture;

            // The mappings are cleared before each run, so a map instance can be used again.
            foreach (var map in _mappings)
            {
                var pinfo = map.Property;

                // DefaultObject takes priority, so InsertData constants are written as given; Map
                // entries have no DefaultObject and read the property instead.
                var value = map.DefaultObject ?? pinfo.GetValue(dataObject, null);
                // A null value adds no bytes, so later fields move forward; for example, a null
                // string mapped with Lenght 8 removes 8 bytes from the result.
                if (value != null)
                {
                    var convertedBytes = GetConvertedBytes(value, map);

                    // The bytes are appended at the current end. For example, an int and then a
                    // 2-byte array give 4 bytes and then 6 bytes in total.
                    var index = result.Length;
                    Array.Resize(ref result, result.Length + convertedBytes.Length);
                    Array.Copy(convertedBytes, 0, result, index, convertedBytes.Length);
                }
            }

            Thread.CurrentThread.CurrentCulture = previousCulture;
            Thread.CurrentThread.CurrentUICulture = previousUICulture;

            return result;
        }

        private byte[] GetConvertedBytes(object value, Mapping mapping)
        {
            if (mapping.Type == typeof(byte[]))
            {
                var valueBytes = (byte[])value;
                // With Lenght 4, a 6-byte value keeps its first 4 bytes and a 2-byte value is
                // padded with 2 zero bytes. Without Lenght, the array is copied unchanged.
                var newValue = new byte[mapping.Lenght > 0 ? mapping.Lenght : valueBytes.Length];
                Array.Copy(valueBytes, 0, newValue, 0, Math.Min(valueBytes.Length, newValue.Length));
                return newValue;
            }

            if (mapping.Type == typeof(byte))
            {
                // Unboxing needs the boxed value to be exactly a byte.
                return new[] { (byte)value };
            }

            if (mapping.Type == typeof(string))
            {
                // A mapped Lenght fixes the size: shorter strings are padded with zero bytes and
                // longer ones cut, so the fields after it keep their place.
                var stringBytes = (_encoding ?? System.Text.Encoding.Default).GetBytes((string)value);
                if (mapping.Lenght > 0)
                    Array.Resize(ref stringBytes, (int)mapping.Lenght);
                return stringBytes;
            }

            // Reflection picks the BitConverter.GetBytes overload that fits the value's runtime
            // type, so an int gives 4 bytes and a bool 1, in the machine's byte order. A type with
            // no overload throws.
            return (byte[])typeof(BitConverter).InvokeMember("GetBytes", BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod, null, null, new[] { value });
        }

        private int ApplyValue(TDataObject dataObject, byte[] data, Mapping mapping, long startIndex, long lenght)
        {
            try
            {
                // A null data array means an unmapping pass, so nothing is read and no bytes count
                // as used.
                if (data == null)
                    return 0;

                object value = ConvertData(data, mapping, startIndex, lenght);

                // The property is looked up by name on the instance's runtime type.
                dataObject.GetType().GetProperty(mapping.Property.Name).SetValue(dataObject, value, null);

                // The return value is the number of bytes used. Example: an int returns 4 and a
                // bool returns 1, because Marshal.SizeOf would give 4 for a bool, and a char 2, where
                // it would give 1.
                if (value.GetType() == typeof (byte[]))
                {
                    return ((byte[]) value).Length;
                }
                if (value is string)
                {
                    // The count comes from encoding the decoded string again with the current
                    // encoding.
                    return _encoding.GetBytes((string) value).Length;
                }
                if (value is bool)
                {
                    return 1;
                }
                if (value is char)
                {
                    return sizeof(char);
                }

                return System.Runtime.InteropServices.Marshal.SizeOf(value);
            }
            catch
            {
            }
            // Any exception inside the try gives 0, for example an index past the end of data, a
            // property with no setter, or a type ConvertData does not handle.
            return 0;
        }

        /// <summary>
        /// Fixed-width types are read by BitConverter at startIndex, cast to int, in machine byte
        /// order: bool 1 byte, char 2, short and ushort 2, int, uint and float 4, long, ulong and
        /// double 8. Only string and byte[] use lenght. Other types give null.
        /// </summary>
        private object ConvertData(byte[] data, Mapping mapping, long startIndex, long lenght)
        {
            if (mapping.Type == typeof(byte))
            {
                // The byte is read directly with the long index.
                return data[startIndex];
            }
            if (mapping.Type == typeof(bool))
            {
                return BitConverter.ToBoolean(data, (int)startIndex);
            }
            if (mapping.Type == typeof(char))
            {
                return BitConverter.ToChar(data, (int)startIndex);
            }
            if (mapping.Type == typeof(double))
            {
                return BitConverter.ToDouble(data, (int)startIndex);
            }
            if (mapping.Type == typeof(short))
            {
                return BitConverter.ToInt16(data, (int)startIndex);
            }
            if (mapping.Type == typeof(int))
            {
                return BitConverter.ToInt32(data, (int)startIndex);
            }
            if (mapping.Type == typeof(long))
            {
                return BitConverter.ToInt64(data, (int)startIndex);
            }
            if (mapping.Type == typeof(float))
            {
                return BitConverter.ToSingle(data, (int)startIndex);
            }

            if (mapping.Type == typeof(string))
            {
                var stringByteArray = data.ExtractBytes(startIndex, lenght);
                return _encoding.GetString(stringByteArray);
            }

            if (mapping.Type == typeof(ushort))
            {
                return BitConverter.ToUInt16(data, (int)startIndex);
            }
            if (mapping.Type == typeof(uint))
            {
                return BitConverter.ToUInt32(data, (int)startIndex);
            }
            if (mapping.Type == typeof(ulong))
            {
                return BitConverter.ToUInt64(data, (int)startIndex);
            }
            if (mapping.Type == typeof(byte[]))
            {
                return data.ExtractBytes(startIndex, lenght);
            }
            return null;
        }
    }
}
