/*
 * States of a broker operation. The default value is Pending.
 */
namespace TALRIVO.Domain;

public enum BrokerOperationState
{
    Pending = 0,
    Running = 1,
    Succeeded = 2,
    Failed = 3,
    Skipped = 4
}
