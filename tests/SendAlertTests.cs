/*
 * Sends share alerts as XML through CvAlertNotiData.SendAlert and reads back what
 * CvAlertDetectedData stored. A full message becomes one NEW alert with its user, shares and
 * properties. Another alert type, a missing part or malformed XML stores nothing and leaves a line
 * in the log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CVGuiMsg;
using CvEntitiesMsg;
using GALLANIX.WebHandler.AlertClient;
using GALLANIX.WebHandler.AlertClient.Model;
using XmlManagedMsg;
using Xunit;

public class SendAlertTests
{
	private const string Activity = "<activity userId=\"7\" userName=\"alice\" type=\"2\" fileName=\"plan.docx\" parentName=\"\" itemGuid=\"i-1\" parentGuid=\"\" />";
	private const string Shares = "<shares shareId=\"11\" shareName=\"Team\" /><shares shareId=\"12\" shareName=\"Board\" />";
	private readonly CvAlertDetectedData data = new CvAlertDetectedData();

	private static string Msg(string content)
	{
		return "<ShareAlertNotificationMsg>" + content + "</ShareAlertNotificationMsg>";
	}

	[Fact]
	public void ShareAlertIsStoredWithUserSharesAndProperties()
	{
		Setup.Alerts(data, clear: true);
		// A blank alert stored first gives the last id, so the alert sent next must take that id
		// plus one.
		data.AddDetectedAlertsInfo(new DetectedAlertsInfo());
		int lastId = Setup.Alerts(data).Single()._id;

		CvAlertNotiData.SendAlert(AlertType.NOTI_SHAREALERT, (AlertCriteriaType)3, Msg(Activity + Shares));

		DetectedAlertsInfo alert = Setup.Alerts(data).Single(a => a._id != lastId);
		Assert.Equal(lastId + 1, alert._id);
		Assert.Equal((int)AlertType.NOTI_SHAREALERT, alert.alertType);
		Assert.Equal(3, alert.alertCriteria);
		Assert.Equal((7, "alice"), (alert.user.userId, alert.user.userName));
		Assert.Equal(new[] { (11, "Team"), (12, "Board") }, alert.genericEntities.Select(e => (e.shareId, e.shareName)));
		Assert.All(alert.genericEntities, e => Assert.Equal(EntityType.ENTITY_SHAREINFO, e._type_));
		Assert.Equal((int)AlertState.NEW, alert.alertStatus);
		Assert.True(alert.createdTime > DateTime.UtcNow.AddMinutes(-1) && alert.updatedTime > DateTime.UtcNow.AddMinutes(-1));
		// Only these four become properties: parentName is kept though empty, while the empty
		// parentGuid and the absent oldFileName and versionGuid add none.
		Dictionary<CvAlertPropertyType, string> expected = new Dictionary<CvAlertPropertyType, string>
		{
			{ CvAlertPropertyType.EDGE_ACTIVITYTYPE, "2" },
			{ CvAlertPropertyType.EDGE_FILENAME, "plan.docx" },
			{ CvAlertPropertyType.EDGE_PARENTNAME, "" },
			{ CvAlertPropertyType.EDGE_ENTITYGUID, "i-1" }
		};
		Assert.Equal(expected, alert.properties);
	}

	[Fact]
	public void OtherAlertTypeIsOnlyLogged()
	{
		Setup.Alerts(data, clear: true);
		// Type 0 is not NOTI_SHAREALERT, so the message is only logged, with its type and criteria
		// as numbers.
		CvAlertNotiData.SendAlert((AlertType)0, (AlertCriteriaType)4, Msg(Activity + Shares));

		Assert.Empty(Setup.Alerts(data));
		Assert.Contains("Not processing alert data for alert Type [0] and criteria [4]", Setup.Log());
	}

	/// <summary>
	/// Shares alone leave activity null, activity alone leaves shares null, and an unclosed element
	/// makes the XML reader throw. Each case stores nothing, and the throw is caught and logged
	/// rather than passed out of SendAlert.
	/// </summary>
	[Theory]
	[InlineData(Shares, "since activity is null")]
	[InlineData(Activity, "since shares List is null")]
	[InlineData(Activity + "<shares", "Exception Message [")]
	public void IncompleteOrBadAlertStoresNothing(string content, string logged)
	{
		Setup.Alerts(data, clear: true);
		string before = Setup.Log();

		CvAlertNotiData.SendAlert(AlertType.NOTI_SHAREALERT, (AlertCriteriaType)1, Msg(content));

		Assert.Empty(Setup.Alerts(data));
		Assert.Contains(logged, Setup.Log().Substring(before.Length));
	}
}
