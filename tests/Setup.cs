using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using GALLANIX.WebHandler.AlertClient;
using GALLANIX.WebHandler.AlertClient.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the stand-in MongoDB server on a free loopback port and points the settings at it and at
/// a log folder of this run, before any test.
/// </summary>
internal static class Setup
{
	internal const string Instance = "TestInstance";
	internal static readonly string LogDir = Path.Combine(Path.GetTempPath(), "alertclient-tests-" + Guid.NewGuid());
	internal static string ConnectionString;

	[ModuleInitializer]
	internal static void Start()
	{
		int port = ((IPEndPoint)MongoServer.Start(0).LocalEndpoint).Port;
		ConnectionString = "mongodb://127.0.0.1:" + port;
		Environment.SetEnvironmentVariable("MONGODB_CONNECTION_STRING", ConnectionString);
		Environment.SetEnvironmentVariable("CV_LOG_DIR", LogDir);
		Environment.SetEnvironmentVariable("CV_INSTANCE", Instance);
		Environment.SetEnvironmentVariable("CV_LOG_LEVEL", "5");
	}

	internal static string Log()
	{
		string file = Path.Combine(LogDir, Instance, "CvAlerts.log");
		return File.Exists(file) ? File.ReadAllText(file) : "";
	}

	/// <summary>
	/// Every stored alert, both sets, after removing them all when clear is set.
	/// </summary>
	internal static List<DetectedAlertsInfo> Alerts(CvAlertDetectedData data, bool clear = false)
	{
		DateTime later = DateTime.UtcNow.AddDays(1);
		if (clear)
		{
			data.RemoveDetectedAlerts(later, true);
			data.RemoveDetectedAlerts(later, false);
		}
		return (data.GetDetectedAlerts(later, false) ?? []).Concat(data.GetDetectedAlerts(later, true) ?? []).ToList();
	}
}
