/*
 * Settings record holding a required base URI and a boolean flag that stays false unless set.
 */
namespace TALRIVO.Commercial;

public sealed record CommercialApiOptions
{
    public required Uri BaseUri { get; init; }

    public bool AllowInsecureLoopbackForDevelopment { get; init; }
}
