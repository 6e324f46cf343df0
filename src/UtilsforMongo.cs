/*
 * Caches process-wide settings for the alert store and provides logging: the instance focus and
 * the MongoDB connection string are fetched once into static fields with double-checked locking,
 * and NotifierLogger shares one lazily created logger across all its instances, set up with that
 * focus on first use.
 */
using System;
using System.Web;
using GALLANIX.WebServer.Handlers;
using GALLANIX.WebServer.Services;
using MongoDB.Driver;
using AppMgrCppSharp;
using CVWebLibStandard;

namespace GALLANIX.WebHandler.AlertClient
{
	public class UtilsforMongo : CVWebHandlerBase
	{
		public static string instance = "";
		private static Object lockObjForFocus = new Object();
		private static String connectionString = "";
		private static Object lockObjForConnInfo = new Object();

		public static string getFocus()
		{
			// Unlocked fast path; the recheck inside the lock lets only the first caller fetch the
			// focus, and an empty result is fetched again on the next call.
			if (!string.IsNullOrEmpty(instance))
				return instance;

			lock (lockObjForFocus)
			{
				if (string.IsNullOrEmpty(instance))
					instance = CVFocusCppSharp.getInstanceFocus();
			}
			return instance;
		}

		internal static String GetMongoConnectionInfo()
		{
			if (!string.IsNullOrEmpty(connectionString))
			{
				return connectionString;
			}

			String functionName = "GetMongoConnectionInfo";

			// Protect it for multi-threading environment
			// Call single time at startup
			lock(lockObjForConnInfo)
			{
				if (string.IsNullOrEmpty(connectionString))
				{
					// Resolved through the service lookup of a throwaway handler instance.
					connectionString = new UtilsforMongo().GetService<ICVMongoDBContext>().GetMongoDBConnectionString();
					NotifierLogger logger = new NotifierLogger();
					string enc = "";
					int nRes = 0;
					CVPasswordCppSharp enDe = new CVPasswordCppSharp();
					// Only the encrypted form is logged; a positive result is taken as success,
					// and otherwise the string itself is not written.
					nRes = enDe.encryptStrong(connectionString, ref enc);
					if (nRes > 0)
						logger.DebugLvl(functionName, 1, "Mongo Connection string [{0}] received. ", enc);
					else
						logger.DebugLvl(functionName, 1, "Error in encrypting Mongo Connection string for printing in logs.");
				}
			}
			return connectionString;
		}
	}

	public class NotifierLogger
	{
		private ulong _oJobId = 0;
		private static Object lockObj = new Object();
		private static EvDebugStandardWrapper _logger = null;
		private const string DEFAULTSTRING = "###";

		public ulong oJobId
		{
			get
			{
				if (_oJobId < 0)
					_oJobId = 0;
				return _oJobId;
			}
			set
			{
				_oJobId = value;
			}
		}

		/// <summary>
		/// Helper to get the logged in user name
		/// </summary>
		private string GetLoggedinUser()
		{
			return DEFAULTSTRING;
		}

		/// <summary>
		/// The first log call from anywhere triggers getFocus and the LogUtil setup.
		/// </summary>
		public static EvDebugStandardWrapper Logger
		{
			get
			{
				if (_logger == null)
				{
					lock (lockObj)
					{
						if (_logger == null)
						{
							String focus = UtilsforMongo.getFocus();
							LogUtil.Initialize("CvAlerts", focus, true);
							_logger = LogUtil.getLogger("CvAlerts");
						}
					}
				}
				return _logger;
			}
		}

		public void DebugLvl(string function, int DebugLvl, string umessage, params Object[] argList)
		{
			// Lower levels are more important: a level 1 message passes whenever the configured
			// level is at least 1, and a level 5 message only at 5 or more.
			if(Logger.GetLogLevel() >= DebugLvl)
			{
				Logger.LogModuleFunction(DebugLvl, GetLoggedinUser(), function, oJobId, umessage, argList);
			}
		}

		/// <summary>
		/// Writes each non-null part at level 0 on its own line, with no level check.
		/// </summary>
		public void LogException(string function, Exception exObj)
		{
			if (exObj.Message != null)
				Logger.LogFunction(0, function, oJobId, "Exception Message [{0}]", exObj.Message);
			if (exObj.Source != null)
				Logger.LogFunction(0, function, oJobId, "Exception Source [{0}]", exObj.Source);
			if (exObj.InnerException != null)
				Logger.LogFunction(0, function, oJobId, "Exception InnerException [{0}]", exObj.InnerException);
			if (exObj.StackTrace != null)
				Logger.LogFunction(0, function, oJobId, "Exception StackTrace [{0}]", exObj.StackTrace);
		}
	}
}
