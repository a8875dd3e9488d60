using System;
using System.Diagnostics;
using System.Reflection;

namespace BradeNor;

/// <summary>Environment.ProcessId/ProcessPath no net48, no lugar dos do Polyfill: sob Mono o módulo principal é o
/// runtime (mono-sgen), então o caminho é o do assembly de entrada, a BradeNor.exe que está rodando.</summary>
static class EnvironmentExtensions {
    extension(Environment) {
        public static int ProcessId { get { using var p = Process.GetCurrentProcess(); return p.Id; } }
        public static string ProcessPath => Assembly.GetEntryAssembly()?.Location;
    }
}
