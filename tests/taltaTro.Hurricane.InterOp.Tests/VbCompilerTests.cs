/*
 * Compiles Visual Basic source through VbCompiler into the per-test folder and checks both
 * outcomes. A valid class must give a DLL that can be loaded, instantiated and called by
 * reflection. A reference to an undeclared name must be reported as an error, with no DLL left
 * behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using taltaTro.Hurricane.InterOp.DotNet;
using Xunit;

namespace taltaTro.Hurricane.InterOp.Tests
{
    /// <summary>
    /// Under Mono, VBCodeProvider runs `vbnc` from PATH: the stand-in in stubs/.
    /// </summary>
    public class VbCompilerTests : TemporaryFolderTest
    {
        /// <summary>
        /// Writes the source to Calculator.vb and returns a compiler that references System.dll and
        /// writes Calculator.dll. Both tests reuse these names, and that works because xUnit
        /// creates a new class instance, and so a new folder, for each test.
        /// </summary>
        private VbCompiler CompilerFor(string source)
        {
            var sourceFile = Path.Combine(_folder, "Calculator.vb");
            File.WriteAllText(sourceFile, source);
            return new VbCompiler
            {
                SourceFiles = new List<string> { sourceFile },
                Assemblies = new List<string> { "System.dll" },
                OutputFilename = Path.Combine(_folder, "Calculator.dll")
            };
        }

        [Fact]
        public void AVisualBasicClassIsCompiledToALoadableDll()
        {
            var results = CompilerFor("Public Class Calculator\n  Public Function Twice(x As Integer) As Integer\n    Return 2 * x\n  End Function\nEnd Class\n").Compile();

            Assert.False(results.Errors.HasErrors);
            var calculator = Assembly.LoadFrom(Path.Combine(_folder, "Calculator.dll")).CreateInstance("Calculator");
            // Twice(21) must give 42, which comes back boxed from Invoke and is compared by value.
            Assert.Equal(42, calculator.GetType().GetMethod("Twice").Invoke(calculator, new object[] { 21 }));
        }

        [Fact]
        public void ASourceErrorIsReportedAndNoDllWritten()
        {
            var results = CompilerFor("Public Class Calculator\n  Public Function Twice() As Integer\n    Return undeclared\n  End Function\nEnd Class\n").Compile();

            Assert.True(results.Errors.HasErrors);
            Assert.False(File.Exists(Path.Combine(_folder, "Calculator.dll")));
        }
    }
}
