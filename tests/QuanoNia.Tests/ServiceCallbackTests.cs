using System;
using System.Collections.Concurrent;
using GarveVik.items;
using GarveVik.packageinfo;
using QuadaRoNetworkLibrary;
using Xunit;

namespace QuanoNia.Tests
{
    /// <summary>
    /// Calls the callback clients as the agent service would and reads what the clients' events
    /// hand their subscribers.
    /// </summary>
    [Collection("Agent service")]
    public class ServiceCallbackTests
    {
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        [Fact]
        public void ExpireAllItemsReachesOnExpiredItems()
        {
            var expired = new BlockingCollection<bool>();
            ItemCallbackClient.delExpireAllItems subscriber = () => expired.Add(true);
            ItemClient.Instance.OnExpiredItems += subscriber;

            new ItemCallbackClient().ExpireAllItems();

            Assert.True(expired.TryTake(out _, Wait));

            // A reconnect that fails keeps the client, and with it its subscribers.
            Assert.Throws<CriticalException>(() => ItemClient.Instance.getCurrentItems());
            new ItemCallbackClient().ExpireAllItems();

            Assert.True(expired.TryTake(out _, Wait));
            ItemClient.Instance.OnExpiredItems -= subscriber;
        }

        [Fact]
        public void PackageInfoRequestAndErrorReachTheirSubscribers()
        {
            var requests = new BlockingCollection<string>();
            var errors = new BlockingCollection<string>();
            PackageInfoCallbackClient.delRequestInfo onRequest = requests.Add;
            PackageInfoCallbackClient.delReceivedError onError = (id, text) => errors.Add(id + ":" + text);
            PackageInfoClient.Instance.OnRequestInfo += onRequest;
            PackageInfoClient.Instance.OnReceivedError += onError;
            var callback = new PackageInfoCallbackClient();

            callback.RequestInfo("package-17");
            callback.ReceivedError("package-18", "not found");

            string request, error;
            Assert.True(requests.TryTake(out request, Wait));
            Assert.Equal("package-17", request);
            Assert.True(errors.TryTake(out error, Wait));
            Assert.Equal("package-18:not found", error);

            // A reconnect that fails keeps the client and its subscribers; Disconnect then finds
            // no channel to close. No other test uses PackageInfoClient, whose events stay stopped.
            Assert.Throws<CriticalException>(() => PackageInfoClient.Instance.IsWaitingForRequest());
            callback.RequestInfo("package-19");
            Assert.True(requests.TryTake(out request, Wait));
            Assert.Equal("package-19", request);
            PackageInfoClient.Disconnect();
        }
    }
}
