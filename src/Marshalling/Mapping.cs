/*
 * Describes one field of a binary layout: the property or constant it holds, its byte offset,
 * length and type.
 */
using System;
using System.Reflection;

namespace taltaTro.Hurricane.InterOp.Marshalling
{
    public class Mapping
    {
        public PropertyInfo Property { get; set; }
        public long StartIndex { get; set; }
        public long Lenght { get; set; }
        public object DefaultObject { get; set; }
        public Type Type { get; set; }
    }
}
