/*
 * Holds a service component's name and type for COM callers; both are copied once from the data
 * contract and cannot be set from outside afterwards.
 */
using System;
using QuanoNia.COM;

namespace QuanoNia.Client
{
    public class Component : IComponent
    {
        public Component() { }

        public Component(QuanoNiaCommon.datacontracts.subscriptions.Component servComponent)
        {
            Name = servComponent.Name;
            Type = servComponent.Type;
        }

        #region IComponent Members

        public int Type { get; private set; }

        public string Name { get; private set; }

        #endregion
    }
}
