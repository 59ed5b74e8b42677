// Stands in for Microsoft.JScript.JScriptCodeProvider, the JScript .NET CodeDom provider
// (DSCompiler.cs). No JScript compiler can be had here, so its compiler compiles nothing: every
// compile returns a CompilerResults holding one error that says so.
using System.CodeDom;
using System.CodeDom.Compiler;

namespace Microsoft.JScript
{
    public class JScriptCodeProvider : CodeDomProvider
    {
        public override ICodeCompiler CreateCompiler()
        {
            return new JScriptCompiler();
        }

        // Abstract in CodeDomProvider; DSCompiler never asks for a generator.
        public override ICodeGenerator CreateGenerator()
        {
            return null;
        }

        // ICodeCompiler has six members; each gives the same result.
        private class JScriptCompiler : ICodeCompiler
        {
            private static CompilerResults NoCompiler(CompilerParameters oParam)
            {
                CompilerResults oResults = new CompilerResults(oParam.TempFiles);
                oResults.Errors.Add(new CompilerError("", 0, 0, "", "No JScript compiler is available on this machine."));
                return oResults;
            }

            public CompilerResults CompileAssemblyFromSource(CompilerParameters oParam, string sSource) { return NoCompiler(oParam); }
            public CompilerResults CompileAssemblyFromSourceBatch(CompilerParameters oParam, string[] saSources) { return NoCompiler(oParam); }
            public CompilerResults CompileAssemblyFromFile(CompilerParameters oParam, string sFileName) { return NoCompiler(oParam); }
            public CompilerResults CompileAssemblyFromFileBatch(CompilerParameters oParam, string[] saFileNames) { return NoCompiler(oParam); }
            public CompilerResults CompileAssemblyFromDom(CompilerParameters oParam, CodeCompileUnit oUnit) { return NoCompiler(oParam); }
            public CompilerResults CompileAssemblyFromDomBatch(CompilerParameters oParam, CodeCompileUnit[] oaUnits) { return NoCompiler(oParam); }
        }
    }
}
