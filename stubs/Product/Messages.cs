// Stand-in for the product's message libraries (CVGuiMsg, XmlManagedMsg, ApiMsg, CvEntitiesMsg),
// which can't be had here: only the members that src calls.
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace CVGuiMsg
{
	public enum AlertState { NEW, INDIGEST }
}

namespace XmlManagedMsg
{
	public enum AlertType { NOTI_SHAREALERT = 1 }

	public enum AlertCriteriaType { }

	public static class XMLDecoder
	{
		/// <summary>
		/// Fills msg from xml through XmlSerializer: scalars as attributes, a nested object as a child
		/// element, a list as repeated child elements. Throws on XML that doesn't fit.
		/// </summary>
		public static void ReadXml(string xml, object msg)
		{
			object read = new XmlSerializer(msg.GetType()).Deserialize(new StringReader(xml));
			foreach (FieldInfo field in msg.GetType().GetFields())
				field.SetValue(msg, field.GetValue(read));
		}
	}
}

namespace ApiMsg
{
	using CvEntitiesMsg;

	public class ShareActivity
	{
		[XmlAttribute] public int userId, type;
		[XmlAttribute] public string userName, fileName, oldFileName, parentName, itemGuid, parentGuid, versionGuid;
	}

	public class ShareAlertNotificationMsg
	{
		public ShareActivity activity;
		[XmlElement] public ShareFolderEntity[] shares;
	}
}

namespace CvEntitiesMsg
{
	public enum EntityType { ENTITY_SHAREINFO }

	public class UserEntity
	{
		public int userId;
		public string userName;
	}

	public class GenericEntity
	{
		public EntityType _type_;
		public int shareId;
		public string shareName;
	}

	public class ShareFolderEntity
	{
		[XmlAttribute] public int shareId;
		[XmlAttribute] public string shareName;
	}
}
