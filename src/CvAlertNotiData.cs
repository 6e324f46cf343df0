using System;
using CVGuiMsg;
using XmlManagedMsg;
using AppMgrCppSharp;

namespace GALLANIX.WebHandler.AlertClient
{
	/// <summary>
	/// A client which provides methods for Send and Get respective notifications from respective
	/// Endpoint agent or cloudconnect.
	/// </summary>
	public class CvAlertNotiData
	{
        /// <summary>
        /// Any exception from building or running the injector, including a failed database
        /// connection, is logged and not passed to the caller.
        /// </summary>
        public static void SendAlert(AlertType alertType, AlertCriteriaType alertCriteria, String alertData)
		{
			String functionName = "SendAlert";
			NotifierLogger logger = new NotifierLogger();

			try
			{
				CvAlertInjector alertInjector = CvAlertInjectorFactory.InitializeAlertProcessor(alertType, alertCriteria);
				if (null != alertInjector)
					alertInjector.ProcessAlert(alertType, alertCriteria, alertData);
			}
			catch (Exception ex)
			{
				logger.LogException(functionName, ex);
			}
		}
	}
}
