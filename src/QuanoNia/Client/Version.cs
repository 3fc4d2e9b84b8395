/*
 * Builds a COM-visible copy of a server Strategy: the constructor copies name, status, status ID,
 * expiration and trial details, and wraps each server component in a Component. Count and GetAt
 * give IVector access to that component list.
 */
using System;
using System.Collections.Generic;
using QuanoNia.COM;
using QuanoNiaCommon.datacontracts.subscriptions;

namespace QuanoNia.Client
{
    public class Version: IVersion, IVector
    {
        #region Properties

        /// <summary>
        /// Prop Status.
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// Prop StatusID.
        /// </summary>
        public int StatusID { get; set; }
        /// <summary>
        /// Prop Name.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Prop Expiration
        /// </summary>
        public DateTime Expiration { get; set; }
        public bool IsFreeTrial { get; set; }
        public DateTime FreeTrialEndDate { get; set; }                            
        
        #endregion
        public Version()
        {

        }

        /// <summary>
        /// Starts empty, so a Version made with the parameterless constructor reports Count 0.
        /// </summary>
        private List<Component> m_Components = new List<Component>();

        public List<Component> Components
        {
            get {
                return m_Components;
            }
            set {
                m_Components = value;
            }
        }

        public int Count
        {
            get { return Components.Count; }

        }

        /// <summary>
        /// Indexes the list directly; an index outside 0 to Count-1 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public object GetAt(int index)
        {
            return Components[index];
        }

        public Version(Strategy servVersion)
        {
            Name = servVersion.Name;
            Status = servVersion.Status;
            StatusID = servVersion.StatusID;
            Expiration = servVersion.Expiration;
            // True only for the FreeTrial association; FreeTrialEndDate is copied whatever the
            // association.
            IsFreeTrial = servVersion.Association == AssociationType.FreeTrial;
            FreeTrialEndDate = servVersion.TrialFinalization;

            foreach (var comp in servVersion.Components)
            {
                m_Components.Add(new Component(comp));
            }

        }
    }
}
