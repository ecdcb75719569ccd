/*
 * Gives the tests a public type with two constructors, settable properties of scalar, nested, list
 * and array kinds, and methods that return a value, echo it generically or throw.
 */
using System;
using System.Collections.Generic;

namespace taltaTro.Hurricane.InterOp.Tests
{
    /// <summary>
    /// A plain type for the reflection and compiler tests to find, create, call and clone.
    /// </summary>
    public class Sample
    {
        public Sample()
        {
        }

        public Sample(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
        public int Count { get; set; }
        public Sample Child { get; set; }
        public List<int> Numbers { get; set; }
        public List<string> Words { get; set; }
        public int[] Scores { get; set; }
        public List<Sample> Children { get; set; }

        public string Greet(string other) => $"{Name} greets {other}";

        public T Echo<T>(T value) => value;

        public static T StaticEcho<T>(T value) => value;

        /// <summary>
        /// Throws on purpose so that TryInvokeMethod's failure path is exercised.
        /// </summary>
        public void Fail() => throw new InvalidOperationException("failed on purpose");
    }
}
