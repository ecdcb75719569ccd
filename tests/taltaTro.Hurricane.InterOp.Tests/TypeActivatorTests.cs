/*
 * Checks two activators that find implementations of an interface and create instances of them.
 * The first test builds an in-process activator with constructor arguments. It expects Start to
 * create exactly one instance, of the type whose constructor takes one string, and to raise
 * HasInstanceLoaded with that same object. The second test compiles a plugin assembly with CodeDOM
 * into a nested folder beside a file that is not an assembly. It expects Start with a folder and a
 * file pattern to create the plugin's type, and TryLoad to reject the other file.
 */
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using taltaTro.Hurricane.InterOp.Reflection;
using Xunit;

namespace taltaTro.Hurricane.InterOp.Tests
{
    public interface IGreeter
    {
        string Name { get; }
    }

    public class NamedGreeter : IGreeter
    {
        public NamedGreeter(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class PlainGreeter : IGreeter
    {
        public string Name => "plain";
    }

    public abstract class AbstractGreeter : IGreeter
    {
        public abstract string Name { get; }
    }

    public interface IPlugin
    {
        string Describe();
    }

    public class TypeActivatorTests
    {
        [Fact]
        public void StartCreatesTheImplementationsThatTakeTheArguments()
        {
            var raised = new List<IGreeter>();
            // Only NamedGreeter is expected from one string argument, because PlainGreeter has no
            // such constructor and AbstractGreeter is abstract.
            var activator = new TypeActivator<IGreeter>("Ann");
            activator.HasInstanceLoaded += (sender, e) => raised.Add(e.Instance);

            activator.Start();

            var instance = Assert.Single(activator.LoadedTypeInstances);
            Assert.IsType<NamedGreeter>(instance);
            Assert.Equal("Ann", instance.Name);
            // Comparing the event log with the instance list means exactly one event must have
            // carried the very object that was created.
            Assert.Equal(new[] { instance }, raised);
        }

        [Fact]
        public void ExternalAssembliesMatchingThePatternAreLoadedAndTheirTypesCreated()
        {
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var pluginFolder = Directory.CreateDirectory(Path.Combine(folder, "nested")).FullName;
            try
            {
                // The plugin references this test assembly so its class can implement IPlugin, and
                // its file name matches the pattern passed to Start.
                var parameters = new CompilerParameters(
                    new[] { "System.dll", typeof(IPlugin).Assembly.Location },
                    Path.Combine(pluginFolder, "Hello.Plugin.dll"));
                var results = CodeDomProvider.CreateProvider("CSharp").CompileAssemblyFromSource(parameters,
                    "public class HelloPlugin : taltaTro.Hurricane.InterOp.Tests.IPlugin { public string Describe() { return \"hello\"; } }");
                Assert.False(results.Errors.HasErrors);
                // NotAPlugin.dll does not match *.Plugin.dll, so Start skips it and only the
                // explicit TryLoad call reaches it.
                File.WriteAllText(Path.Combine(pluginFolder, "NotAPlugin.dll"), "not an assembly");

                var activator = new ExternalTypeActivator<IPlugin>();
                // The plugin sits one folder below the one passed here, so the search must include
                // subfolders.
                activator.Start(folder, "*.Plugin.dll");

                Assert.Equal("hello", Assert.Single(activator.LoadedTypeInstances).Describe());
                Assert.False(activator.TryLoad(Path.Combine(pluginFolder, "NotAPlugin.dll")));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
