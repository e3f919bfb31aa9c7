/*
 * Data contract for maintenance status: whether maintenance mode is on, an optional expected
 * completion time, a message and a list of alternative host names.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace CyleTia.Api.Entity
{
    [DataContract(Namespace = "http://contracts.imaging.example/2018/03/")]
    public class MaintenanceInfo
    {
        [DataMember]
        public bool MaintenanceMode { get; set; }

        [DataMember]
        public DateTime? ExpectedComplete { get; set; }
        
        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string[] AltHosts { get; set; }
    }
}
