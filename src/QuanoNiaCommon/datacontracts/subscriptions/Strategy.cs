/*
 * One version of an item, as the item service sends it, with its components.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QuanoNiaCommon.datacontracts.subscriptions
{
    [DataContract]
    public class Strategy
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Status { get; set; }

        [DataMember]
        public int StatusID { get; set; }

        [DataMember]
        public DateTime Expiration { get; set; }

        [DataMember]
        public AssociationType Association { get; set; }

        [DataMember]
        public DateTime TrialFinalization { get; set; }

        [DataMember]
        public List<Component> Components { get; set; }

        [DataMember]
        public string ItemName { get; set; }

        /// <summary>
        /// The item that holds this version, set by the client on receipt; not sent, since the
        /// item refers back to its versions.
        /// </summary>
        public Item Item { get; set; }
    }

    [DataContract]
    public class Component
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int Type { get; set; }
    }

    [DataContract]
    public class Status
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public int DisplayTime { get; set; }

        [DataMember]
        public string Label { get; set; }

        [DataMember]
        public string Content { get; set; }
    }
}
