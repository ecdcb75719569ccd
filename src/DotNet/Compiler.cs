/*
 * Holds the inputs of a compile run: referenced assemblies, source files, a debug flag and an
 * output file name, and an abstract Compile that returns CompilerResults.
 */
using System.Collections.Generic;
using System.CodeDom.Compiler;

namespace taltaTro.Hurricane.InterOp.DotNet
{
    public abstract class Compiler
    {
        public List<string> Assemblies { get; set; }
        public List<string> SourceFiles { get; set; }
        public bool Debug { get; set; }
        public string OutputFilename { get; set; }

        abstract public CompilerResults Compile();
    }
}
