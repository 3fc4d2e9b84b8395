/*
 * WCF duplex proxy for the package info service. Each method passes its arguments unchanged to the
 * channel built by DuplexClientBase and returns the service's result, so timeouts and
 * communication errors reach the caller as exceptions.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using QuanoNiaCommon.serviceinterfaces;
using QuadaRoNetworkLibrary;

namespace GarveVik.packageinfo
{
    class PackageInfoProxy :
        DuplexClientBase<IPackageInfoServer>,
        IPackageInfoServer
    {
        /// <summary>
        /// The callback instance receives the calls the service sends back over the same
        /// connection; binding and address decide how and where to connect.
        /// </summary>
        public PackageInfoProxy(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress)
            : base(callbackInstance, binding, remoteAddress)
        {

        }

        #region IPackageInfoServer Members


        public void Subscribe(string clientID)
        {
           Channel.Subscribe(clientID);
        }

        public void Unsubscribe(string clientID)
        {
           Channel.Unsubscribe(clientID);
        }

        public byte[] ObtainMissingInformation(string uniqueID, int sessionID)
        {
            return Channel.ObtainMissingInformation(uniqueID, sessionID);
        }
        #endregion

        #region IPackageInfoProvider members

        public bool IsWaitingForRequest()
        {
            return Channel.IsWaitingForRequest(); 
        }

        public void Request(string uniqueID)
        {
            Channel.Request(uniqueID); 
        }
        #endregion
    }
}
