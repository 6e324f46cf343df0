using GALLANIX.WebHandler.AlertClient.Model;
using CvEntitiesMsg;
using System;
using System.Collections.Generic;
using XmlManagedMsg;
using ApiMsg;
using CVGuiMsg;

namespace GALLANIX.WebHandler.AlertClient
{
	/// <summary>
	/// A concrete class to handle all EDGEALERTS
	/// </summary>
	public class CvEdgeAlertInjector : CvAlertInjector
	{
		// We would expect only alertdata as xmlstring to be passed here.
		// We will add values Alert Type, Alerts Criteria, userentity, genericEntities, alertStatus, Properties to db object
		public override void ProcessAlert(AlertType alertType, AlertCriteriaType alertCriteria, String alertData)
		{
			NotifierLogger logger = new NotifierLogger();
			logger.DebugLvl("CvEdgeAlertProcessor:ProcessAlert", 5, "Processing alert data for alert Type [{0}] and criteria [{1}]. ", alertType, alertCriteria);

			DetectedAlertsInfo alertInfo = new DetectedAlertsInfo();
			alertInfo.alertType = (int)alertType;
			alertInfo.alertCriteria = (int)alertCriteria;

			alertInfo.user = new UserEntity();

			ShareAlertNotificationMsg edgealertdata = new ShareAlertNotificationMsg();
			XMLDecoder.ReadXml(alertData, edgealertdata);
			// edgealertdata is created just above, so it is not null at this point.
			if (null == edgealertdata)
			{
				logger.DebugLvl("CvEdgeAlertProcessor:ProcessAlert", 1, "Ignore alert data for alert Type [{0}] and criteria [{1}] since no sufficient data is provided. ", alertType, alertCriteria);
				return;
			}
		
			if (null == edgealertdata.activity)
			{
				logger.DebugLvl("CvEdgeAlertProcessor:ProcessAlert", 1, "Ignore alert data for alert Type [{0}] and criteria [{1}] since activity is null. ", alertType, alertCriteria);
				return;
			}

			if (null == edgealertdata.shares)
			{
				logger.DebugLvl("CvEdgeAlertProcessor:ProcessAlert", 1, "Ignore alert data for alert Type [{0}] and criteria [{1}] since shares List is null. ", alertType, alertCriteria);
				return;
			}
			alertInfo.user = new UserEntity();
			alertInfo.user.userId = edgealertdata.activity.userId;
			alertInfo.user.userName = edgealertdata.activity.userName;
			alertInfo.genericEntities = new List<GenericEntity>();
			// Each share becomes a SHAREINFO generic entity. An empty list is still stored, just
			// with no entities.
			foreach (ShareFolderEntity entity in edgealertdata.shares)
			{
				GenericEntity genericEntity = new GenericEntity();
				genericEntity._type_ = EntityType.ENTITY_SHAREINFO;
				genericEntity.shareId = entity.shareId;
				genericEntity.shareName = entity.shareName;
				alertInfo.genericEntities.Add(genericEntity);
			}
			alertInfo.alertStatus = (int)AlertState.NEW;

			// Add all available properties here.
			// These properties can be displayed in Detected alerts window in endpoint. In future, these values may be used to take decisions in CVGui Service [We may not need it :D]
			alertInfo.properties = new Dictionary<CvAlertPropertyType, string>();
			// The activity type is always recorded. The name fields are skipped only when null,
			// while the GUID fields are also skipped when empty.
			alertInfo.properties.Add(CvAlertPropertyType.EDGE_ACTIVITYTYPE, edgealertdata.activity.type.ToString());
			if(null != edgealertdata.activity.fileName)
				alertInfo.properties.Add(CvAlertPropertyType.EDGE_FILENAME, edgealertdata.activity.fileName);
			if(null != edgealertdata.activity.oldFileName)
				alertInfo.properties.Add(CvAlertPropertyType.EDGE_OLD_FILENAME, edgealertdata.activity.oldFileName);
			if (null != edgealertdata.activity.parentName)
				alertInfo.properties.Add(CvAlertPropertyType.EDGE_PARENTNAME, edgealertdata.activity.parentName);
			if (!string.IsNullOrEmpty(edgealertdata.activity.itemGuid))
				alertInfo.properties.Add(CvAlertPropertyType.EDGE_ENTITYGUID, edgealertdata.activity.itemGuid);
			if (!string.IsNullOrEmpty(edgealertdata.activity.parentGuid))
				alertInfo.properties.Add(CvAlertPropertyType.EDGE_PARENTGUID, edgealertdata.activity.parentGuid);
			if (!string.IsNullOrEmpty(edgealertdata.activity.versionGuid))
				alertInfo.properties.Add(CvAlertPropertyType.VERSION_GUID, edgealertdata.activity.versionGuid);
			// Insert the Alert object to DB
			detectedAlertsData.AddDetectedAlertsInfo(alertInfo);
		}
	}
}
