/*
 * Carries one broker market message: a required ingress stamp plus four optional payload slots,
 * and Validate demands that exactly one slot is set. The slots are init-only and nothing checks
 * them at construction, so callers must call Validate to enforce the identity and single-payload
 * rules.
 */
using System;

namespace TALRIVO.Domain;

public sealed record BrokerMarketEvent
	: BrokerMarketMessage
{
	private readonly MarketIngressStamp ingress;
	private readonly QuoteTick? quote;
	private readonly RealtimeBarSnapshot? bar;
	private readonly TradePrint? trade;
	private readonly MarketDepthSnapshot? depth;

	public BrokerMarketEvent
		(MarketIngressStamp Ingress)
		: base()
	{
		ingress = Ingress;
	}

	public MarketIngressStamp Ingress
	{
		get
		{
			return ingress;
		}
		init
		{
			ingress = value;
		}
	}

	public QuoteTick? Quote
	{
		get
		{
			return quote;
		}
		init
		{
			quote = value;
		}
	}

	public RealtimeBarSnapshot? Bar
	{
		get
		{
			return bar;
		}
		init
		{
			bar = value;
		}
	}

	public TradePrint? Trade
	{
		get
		{
			return trade;
		}
		init
		{
			trade = value;
		}
	}

	public MarketDepthSnapshot? Depth
	{
		get
		{
			return depth;
		}
		init
		{
			depth = value;
		}
	}

	public void Deconstruct(out MarketIngressStamp Ingress)
	{
		Ingress = this.Ingress;
	}

	/// <summary>
	/// Throws ArgumentException on the first broken rule and returns normally when the event is
	/// usable; a default ReceivedAtUtc counts as missing.
	/// </summary>
	public void Validate()
	{
		if (Ingress is null
			|| string.IsNullOrWhiteSpace
				(Ingress.StreamId)
			|| Ingress.Sequence <= 0
			|| Ingress.ReceivedAtUtc ==
				default)
			throw new ArgumentException(
				"Market ingress identity is invalid.");
		// Counts the non-null payloads: Quote and Trade both set gives 2 and fails, and no payload
		// set gives 0 and fails.
		if ((Quote is null ? 0 : 1) +
			(Bar is null ? 0 : 1) +
			(Trade is null ? 0 : 1) +
			(Depth is null ? 0 : 1) !=
			1)
			throw new ArgumentException(
				"A market event must contain exactly " +
					"one payload.");
		MarketDepthSnapshot? depth = Depth;
		// A reset snapshot must arrive with an empty level list.
		if (depth is not null &&
			depth.IsReset &&
			depth.Levels.Count != 0)
			throw new ArgumentException(
				"A market depth reset cannot contain " +
					"book levels.");
	}
}
