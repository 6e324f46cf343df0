// Stand-in for the product's web server, the host that hands its handlers their services; it can't
// be had here, so this holds only the services that src asks for.
using System;
using System.Collections.Generic;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.Services
{
	public interface ICVMongoDBContext
	{
		string GetMongoDBConnectionString();
	}

	/// <summary>
	/// The connection string is the setting MONGODB_CONNECTION_STRING, "" when unset.
	/// </summary>
	internal class CVMongoDBContext : ICVMongoDBContext
	{
		public string GetMongoDBConnectionString()
		{
			return Environment.GetEnvironmentVariable("MONGODB_CONNECTION_STRING") ?? "";
		}
	}
}

namespace GALLANIX.WebServer.Handlers
{
	public class CVWebHandlerBase
	{
		private static readonly Dictionary<Type, object> services = new Dictionary<Type, object>
		{
			{ typeof(ICVMongoDBContext), new CVMongoDBContext() }
		};

		public T GetService<T>()
		{
			return (T)services[typeof(T)];
		}
	}
}
