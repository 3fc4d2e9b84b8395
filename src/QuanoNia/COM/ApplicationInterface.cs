/*
 * Declares the agent's COM contract: the interfaces exposed to COM clients, the event interfaces
 * they sink, the enums both use, and .NET delegates whose signatures mirror those events. Event
 * interfaces are IDispatch-based, so late-bound clients receive them by DispId. The object
 * interfaces are IUnknown-based and are bound through their vtable. COM clients compile against
 * these layouts, so the Guid values, member order and DispId numbers form a fixed contract, and
 * changing any of them breaks existing clients.
 */
using System;
using System.ServiceModel;
using QuanoNia.Client;
using System.Runtime.InteropServices;
using GarveVik;
using GarveVik.packageinfo;
using log4net;

using GarveVik.common;


namespace QuanoNia.COM
{
	#region Enums
	/// <summary>
	/// Implicit values 0 to 4 in declaration order; inserting a member renumbers every member after
	/// it for COM callers.
	/// </summary>
	[ComVisible(true)]
	public enum EFeedStatus
	{
		FEED_STATUS_CONNECTED,
		FEED_STATUS_CONNECTING,
		FEED_STATUS_NOT_CONNECTED,
		FEED_STATUS_ABORTED,
		FEED_STATUS_NOT_AVAILABLE
	}

	/// <summary>
	/// Numbering starts at 1, so SessionChanged through FeedStatusChanged are 1 to 5;
	/// IApplicationEvents uses these values as its DispIds.
	/// </summary>
	[ComVisible(true)]
	public enum EApplicationEventsDISPID
	{
		SessionChanged = 1,
		ReceivedPackageInfo,
		ReceivedPackageInfoError,
		SessionInitialized,
		FeedStatusChanged
	}

	/// <summary>
	/// Item events take 1 to 3 and version events restart at 100, so ItemVersionProductUpdating is
	/// 103; ISessionEvents uses these values as its DispIds.
	/// </summary>
	[ComVisible(true)]
	public enum ESessionEventsDISPID
	{
		ItemRemoved = 1,
		ItemAdded,
		ItemUpdated,
		ItemVersionRemoved = 100,
		ItemVersionAdded,
		ItemVersionUpdated,
		ItemVersionProductUpdating
	}

	/// <summary>
	/// Test is 0 and Trade is 1, as read through ITestOrTrade.Selection.
	/// </summary>
	[ComVisible(true)]
	public enum ETestOrTradeOption
	{
		Test,
		Trade
	}
	#endregion

