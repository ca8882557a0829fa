/*
 * Outcomes of a feed subscription request. The default value is Accepted.
 */
namespace TALRIVO.Domain;

public enum BrokerFeedSubscriptionState
{
    Accepted = 0,
    AlreadyActive = 1,
    Skipped = 2,
    Failed = 3
}
