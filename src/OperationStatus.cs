/*
 * Carries one operation's state as a data contract: its type, service status, message,
 * description, suggested resolution actions, percent done, result, device path and stage.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TalviVel.Cdp.Service
{
	[DataContract()]
	public class OperationStatus
	{
		public OperationStatus()
		{
			// New instances start with an empty list, but DataContractSerializer skips
			// constructors, so deserialized instances hold only what the data supplies.
			this.ResolutionActions = new List<CdpResolutionActionType>();
		}

		[DataMember]
		public OperationType OperationType { get; set; }
		[DataMember]
		public CdpServiceStatusType Status { get; set; }
		[DataMember]
		public string Message { get; set; }
		[DataMember]
		public string Description { get; set; }

		[DataMember]
		public List<CdpResolutionActionType> ResolutionActions { get; set; }
		[DataMember]
		public int PercentDone { get; set; }
		[DataMember]
		public OperationResult OperationResult { get; set; }
		[DataMember]
		public string DevicePath { get; set; }
		[DataMember]
		public int Stage { get; set; }
	};

}
