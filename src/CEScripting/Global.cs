using System;

namespace CECommon
{
    // The caller that loads a project sets these; Scripting reads them.
    public static class Global
    {
        public static string LoadedProjectFolder { get; set; }

        // Names the built scripts DLL and is looked for in loaded assemblies' full names.
        public static Guid LoadedConfigId { get; set; }

        public static bool IsDesignerModeAdvanced { get; set; }
    }
}
