using System;
using System.Linq;
using MongoDB.Driver;
using GALLANIX.WebHandler.AlertClient.Model;
using MongoDB.Bson;
using CVWebLibStandard;

namespace GALLANIX.WebHandler.AlertClient
{
	/// <summary>
	/// Mongodb Data Access Layer
	/// This will be the object which will be used for all the CRUD operations needed for this handler.
	/// We would not be using this class directly. The features will be provided through CvAlertdetectedData class which will internally use this class
	/// </summary>
	internal class MongoDataAccess
	{
		internal const string DetectedAlertsTbl = "DetectedAlerts";

		private MongoClient client;
		private IMongoDatabase db;
		private EvDebugStandardWrapper logger = null;

		public MongoDataAccess()
		{
			SetupConnection();
			logger = NotifierLogger.Logger;
		}

		/// <summary>
		/// Throws when the connection string is empty or only whitespace, so a MongoDataAccess
		/// object is never built without a database.
		/// </summary>
		private void SetupConnection()
		{
			string connectionString = UtilsforMongo.GetMongoConnectionInfo();
			if (!String.IsNullOrWhiteSpace(connectionString))
			{
				try
				{
					this.client = new MongoClient(connectionString);

					// The database and the alerts collection both use the name "DetectedAlerts".
					this.db = client.GetDatabase(DetectedAlertsTbl);
				}
				catch (Exception ex)
				{
					throw new Exception(ex.Message);
				}
			}
			else
			{
				throw new Exception("Connection string for mongodb is empty");
			}
		}

		#region Object Properties
		// You can add more collections here when you implement more features in detected alerts
		internal IMongoCollection<ModelIdentifier> ModelIds
		{
			get
			{
				return db.GetCollection<ModelIdentifier>("ModelIds");
			}
		}

		internal IMongoCollection<DetectedAlertsInfo> DetectedAlerts
		{
			get
			{
				return this.db.GetCollection<DetectedAlertsInfo>(DetectedAlertsTbl);
			}
		}
		#endregion

		#region Helper Methods
		/// <summary>
		/// ModelName can be names of either tables or logical containers like DetectedAlerts.
		/// This is specifically used to get unique id of the documents to be saved in DB
		/// </summary>
		internal int GetNextUniqueId(string modelName)
		{
			String functionName = "GetNextUniqueId";
			int nextUniqueId = 1;
			// Only the first matching document is used; any further ones with the same name are
			// ignored.
			var filter = Builders<ModelIdentifier>.Filter.Where(r => r.ModelName.Equals(modelName));
			var res = ModelIds.Find(filter);
			ModelIdentifier identifier = null;
			if (null != res && res.CountDocuments() > 0)
			{
				identifier = res.ToEnumerable().ElementAt(0);
			}

			if (null != identifier)
			{
				var update = Builders<ModelIdentifier>.Update.Inc(m => m.UniqueId, 1);
				nextUniqueId = ModelIds.FindOneAndUpdate(filter, update, new FindOneAndUpdateOptions<ModelIdentifier> { ReturnDocument = ReturnDocument.After }).UniqueId;
			}
			else
			{
				identifier = new ModelIdentifier
				{
					UniqueId = nextUniqueId,
					ModelName = modelName,
					_id = ObjectId.GenerateNewId()
				};
				ModelIds.InsertOne(identifier);
			}
			NotifierLogger logger = new NotifierLogger();
			logger.DebugLvl(functionName, 5, "Unique Id retrieved for DB name [{0}] is [{1}]. ", modelName, nextUniqueId);
			return nextUniqueId;
		}
		#endregion 
	}
}
