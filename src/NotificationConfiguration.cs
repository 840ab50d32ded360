using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace TalviVel.Cdp.Service
{
	/// <summary>
	/// Represent notification seetings for Email notifications
	/// </summary>
	[DataContract()]
	public class NotificationConfiguration
	{
		public NotificationConfiguration()
		{
			this.NotificationDictionary = new Dictionary<CdpCondition,NotificationItem>();
		}

		/// <summary>
		/// Gets the user credential.
		/// </summary>
		/// <value>The user credential.</value>
		public NetworkCredential UserCredential
		{
			// Credentials are returned only when user name, password and domain are all non-empty.
			// Otherwise null is returned, and a caller passing null gets no authentication.
			get
			{
				// if user credential is not specified then just send the email w/o authentication
				if ((string.IsNullOrEmpty(this.UserName) == false) &&
					(string.IsNullOrEmpty(this.Password) == false) &&
					(string.IsNullOrEmpty(this.Domain) == false))
				{
					return new NetworkCredential(UserName, Password, Domain);
				}

				return null;
			}
		}
		/// <summary>
		/// Gets or sets the address of the email sender.
		/// </summary>
		/// <value>The email of the sender.</value>
		[DataMember]
		public string FromAddress { get; set; }

		/// <summary>
		/// Gets or sets the name of the outgoing mail server.
		/// </summary>
		/// <value>The name of the outgoing mail server.</value>
		[DataMember]
		public string OutgoingMailServer { get; set; }

		/// <summary>
		/// Gets or sets the port number of outgoing mail server
		/// </summary>
		/// <value>The name of the outgoing mail server.</value>
		[DataMember]
		public int OutgoingMailPort { get; set; }

		/// <summary>
		/// Gets or sets the recipient addresses.
		/// </summary>
		/// <value>The recipient addresses.</value>
		[DataMember]
		public string RecipientAddresses { get; set; }

		/// <summary>
		/// Gets or sets the name of the user.
		/// </summary>
		/// <value>The name of the user.</value>
		[DataMember]
		public string UserName { get; set; }

		/// <summary>
		/// Gets or sets the password.
		/// </summary>
		/// <value>The password.</value>
		[DataMember]
		public string Password { get; set; }

		/// <summary>
		/// Gets or sets the domain.
		/// </summary>
		/// <value>The domain.</value>
		[DataMember]
		public string Domain { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [notify successful baseline].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [notify successful baseline]; otherwise, <c>false</c>.
		/// </value>
		[DataMember]
		public bool NotifySuccessfulBaseline { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [notify successful restore].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [notify successful restore]; otherwise, <c>false</c>.
		/// </value>
		[DataMember]
		public bool NotifySuccessfulRestore { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [notify successful completion].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [notify successful completion]; otherwise, <c>false</c>.
		/// </value>
		[DataMember]
		public bool NotifySuccessfulCompletion { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [notify failure].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [notify failure]; otherwise, <c>false</c>.
		/// </value>
		[DataMember]
		public bool NotifyFailure { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [notify error].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [notify error]; otherwise, <c>false</c>.
		/// </value>
		[DataMember]
		public bool NotifyError { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [notify warning].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [notify warning]; otherwise, <c>false</c>.
		/// </value>
		[DataMember]
		public bool NotifyWarning { get; set; }

		/// <summary>
		/// Gets the condition notification dictionary.
		/// </summary>
		/// <value>The notification dictionary.</value>
		[DataMember]
		public Dictionary<CdpCondition, NotificationItem> NotificationDictionary { get; set; }

		/// <summary>
		/// Gets notification items get from notification dictionary.
		/// </summary>
		public NotificationItem[] NotificationItems
		{
			get
			{
				// The array is sized from the dictionary count, so it holds every item in the
				// dictionary's enumeration order.
				NotificationItem[] result = new NotificationItem[this.NotificationDictionary.Values.Count];
				int i = 0;

				foreach (KeyValuePair<CdpCondition, NotificationItem> item in this.NotificationDictionary)
				{
					result[i] = item.Value;
					i++;
				}

				return result;
			}
		}
		/// <summary>
		/// Returns notification item with specified condition
		/// </summary>
		/// <param name="condition">Condition of notification</param>
		/// <returns></returns>
		public NotificationItem GetNotificationItem(CdpCondition condition)
		{
			// Returns null instead of throwing when the condition has no entry.
			if (this.NotificationDictionary.ContainsKey(condition))
			{
				return this.NotificationDictionary[condition];
			}

			return null;
		}

		/// <summary>
		/// Writes this object to file
		/// (there was an issue when dictionary entries was serialized on first run)
		/// </summary>
		public void Save()
		{
			try
			{
				DataContractSerializer serializer = new DataContractSerializer(typeof(NotificationConfiguration));
				// FileMode.Create truncates an existing file, so a serializer failure partway can
				// leave it incomplete. The exception is logged and rethrown.
				using (FileStream stream = new FileStream(ServiceConst.NOTIFICATION_FILE_NAME, FileMode.Create, FileAccess.Write, FileShare.None))
				{
					serializer.WriteObject(stream, this);
					stream.Close();
				}
			}
			catch (Exception e)
			{
				LoggerHelper.LogMessage("Error serializing NotificationConfiguration.\n" + e.Message);
				throw;
			}
		}

		/// <summary>
		/// Reads and de-serializes object stored in the orverideFilePath
		/// (there was an issue when dictionary entries was serialized on first run)
		/// </summary>
		/// <returns>created and de-serialized NotificationConfiguration object</returns>
		public static NotificationConfiguration Load()
		{
			// When no saved file exists, the embedded defaults are used and nothing is written to
			// disk.
			if (!File.Exists(ServiceConst.NOTIFICATION_FILE_NAME))
			{
				return DefaultSetting();
			}

			// Load(string) never returns a stale object on failure: errors produce a new empty
			// configuration, so the assignment below always has a target.
			NotificationConfiguration actual = Load(ServiceConst.NOTIFICATION_FILE_NAME);
			NotificationConfiguration def = DefaultSetting();

			// add notification dictionary from default settings to anctual settings
			actual.NotificationDictionary = def.NotificationDictionary;

			return actual;
		}

		/// <summary>
		/// Default notification setting - can be used when kNotificationConfigFile does not exist
		/// </summary>
		public static NotificationConfiguration DefaultSetting()
		{
			using (Stream stream = Helpers.GetEmbeddedResource("DefaultNotificationConfiguration.xml"))
			{
				NotificationConfiguration result;

				if (stream != null)
				{
					// Default quotas are used for reading the embedded resource. The reader and the
					// resource stream are disposed when it has been read.
					using (XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(stream, new XmlDictionaryReaderQuotas()))
					{
						DataContractSerializer serializer = new DataContractSerializer(typeof(NotificationConfiguration));
						// The verifyObjectName argument of true requires the root element to match the
						// NotificationConfiguration contract name. A mismatch throws, and that exception
						// is not caught.
						result = (NotificationConfiguration)serializer.ReadObject(reader, true);
					}
				}
				else
				{
					LoggerHelper.WriteError("CdpClientService", "Embeeded resource DefaultNotificationConfiguration.xml not found");
					// Without the resource, the result holds only an empty dictionary and default
					// field values.
					result = new NotificationConfiguration();
				}

				return result;
			}
		}

		/// <summary>
		/// Loads the specified file name.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		/// <returns></returns>
		private static NotificationConfiguration Load(string fileName)
		{
			NotificationConfiguration result = new NotificationConfiguration();

			try
			{
				if (File.Exists(fileName))
				{
					DataContractSerializer serializer = new DataContractSerializer(typeof(NotificationConfiguration));
					using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
					{
						// The "as" cast yields null if the file holds a different root type, and
						// that null is returned to the caller.
						result = serializer.ReadObject(stream) as NotificationConfiguration;
						stream.Close();
					}
				}
				else
				{
					// The message logs CONFIG_FILE_NAME, although the path checked is fileName.
					LoggerHelper.LogMessage(string.Format("{0} does not exist", ServiceConst.CONFIG_FILE_NAME));
				}
			}
			catch (Exception e)
			{
				LoggerHelper.LogMessage("Error deserializing NotificationConfiguration.\n" + e.Message);
				result = new NotificationConfiguration();
			}

			return result;
		}
		/// <summary>
		/// Converts data contract to string
		/// </summary>
		/// <returns>The xml string</returns>
		public string ToXml()
		{
			StringBuilder buffer = new StringBuilder();
			try
			{
				DataContractSerializer serializer = new DataContractSerializer(typeof(NotificationConfiguration));
				MemoryStream stream = new MemoryStream();
				serializer.WriteObject(stream, this);
				// The stream is rewound so the reader starts at the beginning of the written XML.
				// On failure, an empty string or partial content is returned.
				stream.Position = 0;
				StreamReader reader = new StreamReader(stream);
				buffer.Append(reader.ReadToEnd());
			}
			catch (Exception e)
			{
				LoggerHelper.LogMessage("Error serializing NotificationConfiguration.\n" + e.Message);
			}

			return buffer.ToString();
		}
	}
}
