/*
 * Calls the reflection extension methods on Sample from the test assembly: loading assemblies and
 * finding types, creating instances from types and files, invoking methods and generic methods by
 * name, reading and writing properties by name, and deep cloning an object graph.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using taltaTro.Hurricane.InterOp.Reflection;
using Xunit;

namespace taltaTro.Hurricane.InterOp.Tests
{
    public class ReflectionHelperTests
    {
        private static readonly Assembly TestAssembly = typeof(Sample).Assembly;

        [Fact]
        public void LoadedAssembliesAndTypesAreFound()
        {
            // LoadUnique must return the assembly already loaded, by file or by full name, not a
            // second copy.
            Assert.Same(TestAssembly, new FileInfo(TestAssembly.Location).LoadUnique());
            Assert.Same(TestAssembly, TestAssembly.FullName.LoadUnique());
            // Only the type's full name and the assembly's simple name are kept, so version,
            // culture and key token are dropped.
            Assert.Equal(typeof(Sample).FullName + ", " + TestAssembly.GetName().Name,
                typeof(Sample).AssemblyQualifiedName.RemoveVersionFromAssemblyQualifiedName());
            // ScanAppDomainForType accepts an assembly-qualified name or a plain full name, and
            // throws InvalidOperationException when no loaded assembly has the type.
            Assert.Equal(typeof(Sample), typeof(Sample).AssemblyQualifiedName.ScanAppDomainForType());
            Assert.Equal(typeof(StringBuilder), "System.Text.StringBuilder".ScanAppDomainForType());
            // FindType matches the simple name without regard to case and returns null when the
            // type is absent.
            Assert.Equal(typeof(Sample), "SAMPLE".FindType(TestAssembly));
            Assert.Null("NoSuchType".FindType(TestAssembly));
            Assert.Throws<InvalidOperationException>(() => "No.Such.Type".ScanAppDomainForType());
        }

        [Fact]
        public void InstancesAreCreatedFromTypesAndFiles()
        {
            // Arguments after the type are passed to the constructor, here Sample(string).
            Assert.Equal("Ann", typeof(Sample).CreateInstanceAs<Sample>("Ann").Name);
            // An open generic type is closed with the given arguments before it is created.
            Assert.IsType<List<int>>(typeof(List<>).CreateGenericInstance(new[] { typeof(int) }));
            Assert.IsType<List<Sample>>(typeof(List<>).CreateInstanceOfType(typeof(Sample)));
            Assert.IsType<List<string>>(typeof(List<>).CreateInstanceOfType(typeof(string)));
            // The type is looked up in the file by a case-insensitive name and built with the
            // extra arguments; an unknown name gives null.
            var external = "sample".CreateInstanceOfExternalType(TestAssembly.Location, "Bob");
            Assert.Equal("Bob", ((Sample)external).Name);
            Assert.Null("NoSuchType".CreateInstanceOfExternalType(TestAssembly.Location));
        }

        [Fact]
        public void MethodsAndGenericMethodsAreInvokedByName()
        {
            var sample = new Sample("Ann");

            Assert.Equal("Ann greets Bob", sample.InvokeMethod<string>("Greet", "Bob"));
            Assert.Equal(5, sample.InvokeGenericMethod("Echo", typeof(int), 5));
            Assert.Equal("x", typeof(Sample).InvokeGenericMethodFromStatic("StaticEcho", new[] { typeof(string) }, "x"));
            Assert.Equal("Ann greets Cy", sample.TryInvokeMethod("Greet", "Cy").ReturnedObject);

            // TryInvokeMethod catches the failure and reports it, with the method's own exception
            // as InnerException.
            var failed = sample.TryInvokeMethod("Fail");
            Assert.True(failed.ExceptionOccurred);
            Assert.IsType<InvalidOperationException>(failed.ThrowedException.InnerException);
            // A wrong argument type must not throw out of TryInvokeGenericMethod; the test fails
            // if anything escapes.
            sample.TryInvokeGenericMethod("Echo", new[] { typeof(int) }, "not an int");
        }

        [Fact]
        public void PropertiesAreReadAndWrittenByName()
        {
            var sample = new Sample();

            // Property names match without regard to case, both when setting and when getting.
            sample.SetPropertyValue("name", "Ann");
            Assert.Equal("Ann", sample.GetPropertyValue("NAME"));
            // A value of the wrong type gives false rather than an exception.
            Assert.False(sample.TrySetPropertyValue("Count", "not an int"));
            Assert.Null(sample.GetPropertyValue("Missing"));
            // Extra arguments are indexer arguments: "Item" with index 1 reads the list's second
            // element, 6.
            Assert.Equal(6, new List<int> { 5, 6 }.GetPropertyValue("Item", 1));
        }

        [Fact]
        public void CloneCopiesTheGraphWithNestedObjectsAndLists()
        {
            var source = new Sample("Ann")
            {
                Count = 3,
                Child = new Sample("Kid"),
                Numbers = new List<int> { 1, 2, 3 },
                Words = new List<string> { "a", "b" },
                Scores = new[] { 4, 5 },
                Children = new List<Sample> { new Sample("One") }
            };

            // The clone must copy nested objects, lists, arrays and list elements, not share them
            // with the source.
            var clone = source.CloneObject<Sample>();

            Assert.Equal("Ann", clone.Name);
            Assert.Equal(3, clone.Count);
            Assert.NotSame(source.Child, clone.Child);
            Assert.Equal("Kid", clone.Child.Name);
            Assert.NotSame(source.Numbers, clone.Numbers);
            Assert.Equal(new[] { 1, 2, 3 }, clone.Numbers);
            Assert.Equal(new[] { "a", "b" }, clone.Words);
            Assert.NotSame(source.Scores, clone.Scores);
            Assert.Equal(new[] { 4, 5 }, clone.Scores);
            Assert.NotSame(source.Children[0], clone.Children[0]);
            Assert.Equal("One", clone.Children[0].Name);
        }
    }
}
