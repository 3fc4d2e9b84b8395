/*
 * An item the user holds, as the item service sends it, with its versions.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QuanoNiaCommon.datacontracts.subscriptions
{
    [DataContract]
    public class Item
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Status { get; set; }

        [DataMember]
        public List<Strategy> Versions { get; set; }

        [DataMember]
        public AssociationType Association { get; set; }

        [DataMember]
        public DateTime TrialFinalization { get; set; }
    }

    /// <summary>
    /// How an item or version is held; the first member is the default and is no trial.
    /// </summary>
    public enum AssociationType
    {
        Subscription,
        FreeTrial
    }
}
