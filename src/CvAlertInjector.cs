using CVGuiMsg;
using System;
using GALLANIX.WebHandler.AlertClient.Model;
using XmlManagedMsg;
using ApiMsg;
using CvEntitiesMsg;

namespace GALLANIX.WebHandler.AlertClient
{
	/// <summary>
	/// CvAlertInjector - Abstract class which should be first implemented to process alerts and parse the alert data for the component.
	/// We can have multiple components in CloudConnect and EndPoint agent which we will implement this abstract class and process alerts.
	/// For now, we have below concrete classes implementing this abstract class. Make sure you add more concrete classes to this file
	/// and call the factory class to return the concrete class object.
	/// 1. CvEdgeAlertInjector - will parse and process edge alerts
	/// </summary>
	public abstract class CvAlertInjector
	{
		/// <summary>
		/// Each injector opens its own database access when it is built, so creating one needs a
		/// non-empty connection string.
		/// </summary>
		internal CvAlertDetectedData detectedAlertsData = new CvAlertDetectedData();

		/// <summary>
		/// ProcessAlert is abstract method which should be implemented by each of the concrete class implementing CvAlertInjector.
		/// There will be once concrete class for each component.
		/// 1. CvEdgeAlertInjector - will parse and process edge alerts
		/// </summary>
		public abstract void ProcessAlert(AlertType alertType, AlertCriteriaType alertCriteria, String alertData);
	}

	/// <summary>
	/// CvDefaultAlertInjector - A default implementation of CvAlertInjector to just log the data
	/// </summary>
	public class CvDefaultAlertInjector : CvAlertInjector
	{
		public override void ProcessAlert(AlertType alertType, AlertCriteriaType alertCriteria, string alertData)
		{
			NotifierLogger logger = new NotifierLogger();
			logger.DebugLvl("CvDefaultAlertProcessor:ProcessAlert", 5, "Not processing alert data for alert Type [{0}] and criteria [{1}]. ", alertType, alertCriteria);
		}
	}

	/// <summary>
	/// CvAlertInjectorFactory - A factory class to return respective implementation of CvAlertInjector.
	/// Some classes will return null if alert processing is not required there.
	/// </summary>
	public class CvAlertInjectorFactory
	{
		/// <summary>
		/// Returns the default logging injector for every alert type except NOTI_SHAREALERT, so
		/// this method never returns null. alertCriteria plays no part in the choice.
		/// </summary>
		public static CvAlertInjector InitializeAlertProcessor(AlertType alertType, AlertCriteriaType alertCriteria)
		{
			CvAlertInjector alertInjector = new CvDefaultAlertInjector();

			switch(alertType)
			{
				case AlertType.NOTI_SHAREALERT:
					alertInjector = new CvEdgeAlertInjector();
					break;
			}
			return alertInjector;
		}
	}
}
