/*
 * Holds a name and a value as text, compared by value.
 */
using System.Runtime.CompilerServices;

namespace DorneRa.Desktop.ViewModels;

public sealed record OperatorVariable(string Name, string Value);
