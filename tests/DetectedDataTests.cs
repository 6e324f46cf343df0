/*
 * Checks CvAlertDetectedData against the in-memory server. Each case clears both sets through
 * Setup.Alerts, adds alerts, then asserts on ids, stored times, the split between the NEW set and
 * the digest set, and removal. All cases share one store, so they rely on the assembly's disabled
 * parallel runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CVGuiMsg;
using GALLANIX.WebHandler.AlertClient;
using GALLANIX.WebHandler.AlertClient.Model;
using Xunit;

public class DetectedDataTests
{
	private readonly CvAlertDetectedData data = new CvAlertDetectedData();

	private static DetectedAlertsInfo Alert(AlertState state = AlertState.NEW)
	{
		return new DetectedAlertsInfo { alertStatus = (int)state };
	}

	/// <summary>
	/// Adds a NEW and an INDIGEST alert, then, after the time it returns, one alert in the state given.
	/// </summary>
	private DateTime AddBothSetsThenOneAfterCut(AlertState after)
	{
		data.AddDetectedAlertsInfo(new List<DetectedAlertsInfo> { Alert(), Alert(AlertState.INDIGEST) });
		// The pauses on both sides keep the first two creation times clearly before the returned
		// cut and the last one clearly after it.
		Thread.Sleep(20);
		DateTime cut = DateTime.UtcNow;
		Thread.Sleep(20);
		data.AddDetectedAlertsInfo(Alert(after));
		return cut;
	}

	[Fact]
	public void AddGivesConsecutiveIdsAndBothTimes()
	{
		Setup.Alerts(data, clear: true);
		// The one-second margin is needed because stored BSON dates keep only milliseconds, so a
		// truncated time could fall just under a bound taken right before the add.
		DateTime before = DateTime.UtcNow.AddSeconds(-1);
		data.AddDetectedAlertsInfo(Alert());
		data.AddDetectedAlertsInfo(new List<DetectedAlertsInfo> { Alert(), Alert() });
		data.AddDetectedAlertsInfo(new List<DetectedAlertsInfo>());

		List<DetectedAlertsInfo> stored = Setup.Alerts(data).OrderBy(a => a._id).ToList();
		Assert.Equal(3, stored.Count);
		// Ids are checked as offsets from the first, because clearing does not reset the counter:
		// a first id of 8 must be followed by 9 and 10. The empty list adds nothing, so the count
		// stays 3.
		Assert.Equal(new[] { 1, 2 }, stored.Skip(1).Select(a => a._id - stored[0]._id));
		Assert.All(stored, a => Assert.True(a.createdTime > before && a.updatedTime > before));

		Setup.Alerts(data, clear: true);
		// Four threads adding five alerts each must give 20 different ids.
		Thread[] threads = Enumerable.Range(0, 4).Select(_ => new Thread(() => data.AddDetectedAlertsInfo(new List<DetectedAlertsInfo> { Alert(), Alert(), Alert(), Alert(), Alert() }))).ToArray();
		Array.ForEach(threads, thread => thread.Start());
		Array.ForEach(threads, thread => thread.Join());
		Assert.Equal(20, Setup.Alerts(data).Select(a => a._id).Distinct().Count());
	}

	[Fact]
	public void GetSplitsDigestSetAndCreationTime()
	{
		Setup.Alerts(data, clear: true);
		// An empty store answers null, not an empty sequence.
		Assert.Null(data.GetDetectedAlerts(DateTime.UtcNow.AddDays(1), false));
		DateTime cut = AddBothSetsThenOneAfterCut(AlertState.NEW);

		Assert.Equal(AlertState.NEW, (AlertState)Assert.Single(data.GetDetectedAlerts(cut, false)).alertStatus);
		Assert.Equal(AlertState.INDIGEST, (AlertState)Assert.Single(data.GetDetectedAlerts(cut, true)).alertStatus);
		// A cut a day ahead also takes the NEW alert added after the earlier cut, so both NEW
		// alerts come back and the INDIGEST one does not.
		Assert.Equal(2, data.GetDetectedAlerts(DateTime.UtcNow.AddDays(1), false).Count());
	}

	[Fact]
	public void UpdateDigestStatusMovesOnlyThoseIds()
	{
		Setup.Alerts(data, clear: true);
		data.AddDetectedAlertsInfo(new List<DetectedAlertsInfo> { Alert(), Alert(), Alert() });
		List<int> ids = Setup.Alerts(data).Select(a => a._id).OrderBy(id => id).ToList();

		data.UpdateDigestStatus(ids.Take(2).ToList());

		DateTime later = DateTime.UtcNow.AddDays(1);
		Assert.Equal(ids.Take(2), data.GetDetectedAlerts(later, true).Select(a => a._id).OrderBy(id => id));
		Assert.Equal(ids[2], Assert.Single(data.GetDetectedAlerts(later, false))._id);
	}

	[Fact]
	public void RemoveBySetTakesOnlyThatSetBeforeTheTime()
	{
		Setup.Alerts(data, clear: true);
		DateTime cut = AddBothSetsThenOneAfterCut(AlertState.INDIGEST);

		data.RemoveDetectedAlerts(cut, true);

		List<DetectedAlertsInfo> left = Setup.Alerts(data);
		Assert.Equal(2, left.Count);
		Assert.Single(left, a => a.alertStatus == (int)AlertState.NEW);
		Assert.Single(left, a => a.alertStatus == (int)AlertState.INDIGEST && a.createdTime > cut);
	}

	[Fact]
	public void RemoveByIdsTakesThoseIdsOnly()
	{
		Setup.Alerts(data, clear: true);
		data.AddDetectedAlertsInfo(new List<DetectedAlertsInfo> { Alert(), Alert(AlertState.INDIGEST), Alert() });
		List<int> ids = Setup.Alerts(data).Select(a => a._id).OrderBy(id => id).ToList();

		// The first two are removed even with DateTime.MinValue as the time, so this overload does
		// not hold alerts back by creation time.
		data.RemoveDetectedAlerts(DateTime.MinValue, ids.Take(2).ToList());

		Assert.Equal(ids[2], Assert.Single(Setup.Alerts(data))._id);
	}
}
