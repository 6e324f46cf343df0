using GALLANIX.WebHandler.AlertClient.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Driver;

namespace GALLANIX.WebHandler.AlertClient
{
	/// <summary>
	/// Data Access Layer to store and retrieve CVdetected alerts from endpoint or cloud.
	/// We should not have any code in Gui Service, Linux Agent, etc directly accessing the db [may be this is overkill :D]
	/// </summary>
	public class CvAlertDetectedData
	{
		#region Private members

		private NotifierLogger logger = new NotifierLogger();
		private MongoDataAccess dbAccess = null;

		private CvAlertDetectedData(MongoDataAccess dbAccess)
		{
			this.dbAccess = dbAccess;
			this.logger = new NotifierLogger();
		}

		#endregion

		#region Public methods

		public CvAlertDetectedData() : this(new MongoDataAccess())
		{
		}

		/// <summary>
		/// Gives each alert its own id and sets both timestamps to the current UTC time before one
		/// bulk insert. An empty collection inserts nothing. The return value is always null.
		/// </summary>
		public IEnumerable<WriteConcernResult> AddDetectedAlertsInfo(ICollection<DetectedAlertsInfo> detectedAlerts)
		{
			foreach (DetectedAlertsInfo alert in detectedAlerts)
			{
				// Ids are taken one at a time, so a batch of n alerts uses n consecutive counter
				// values even if the insert later fails.
				alert._id = this.dbAccess.GetNextUniqueId(MongoDataAccess.DetectedAlertsTbl);
				alert.createdTime = DateTime.UtcNow;
				alert.updatedTime = DateTime.UtcNow;
			}
			if (detectedAlerts.Count() > 0)
				this.dbAccess.DetectedAlerts.InsertMany(detectedAlerts);
			return null;
		}

		/// <summary>
		/// Wraps the single alert in a list so it goes through the same id and timestamp steps.
		/// </summary>
		public WriteConcernResult AddDetectedAlertsInfo(DetectedAlertsInfo detectedAlerts)
		{
			List<DetectedAlertsInfo> alerts = new List<DetectedAlertsInfo>();
			alerts.Add(detectedAlerts);
			this.AddDetectedAlertsInfo(alerts);

			return null;
		}

		/// <summary>
		/// Get the detectedalerts from the db
		/// We are not exactly sure yet under what scenarios we should be flushing out the entries.
		/// To make this easier right now, we expect all consumers of this API to give the date time and we return all entries.
		/// May be we need to optimize this in future.
		/// </summary>
		public IEnumerable<DetectedAlertsInfo> GetDetectedAlerts(DateTime dateTime, Boolean isDigestReq)
		{
			string functionName = "GetDetectedAlerts";
			IEnumerable<DetectedAlertsInfo> detectedAlerts;
			
			try
			{
				FilterDefinition<DetectedAlertsInfo> filter;
				if (isDigestReq)
				{
					filter = Builders<DetectedAlertsInfo>.Filter.And(Builders<DetectedAlertsInfo>.Filter.Where(
							   d => d.createdTime < dateTime),
							   Builders<DetectedAlertsInfo>.Filter.Where(
							   d => d.alertStatus == (int)CVGuiMsg.AlertState.INDIGEST));
				}
				else
				{
					filter = Builders<DetectedAlertsInfo>.Filter.And(Builders<DetectedAlertsInfo>.Filter.Where(
							   d => d.createdTime < dateTime),
							   Builders<DetectedAlertsInfo>.Filter.Where(
							   d => d.alertStatus != (int)CVGuiMsg.AlertState.INDIGEST));
				}

				var result = this.dbAccess.DetectedAlerts.Find(filter);
				if (null != result && result.CountDocuments() > 0)
					detectedAlerts = result.ToEnumerable();
				else
					detectedAlerts = null;
			}
			catch (Exception ex)
			{
				logger.LogException(functionName, ex);
				detectedAlerts = new List<DetectedAlertsInfo>();
			}
			return detectedAlerts;
		}

		/// <summary>
		/// Deletes with the same filter as GetDetectedAlerts. Errors are logged and not thrown, and
		/// the returned count is always 0.
		/// </summary>
		public long RemoveDetectedAlerts(DateTime dateTime, Boolean isDigestReq)
		{
			string functionName = "RemoveDetectedAlerts";
			FilterDefinition<DetectedAlertsInfo> filter;
			try
			{
				if (isDigestReq)
				{
					filter = Builders<DetectedAlertsInfo>.Filter.And(Builders<DetectedAlertsInfo>.Filter.Where(
								d => d.createdTime < dateTime),
								Builders<DetectedAlertsInfo>.Filter.Where(
								d => d.alertStatus == (int)CVGuiMsg.AlertState.INDIGEST));
				}
				else
				{
					filter = Builders<DetectedAlertsInfo>.Filter.And(Builders<DetectedAlertsInfo>.Filter.Where(
								d => d.createdTime < dateTime),
								Builders<DetectedAlertsInfo>.Filter.Where(
								d => d.alertStatus != (int)CVGuiMsg.AlertState.INDIGEST));
				}
				this.dbAccess.DetectedAlerts.DeleteMany(filter);
			}
			catch (Exception ex)
			{
				logger.LogException(functionName, ex);
			}
			return 0;
		}

		/// <summary>
		/// Deletes by id only; dateTime is not used in the filter.
		/// </summary>
		public void RemoveDetectedAlerts(DateTime dateTime,List<int> detectedAlertIds)
		{
			string functionName = "RemoveDetectedAlerts";
			try
			{
				this.dbAccess.DetectedAlerts.DeleteMany(
						Builders<DetectedAlertsInfo>.Filter.Where(
						x => detectedAlertIds.Contains(x._id)));	
			}
			catch (Exception ex)
			{
				logger.LogException(functionName, ex);
			}
		}

		/// <summary>
		/// Marks the given ids as INDIGEST, which moves them into the digest set returned when
		/// isDigestReq is true.
		/// </summary>
		public void UpdateDigestStatus(List<int> detectedAlertIds)
		{
			string functionName = "UpdateDigestStatus";
			try
			{
				FilterDefinition<DetectedAlertsInfo> filter = Builders<DetectedAlertsInfo>.Filter.Where(
					x => detectedAlertIds.Contains(x._id));
				UpdateDefinition<DetectedAlertsInfo> update = Builders<DetectedAlertsInfo>.Update.Set(
					x => x.alertStatus, (int)CVGuiMsg.AlertState.INDIGEST);
				this.dbAccess.DetectedAlerts.UpdateMany
					(filter, update);
			}
			catch (Exception ex)
			{
				logger.LogException(functionName, ex);
			}
		}
		#endregion
	}
}