	#region Interfaces
    /// <summary>
    /// In an IUnknown interface the member order fixes the vtable slots, so new members belong at
    /// the end.
    /// </summary>
    [ComVisible(true)]
    [Guid("B846DB6A-D0F9-4730-B659-A7E6115A3A9A")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IApplication
    {
        QuanoNia.Client.Session Session { get; }
        string Status { get; }
        EFeedStatus FeedStatus { get; set; }
        void LoadCurrentSession();
        void LoadSession(Int32 id, string userScreenName, int userGroupId);
        void Disconnect();
        void AddProperty(Int32 type, Object value);
        /// <summary>
        /// The outcome comes back as a ValidationResults value, with the explanation in
        /// resultReason.
        /// </summary>
        ValidationResults ValidateComponent(string name, Int32 type, out string resultReason);
        /// <summary>
        /// Besides the result and reason, returns the matching item and version as out parameters.
        /// </summary>
        ValidationResults GetVersionFromComponent(string name, Int32 type, out string resultReason, out QuanoNia.Client.Item item, out QuanoNia.Client.Version version);
        Boolean IsComponent(string name, Int32 type);
        Boolean IsWaitingForPackageInfoRequest();
        void RequestPackageInfo(string uniqueID);
        void LaunchService();
        void ShowFreeTrialsEnvNotAllowWarning(string itemName);
        void ShowFreeTrialEndingWarning(string itemName);
    }


    [ComVisible(true)]
	[Guid("80818E43-84D3-44a6-B51C-F897B6A1C61D")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IComponent
	{
		Int32 Type { get; }
		string Name { get; }
	}

	/// <summary>
	/// Session event sink; each method is dispatched by the DispId taken from ESessionEventsDISPID.
	/// </summary>
	[ComVisible(true)]
	[Guid("348B9750-082F-4faa-BC72-0ADCAA1D2F2B")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface ISessionEvents
	{
		[DispId((Int32)(ESessionEventsDISPID.ItemRemoved))]
		void ItemRemoved(QuanoNia.Client.Item item);
		[DispId((Int32)(ESessionEventsDISPID.ItemAdded))]
		void ItemAdded(QuanoNia.Client.Item item);

		[DispId((Int32)(ESessionEventsDISPID.ItemUpdated))]
		void ItemUpdated(QuanoNia.Client.Item item);
		[DispId((Int32)(ESessionEventsDISPID.ItemVersionRemoved))]
		void ItemVersionRemoved(QuanoNia.Client.Item item, QuanoNia.Client.Version version);

		[DispId((Int32)(ESessionEventsDISPID.ItemVersionAdded))]
		void ItemVersionAdded(QuanoNia.Client.Item item, QuanoNia.Client.Version version);

		[DispId((Int32)(ESessionEventsDISPID.ItemVersionUpdated))]
		void ItemVersionUpdated(QuanoNia.Client.Item item, QuanoNia.Client.Version version);

		[DispId((Int32)(ESessionEventsDISPID.ItemVersionProductUpdating))]
		void ItemVersionProductUpdating(QuanoNia.Client.Item item, QuanoNia.Client.Version version);

	}
	
	[Guid("47C976E0-C208-4740-AC42-41212D3C34F0"), ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IApplicationEvents
	{

		[DispId((Int32)(EApplicationEventsDISPID.SessionChanged))]
		void SessionChanged();

		/// <summary>
		/// Has the same string, object and int shape as the OnReceivedPackageInfo delegate below.
		/// </summary>
		[DispId((Int32)(EApplicationEventsDISPID.ReceivedPackageInfo))]
		void ReceivedPackageInfo(string uniqueID, Object stream, Int32 size);

		[DispId((Int32)(EApplicationEventsDISPID.ReceivedPackageInfoError))]
		void ReceivedPackageInfoError(string uniqueID, string error);

		[DispId((Int32)(EApplicationEventsDISPID.SessionInitialized))]
		void SessionInitialized();

		[DispId((Int32)(EApplicationEventsDISPID.FeedStatusChanged))]
		void FeedStatusChanged(EFeedStatus feedStatus);

    }


	#region ISession
	[Guid("20A716DF-44F9-4e80-8263-E9C2347B289F")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ISession
	{
		string Status { get; }
		Int32 ID { get; }
		IStatus LookupStatus(Int32 statusID);
		QuanoNia.Client.Items Vector { get; }
		Boolean IsInitialized { get; }
	}
	#endregion ISession


	#region IStatus
	[Guid("AE390956-1421-46d9-8C5C-532EA1B3A7F3")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IStatus
	{
		Int32 ID { get; }
		string Label { get; }
		string Content { get; }
		Int32 DisplayTime { get; }
	}
	#endregion IStatus

	#region IVector
	/// <summary>
	/// Index-based collection access for COM clients; GetAt returns Object, so callers cast each
	/// element themselves.
	/// </summary>
	[Guid("AB0E2936-0B44-41e6-BAF9-F73A7EE8426A")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IVector
	{
		Int32 Count { get; }
		Object GetAt(Int32 index);
	}
	#endregion IVector

	#region ITestOrTrade
	[Guid("1B20E617-9D91-418C-8CF3-B1EF95AC2E22")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ITestOrTrade
	{
		string ActiveAccount { get; set; }
		ETestOrTradeOption Selection { get; }
		Boolean Confirmation { get; }
		Boolean DoNotDisplayUIAgain { get; set; }
		void AddAccount(string accountName);
		/// <summary>
		/// Takes the parent window's handle as an IntPtr.
		/// </summary>
		void ShowSelectionUI(IntPtr parentWndHandle);
	}
	#endregion ITestOrTrade

	#region IVersion
	[Guid("79651EDF-4070-4cf8-8788-1062CA1D5C4E")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IVersion
	{
		string Status { get; }
		Int32 StatusID { get; }
		string Name { get; }
		DateTime Expiration { get; }
		Boolean IsFreeTrial { get; }
		DateTime FreeTrialEndDate { get; }
	}
	#endregion IVersion


	#region IItem
	[Guid("4DBDFDDB-C5D8-416b-ADBA-3501A291F8B9")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IItem
	{
		string Status { get; }
		string Name { get; }
		QuanoNia.Client.Versions Vector { get; }
		Boolean IsFreeTrial { get; }
		DateTime FreeTrialEndDate { get; }
	}
	#endregion IItem

    /// <summary>
    /// pass is 0, fail is 1 and pending is 2, in declaration order.
    /// </summary>
    [ComVisible(true)]
    public enum ValidationResults
    {
        pass,
        fail,
        pending
    }
	#endregion Interfaces


}

namespace QuanoNia.Client
{
	#region Delegates
	/// <summary>
	/// Delegate types whose signatures match the event methods above. For example,
	/// OnReceivedPackageInfo takes the same string, object and int as
	/// IApplicationEvents.ReceivedPackageInfo.
	/// </summary>
	public delegate void OnSessionChanged();
	public delegate void FeedStatusChangedDelayed();
	public delegate void OnReceivedPackageInfo(string uniqueID, object stream, int size);
	public delegate void OnReceivedPackageInfoError(string uniqueID, string error);
	public delegate void OnFeedStatusChanged(QuanoNia.COM.EFeedStatus feedStatus);
	public delegate void OnSessionError(string error);
	public delegate void LoadSessionDelayed(int id);
	public delegate void LoadCurrentSessionDelayed();

	public delegate void OnSessionLoadCompleted();
	public delegate void OnSessionInitialized();
	#endregion delegates
}
