/*
 * Checks NotifierLogger's level filter and exception logging, and UtilsforMongo's cached
 * connection string and focus. Each case reads the log file that Setup places under the instance
 * folder.
 */
using System;
using System.Reflection;
using System.Text.RegularExpressions;
using GALLANIX.WebHandler.AlertClient;
using XmlManagedMsg;
using Xunit;

public class LogAndConnectionTests
{
	[Fact]
	public void DebugLvlWritesOnlyUpToTheLevelSettingAndExceptionsAlways()
	{
		string mark = Guid.NewGuid().ToString();
		NotifierLogger logger = new NotifierLogger();
		Environment.SetEnvironmentVariable("CV_LOG_LEVEL", "3");
		logger.DebugLvl("Fn", 3, "kept {0}", mark);
		logger.DebugLvl("Fn", 4, "dropped {0}", mark);
		// With the level set to 0, the check below shows that exceptions are written whatever the
		// level setting.
		Environment.SetEnvironmentVariable("CV_LOG_LEVEL", "0");
		logger.LogException("Fn", new InvalidOperationException("boom " + mark));
		// Restores the level that Setup sets for the other cases.
		Environment.SetEnvironmentVariable("CV_LOG_LEVEL", "5");

		string log = Setup.Log();
		Assert.Contains("kept " + mark, log);
		Assert.DoesNotContain("dropped " + mark, log);
		Assert.Contains("Exception Message [boom " + mark + "]", log);
	}

	[Fact]
	public void ConnectionStringIsFetchedUntilNotEmptyThenCachedAndLoggedEncrypted()
	{
		// Clearing the private cache through reflection makes the next use fetch the string from
		// the setting again.
		typeof(UtilsforMongo).GetField("connectionString", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "");
		string before = Setup.Log();
		try
		{
			Environment.SetEnvironmentVariable("MONGODB_CONNECTION_STRING", "");
			Assert.Equal("Connection string for mongodb is empty", Assert.Throws<Exception>(() => new CvAlertDetectedData()).Message);
			CvAlertNotiData.SendAlert(AlertType.NOTI_SHAREALERT, default, "<ShareAlertNotificationMsg />");

			Environment.SetEnvironmentVariable("MONGODB_CONNECTION_STRING", Setup.ConnectionString);
			new CvAlertDetectedData();
			Environment.SetEnvironmentVariable("MONGODB_CONNECTION_STRING", "");
			new CvAlertDetectedData();
		}
		finally
		{
			Environment.SetEnvironmentVariable("MONGODB_CONNECTION_STRING", Setup.ConnectionString);
		}

		string log = Setup.Log().Substring(before.Length);
		Assert.Contains("Exception Message [Connection string for mongodb is empty]", log);
		// Three fetches are logged: the two that find the setting empty and the one that gets the
		// server's string. The last constructor takes the cached string and logs none, though the
		// setting is empty again.
		Assert.Equal(3, Regex.Matches(log, @"Mongo Connection string \[").Count);
		Assert.DoesNotContain(Setup.ConnectionString, log);
	}

	[Fact]
	public void FocusIsFetchedOnceAndNamesTheLogFolder()
	{
		// Logging first makes the focus be read now, so changing CV_INSTANCE afterwards does not
		// change what getFocus returns.
		new NotifierLogger().LogException("Focus", new Exception("focus check"));
		Environment.SetEnvironmentVariable("CV_INSTANCE", "Other");
		string focus = UtilsforMongo.getFocus();
		Environment.SetEnvironmentVariable("CV_INSTANCE", Setup.Instance);

		Assert.Equal(Setup.Instance, focus);
		Assert.Contains("focus check", Setup.Log());
	}
}
