/*
 * Reports the outcome of adding a workspace as Added or Duplicate, with Added as the default.
 */
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

public enum WorkspaceAddWorkflowResultKind
{
    Added,
    Duplicate
}
