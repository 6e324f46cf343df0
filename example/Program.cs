// The library's example: sends each alert XML file named on the command line as a share alert, then
// reads the stored alerts, marks them as digest and removes the digest set, as a caller does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GALLANIX.WebHandler.AlertClient;
using GALLANIX.WebHandler.AlertClient.Model;
using XmlManagedMsg;

foreach (string file in args)
	CvAlertNotiData.SendAlert(AlertType.NOTI_SHAREALERT, default, File.ReadAllText(file));

CvAlertDetectedData data = new CvAlertDetectedData();
List<DetectedAlertsInfo> alerts = data.GetDetectedAlerts(DateTime.UtcNow, false)?.ToList() ?? [];
Print("New alerts", alerts);
data.UpdateDigestStatus(alerts.Select(alert => alert._id).ToList());
Print("Digest set", data.GetDetectedAlerts(DateTime.UtcNow, true));
data.RemoveDetectedAlerts(DateTime.UtcNow, true);
Print("Left after removing the digest set", (data.GetDetectedAlerts(DateTime.UtcNow, false) ?? []).Concat(data.GetDetectedAlerts(DateTime.UtcNow, true) ?? []));

static void Print(string title, IEnumerable<DetectedAlertsInfo> alerts)
{
	Console.WriteLine(title + ":");
	foreach (DetectedAlertsInfo alert in alerts ?? [])
		Console.WriteLine($"  #{alert._id} user {alert.user.userName} ({alert.user.userId}), status {(CVGuiMsg.AlertState)alert.alertStatus}, shares [{string.Join(", ", alert.genericEntities.Select(share => share.shareId + " " + share.shareName))}], properties [{string.Join(", ", alert.properties.Select(property => property.Key + "=" + property.Value))}]");
}
