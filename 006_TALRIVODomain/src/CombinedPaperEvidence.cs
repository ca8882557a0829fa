/*
 * Checks that a stored strategy observation frame is consistent when its header uses the
 * combined-account method, and defines the records that tie combined paper batches to their
 * members. ValidateFrame walks the member dispatches in priority order and rebuilds the
 * reservations each member should have seen from the drafts of earlier eligible members. It then
 * compares the frame's summary decision with the chosen member decision. Every equality check on
 * reservations and decisions compares JSON serialization text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace TALRIVO.Domain;

public static class CombinedObservationContract
{
	public static void ValidateFrame(
		StrategyObservationHeader header,
		StrategyObservationFrame frame)
	{
		bool combined =
			header.Method ==
				"committed-combined-account-priority-v4";
		StrategyObservationDecision? decision =
			frame.Decision;
		// Frames with no decision pass without checks.
		if (decision is null) return;
		// Non-combined headers must not carry a combined block.
		if (!combined)
		{
			if (decision.Combined is not null)
				throw new InvalidDataException(
					"Combined evidence requires the combined " +
						"observation format.");
			return;
		}
		CombinedObservationDecision? composite =
			decision.Combined;
		// There must be one or two dispatches, and the priority must match the configured strategy
		// priority and be a defined enum value.
		if (composite is null ||
			composite.Dispatches is not
				{ Count: > 0 and <= 2 } ||
			composite.Priority !=
				header.Configuration.Signals.StrategyPriority ||
			!Enum.IsDefined(composite.Priority) ||
			header.Configuration.CombinedLabels is not { } labels ||
			frame.Context is null)
			throw new InvalidDataException(
				"Missing combined account priority or " +
					"member decisions.");

		BacktestStrategy[] expected = composite.Priority ==
			BacktestStrategyPriority.FutureTrendFollowing ?
				[
					BacktestStrategy.FutureTrendFollowing,
					BacktestStrategy.AutoTrade
				] :
				[
					BacktestStrategy.AutoTrade,
					BacktestStrategy.FutureTrendFollowing
				];
		var priorDrafts = new List<BracketDraft>();
		int previous = -1;
		foreach (CombinedObservationDispatch dispatch in
			composite.Dispatches)
		{
			// IndexOf gives -1 for a strategy absent from expected, and this fails the order check
			// because previous starts at -1. With expected [FutureTrendFollowing, AutoTrade],
			// AutoTrade then FutureTrendFollowing gives 1 then 0 and throws, and two dispatches of
			// one strategy throw as well.
			int index =
				Array.IndexOf(expected, dispatch.Strategy);
			string label =
				dispatch.Strategy ==
					BacktestStrategy.FutureTrendFollowing ?
						labels.FutureTrend :
						labels.AutoTrade;
			if (index <= previous ||
				dispatch.StrategyLabel != label)
				throw new InvalidDataException(
					"Combined member order, ownership or " +
						"prior reservations differ.");
			StrategyObservationDecision member =
				dispatch.Decision;
			// Each member may carry only the payload of its own strategy, and any draft must
			// belong to the configured account and this label. Its reservations must equal exactly
			// the drafts added by earlier eligible members.
			if (member is null ||
				member.Combined is not null ||
				member.FutureTrend is null !=
					(dispatch.Strategy !=
						BacktestStrategy.FutureTrendFollowing) ||
				member.AutoTrade is null !=
					(dispatch.Strategy !=
						BacktestStrategy.AutoTrade) ||
				member.Draft is { } memberDraft &&
					(memberDraft.Account !=
						header.Configuration.Account ||
					 memberDraft.Strategy !=
						dispatch.StrategyLabel) ||
				JsonSerializer.Serialize
					(dispatch.ReservationsBefore) !=
					JsonSerializer.Serialize(priorDrafts))
				throw new InvalidDataException(
					"Combined member order, ownership or " +
						"prior reservations differ.");
			previous = index;
			if (member.Disposition ==
				StrategyObservationDisposition.Eligible)
			{
				if (!frame.ProposalsEnabled ||
					member.Draft is null ||
					member.Risk is not { Allowed: true } ||
					member.Reasons.Count != 0)
					throw new InvalidDataException(
						"An admissible combined proposal needs " +
							"its enabled, accepted risk proof.");
				priorDrafts.Add(member.Draft);
			}
		}

		// The summary mirrors the first eligible member, or the first dispatch when no member is
		// eligible.
		CombinedObservationDispatch primary =
			composite.Dispatches.FirstOrDefault(d =>
				d.Decision.Disposition ==
					StrategyObservationDisposition.Eligible) ??
						composite.Dispatches[0];
		StrategyObservationDecision summary =
			decision with { Combined = null };
		if (JsonSerializer.Serialize(summary) !=
			JsonSerializer.Serialize(primary.Decision))
			throw new InvalidDataException(
				"Combined summary differs from its ordered " +
					"decisions.");
	}
}

public sealed record CombinedPaperMemberSource(
	[property: JsonRequired] string BatchId,
	[property: JsonRequired] int Member,
	[property: JsonRequired] BacktestStrategy Strategy,
	[property: JsonRequired] string Label);

public sealed record CombinedPaperBatchEvidence(
	[property: JsonRequired] string Id,
	[property: JsonRequired] string ObservationPath,
	[property: JsonRequired] StrategyObservationFrame Frame,
	[property: JsonRequired] int Member);
