/*
 * Holds one build's diagnostics and its assembly and PDB bytes; the tests expect both byte arrays
 * to be null when the build has an error.
 */
using System.Collections.Immutable;
using Microsoft.CodeAnalysis;

namespace CEScripting.CodeAnalysis
{
    public class BuildResult
    {
        public BuildResult(ImmutableArray<Diagnostic> diagnostics, byte[] compiledAssembly, byte[] compiledPdbAssembly)
        {
            Diagnostics = diagnostics;
            CompiledAssembly = compiledAssembly;
            CompiledPdbAssembly = compiledPdbAssembly;
        }

        public ImmutableArray<Diagnostic> Diagnostics { get; }

        public byte[] CompiledAssembly { get; }

        public byte[] CompiledPdbAssembly { get; }
    }
}
