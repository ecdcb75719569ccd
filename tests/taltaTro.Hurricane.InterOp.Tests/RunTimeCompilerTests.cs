/*
 * Compiles and runs C# snippets as method bodies returning T, with and without extra assembly
 * references, and checks that warnings still run while syntax errors are reported and give the
 * default value.
 */
using System.Reflection;
using taltaTro.Hurricane.InterOp.DotNet;
using Xunit;

namespace taltaTro.Hurricane.InterOp.Tests
{
    public class RunTimeCompilerTests
    {
        [Fact]
        public void ExecuteRunsTheSnippetWithTheGivenReferences()
        {
            var compiler = new RunTimeCompiler();

            Assert.Equal(3, compiler.Execute<int>("return 1 + 2;"));
            Assert.Equal("Sample", compiler.Execute<string>(
                "return new taltaTro.Hurricane.InterOp.Tests.Sample().GetType().Name;",
                new Assembly[] { typeof(Sample).Assembly }));
        }

        [Fact]
        public void ASnippetThatOnlyWarnsStillRuns()
        {
            // The unused variable gives only a warning, which must not stop the snippet from
            // running.
            Assert.Equal(7, new RunTimeCompiler().Execute<int>("int unused = 5; return 7;"));
        }

        [Fact]
        public void ASyntaxErrorIsReportedAndGivesTheDefaultValue()
        {
            var compiler = new RunTimeCompiler();
            CompilerOutputEventArgs output = null;
            compiler.OnCompilerOutput += (sender, e) => output = e;

            // A failed compile returns default(int), 0, and raises OnCompilerOutput with the
            // errors.
            Assert.Equal(0, compiler.Execute<int>("return 1 +;"));
            Assert.True(output.CompilerResults.Errors.HasErrors);
            Assert.NotEmpty(output.Errors);
        }
    }
}
