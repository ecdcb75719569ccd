/*
 * Compiles C# snippets at run time into in-memory assemblies and runs them. Execute gives each
 * snippet a unique class name. CompileCode places the snippet as the body of a parameterless
 * Result method returning object, inside that class in the beldeTra namespace, and compiles it
 * with the CodeDom C# provider. Execute then creates an instance and invokes Result, casting the
 * return to T. VbCompiler compiles the source files held by its base class into one assembly with
 * the Visual Basic provider.
 */
using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Reflection;
using System.Text;
using taltaTro.Hurricane.Extensions;

namespace taltaTro.Hurricane.InterOp.DotNet {
    public class RunTimeCompiler {
        // ### EVENTS ###

        public event EventHandler<CompilerOutputEventArgs> OnCompilerOutput;

        // ### METHODS ###

        public T Execute<T>(string code, Assembly[] references = null) {
            // Keeps only the first group of a new GUID, eight hex digits, so each call gets its
            // own class name: taltaTro_RunTimeCompilerObject_ followed by those digits.
            var className = string.Format("taltaTro_RunTimeCompilerObject_{0}", Guid.NewGuid().ToString().Split('-')[0]);
            var compiledAssembly = CompileCode(code, className, references);

            // A compile error gives default(T) rather than an exception; callers that need the
            // cause must subscribe to OnCompilerOutput.
            if (compiledAssembly == null) {
                return default(T);
            }

            // The name must match the namespace CompileCode writes, or CreateInstance finds no
            // type and returns null.
            var instance = compiledAssembly.CreateInstance(string.Format("beldeTra.{0}", className));

            if (instance == null) {
                return default(T);
            }

            var result = instance.GetType().GetMethod("Result").Invoke(instance, new object[] { });

            // This is a cast, not a conversion: a boxed int returned by Result cannot be read as
            // long, and the cast throws.
            return (T)result;
        }

        public Assembly CompileCode(string code, string className, Assembly[] references = null) {
            var provider = CodeDomProvider.CreateProvider("CSharp");
            var parameters = new CompilerParameters();

            // Add Default References.
            parameters.ReferencedAssemblies.Add("System.dll");
            parameters.ReferencedAssemblies.Add("System.Windows.Forms.dll");
            parameters.ReferencedAssemblies.Add("System.Core.dll");

            // Add References to compile with dynamic code.
            if (references != null) {
                foreach (var reference in references) {
                    // Each passed assembly is referenced through the path its AssemblyPath
                    // extension gives.
                    parameters.ReferencedAssemblies.Add(reference.AssemblyPath());
                }
            }

            // Asks for a class library loaded in memory, which CompiledAssembly then returns.
            parameters.CompilerOptions = "/t:library";
            parameters.GenerateInMemory = true;

            // Define object template for compiler.
            var source = new StringBuilder();

            source.AppendLine("using System;");
            source.AppendLine("using System.Collections.Generic;");
            source.AppendLine("using System.Collections.ObjectModel;");
            source.AppendLine("using System.Linq;");
            source.AppendLine("using System.Linq.Expressions;");
            source.AppendLine("using System.Windows.Forms;");
            source.AppendLine("namespace beldeTra{");
            source.AppendLine(string.Format("public class {0}{{", className));
            source.AppendLine("public object Result(){");
            // The snippet becomes the method body, so it must return an object value; it can use
            // the namespaces imported above.
            source.AppendLine(code);
            // Closes the method, the class and the namespace, in that order.
            source.AppendLine("}}}");

            // Submit Code for compiling to Compiled Object Instance.
            var results = provider.CompileAssemblyFromSource(parameters, source.ToString());

            // Supply Compiler Output.
            if (OnCompilerOutput != null) {
                // Raised on every compile, success or failure, before errors decide the return
                // value.
                var output = string.Join(Environment.NewLine, results.Output.Cast<string>());
                var errors = string.Join(Environment.NewLine, results.Errors.Cast<CompilerError>());

                var eventArgs = new CompilerOutputEventArgs {
                    Output = output,
                    Errors = errors,
                    CompilerResults = results
                };


                OnCompilerOutput(this, eventArgs);
            }


            // The Errors collection also holds warnings; only real errors make this return null.
            if (results.Errors.HasErrors) {
                return null;
            }

            return results.CompiledAssembly;
        }
    }

    public class CompilerOutputEventArgs : System.EventArgs {
        public string Output { get; set; }
        public string Errors { get; set; }
        public CompilerResults CompilerResults { get; set; }
    }

    public class VbCompiler : Compiler {
        // ### METHODS ###

        public override CompilerResults Compile() {
            var codeCompiler = new Microsoft.VisualBasic.VBCodeProvider().CreateCompiler();
            var sourceFiles = new string[SourceFiles.Count];
            var assemblies = new string[Assemblies.Count];
            SourceFiles.CopyTo(sourceFiles, 0);
            Assemblies.CopyTo(assemblies, 0);
            // Takes the referenced assembly names, the output file name and whether to include
            // debug information.
            var cp = new CompilerParameters(assemblies, OutputFilename, Debug);
            // All listed source files are compiled together into a single assembly.
            var cr = codeCompiler.CompileAssemblyFromFileBatch(cp, sourceFiles);

            return cr;
        }
    }
}
