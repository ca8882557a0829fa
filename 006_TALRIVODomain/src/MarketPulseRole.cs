/*
 * Six fixed market pulse roles, from Cac40 to Bitcoin, numbered 0 to 5.
 */
namespace TALRIVO.Domain;

public enum MarketPulseRole
{
    Cac40 = 0,
    DowJones = 1,
    EurUsd = 2,
    Oil = 3,
    Gold = 4,
    Bitcoin = 5
}
