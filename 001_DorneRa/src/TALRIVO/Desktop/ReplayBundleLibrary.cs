/*
 * Positional record carrying two directory paths and a read-only list of protected files.
 */
using System.Collections.Generic;

namespace TALRIVO.Desktop;

public sealed record ReplayBundleLibrary(string Directory, string BundleDirectory, IReadOnlyList<string> ProtectedFiles);
