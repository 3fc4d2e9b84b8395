/*
 * Wraps a subscription item from the service data contract for COM. The constructor copies the
 * name, status, trial association and end date, and converts each Strategy in the item's version
 * list into a Version held by a Versions container.
 */
using System;

using com.quadaro.commons;
using QuanoNia.COM;

namespace QuanoNia.Client
{
    public class Item : IItem
    {
        #region members

        private Versions m_Vector;
        private string m_Status;
        private string m_Name;
        private bool m_IsFreeTrial;
        private DateTime m_FreeTrialEndDate;

        #endregion

        #region constructor(s)

        /// <summary>
        /// Leaves every field at its default; Vector is created only when first read.
        /// </summary>
        public Item()
        { }

        /// <summary>
        /// An empty or null Status is logged and replaced with "Pending" on the incoming item
        /// itself, so the caller's object changes too.
        /// </summary>
        public Item(QuanoNiaCommon.datacontracts.subscriptions.Item item)
        {

            Name = item.Name;

            if (string.IsNullOrEmpty(item.Status))
            {
                Log4NetHelper.LogInstance.Error("Status is null or empty");
                item.Status = "Pending";
            }
            Status = item.Status;

            System.Collections.Generic.List<Version> versions = new System.Collections.Generic.List<Version>();
            // After this constructor VVersions is an array in both branches; it is empty when the
            // item carries no version list.
            if (item.Versions != null)
            {
                foreach (QuanoNiaCommon.datacontracts.subscriptions.Strategy version in item.Versions)
                {
                    versions.Add(new Version(version));
                }
                Vector.VVersions = versions.ToArray();
            }
            else
            {
                Vector.VVersions = new Version[]{};
                Log4NetHelper.LogInstance.Warn("versions are empty");
            }

            // IsFreeTrial is true only for the FreeTrial association, while FreeTrialEndDate is
            // copied whatever the association.
            IsFreeTrial = (item.Association == QuanoNiaCommon.datacontracts.subscriptions.AssociationType.FreeTrial);
            FreeTrialEndDate = item.TrialFinalization;
        }
        #endregion



        #region properties

        /// <summary>
        /// Created on first read if unset; assigning null makes the next read create a fresh, empty
        /// Versions.
        /// </summary>
        public Versions Vector
        {
            get
            {
                if (m_Vector == null)
                {
                    m_Vector = new Versions();
                }
                return m_Vector;
            }
            set
            {
                m_Vector = value;
            }
        }

        public string Status
        {
            get
            {
                return m_Status;
            }
            set
            {
                m_Status = value;
            }
        }

        public string Name
        {
            get
            {
                return m_Name;
            }
            set
            {
                m_Name = value;
            }
        }

        public bool IsFreeTrial
        {
            get
            {
                return m_IsFreeTrial;
            }
            set
            {
                m_IsFreeTrial = value;
            }
        }

        public DateTime FreeTrialEndDate
        {
            get
            {
                return m_FreeTrialEndDate;
            }
            set
            {
                m_FreeTrialEndDate = value;
            }
        }
        #endregion

        #region Event Declarations


        /// <summary>
        /// The VersionDelegate
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="version">The version.</param>
        public delegate void VersionDelegate(Item sender, Version version);
        #endregion
    }
}
