/*
 * Defines the MongoDB document shapes for detected alerts: DetectedAlertsInfo is one alert record,
 * ModelIdentifier is the per-collection counter that supplies its integer _id, and
 * CvAlertPropertyType keys the alert's free-form properties.
 */
using CvEntitiesMsg;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson.Serialization.Options;
using System;
using System.Collections.Generic;

namespace GALLANIX.WebHandler.AlertClient.Model
{
	public class DetectedAlertsInfo
	{
		[BsonId]
		public int _id { get; set; }
		public int alertType { get; set; }
		public int alertCriteria { get; set; }
		public int operationType { get; set; }
		public List<GenericEntity> genericEntities = null ;
		public UserEntity user { get; set; }
		public int alertStatus { get; set; }
		/// <summary>
		/// Stored as an array of [key, value] arrays instead of a subdocument.
		/// </summary>
		[BsonDictionaryOptions(DictionaryRepresentation.ArrayOfArrays)]

		public Dictionary<CvAlertPropertyType, string> properties { get; set; }
		public DateTime createdTime { get; set; }
		public DateTime updatedTime { get; set; }

		//Default Constructor with no parameters.
		public DetectedAlertsInfo()
		{
			//No implementation required
		}

		//Copy constructor
		public DetectedAlertsInfo(DetectedAlertsInfo alertInfo)
		{
			// The _id is not copied and stays 0, and the list and dictionary are shared with the
			// source rather than cloned.
			this.alertType = alertInfo.alertType;
			this.alertCriteria = alertInfo.alertCriteria;
			this.operationType = alertInfo.operationType;
			this.user = alertInfo.user;
			this.genericEntities = alertInfo.genericEntities;
			this.alertStatus = alertInfo.alertStatus;
			this.properties = alertInfo.properties;
			this.createdTime = alertInfo.createdTime;
			this.updatedTime = alertInfo.updatedTime;
		}
	}

	public class ModelIdentifier
	{
		[BsonId]
		public ObjectId _id { get; set; }

		/// <summary>
		/// Holds the last id handed out for ModelName, and GetNextUniqueId increments it.
		/// </summary>
		public int UniqueId { get; set; }
		public string ModelName { get; set; }
	}

	/// <summary>
	/// Values count up from 1 in declaration order, so adding members only at the end keeps
	/// existing numbers unchanged.
	/// </summary>
	public enum CvAlertPropertyType
	{
		EDGE_FILENAME = 1,
		EDGE_SUBJECT,
		EDGE_ACTIVITYTYPE,
		EDGE_OLD_FILENAME,
		EDGE_PARENTNAME,
		SHARE_BROWSE_URL,
		EDGE_ENTITYGUID,
		EDGE_PARENTGUID,
		ISDIRECTORYSHARE,
		VERSION_GUID
	}

}
