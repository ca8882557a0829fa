/*
 * Declares the value sets for legacy exchange families, value kinds, future choice methods and
 * parameter dispositions.
 */
namespace TALRIVO.Persistence;

public enum LegacyExchangeFamily
{
    Daily, Contracts, Parameters, Accounts, Trades
}

public enum LegacyExchangeValueKind
{
    Text, Integer, Number
}

public enum LegacyFutureChoiceMethod
{
    ExactExpiry, BrokerContract
}

public enum LegacyParameterDisposition
{
    Mapped, Preserved, Invalid
}
