/*
 * Two delta display choices, percentage or points. The default is Percentage.
 */
namespace TALRIVO.Domain;

public enum DeltaDisplayMode
{
    Percentage = 0,
    Points = 1
}
