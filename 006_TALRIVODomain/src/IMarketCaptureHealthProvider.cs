/*
 * Contract that reports market capture health as read-only queue snapshots.
 */
using System.Collections.Generic;

namespace TALRIVO.Domain;
public interface IMarketCaptureHealthProvider{IReadOnlyList<MarketCaptureQueueSnapshot> GetMarketCaptureHealth();}
