using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using GarveVik.items;
using QuanoNia.Client;
using QuanoNiaCommon.datacontracts.subscriptions;
using Xunit;
using DataItem = QuanoNiaCommon.datacontracts.subscriptions.Item;
using Component = QuanoNia.Client.Component;
using DataComponent = QuanoNiaCommon.datacontracts.subscriptions.Component;
using Item = QuanoNia.Client.Item;
using Version = QuanoNia.Client.Version;

namespace QuanoNia.Tests
{
    /// <summary>
    /// Calls ItemCallbackClient as the agent service would and reads what a Session raises.
    /// ItemClient is one per process, so every event reaches every Session made so far: each test
    /// waits for its own item's name.
    /// </summary>
    [Collection("Agent service")]
    public class SessionTests
    {
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        static readonly DateTime TrialEnd = new DateTime(2027, 1, 31);

        static T Next<T>(BlockingCollection<T> arrived, Func<T, bool> wanted)
        {
            T value;
            while (arrived.TryTake(out value, Wait))
                if (wanted(value))
                    return value;
            throw new TimeoutException("no event arrived");
        }

        static Strategy NewVersion(string name, AssociationType association)
        {
            return new Strategy
            {
                Name = name,
                Status = "Active",
                StatusID = 7,
                Expiration = new DateTime(2027, 6, 30),
                Association = association,
                TrialFinalization = TrialEnd,
                Components = new List<DataComponent> { new DataComponent { Name = name + ".indicator", Type = 3 } },
                ItemName = "Momentum"
            };
        }

        [Fact]
        public void ItemAndVersionCallbacksRaiseSessionEventsWithConvertedData()
        {
            var session = new Session();
            var items = new BlockingCollection<Item>();
            var versions = new BlockingCollection<Tuple<Item, Version>>();
            session.ItemAdded += items.Add;
            session.ItemVersionAdded += (item, version) => versions.Add(Tuple.Create(item, version));
            var trial = NewVersion("1.0 trial", AssociationType.FreeTrial);
            var bought = NewVersion("1.0", AssociationType.Subscription);
            var data = new DataItem
            {
                Name = "Momentum",
                Status = "Active",
                Association = AssociationType.FreeTrial,
                TrialFinalization = TrialEnd,
                Versions = new List<Strategy> { trial, bought }
            };
            var callback = new ItemCallbackClient();

            callback.ItemAdded(data);
            var added = Next(items, i => i.Name == "Momentum");
            callback.VersionAdded(data, trial);
            var versionAdded = Next(versions, v => v.Item1.Name == "Momentum");

            Assert.Equal("Active", added.Status);
            Assert.True(added.IsFreeTrial);
            Assert.Equal(TrialEnd, added.FreeTrialEndDate);
            Assert.Equal(2, added.Vector.Count);
            var first = (Version)added.Vector.GetAt(0);
            Assert.Equal("1.0 trial", first.Name);
            Assert.Equal(7, first.StatusID);
            Assert.True(first.IsFreeTrial);
            Assert.False(((Version)added.Vector.GetAt(1)).IsFreeTrial);
            var component = (Component)first.GetAt(0);
            Assert.Equal("1.0 trial.indicator", component.Name);
            Assert.Equal(3, component.Type);
            Assert.Equal("1.0 trial", versionAdded.Item2.Name);
            Assert.True(versionAdded.Item2.IsFreeTrial);
            Assert.Equal(TrialEnd, versionAdded.Item2.FreeTrialEndDate);
            Assert.Same(data, trial.Item);
        }

        [Fact]
        public void ItemWithoutStatusOrVersionsArrivesPendingWithEmptyVector()
        {
            var session = new Session();
            var items = new BlockingCollection<Item>();
            session.ItemUpdated += items.Add;

            new ItemCallbackClient().ItemUpdated(new DataItem { Name = "Bare", Status = "" });
            var updated = Next(items, i => i.Name == "Bare");

            Assert.Equal("Pending", updated.Status);
            Assert.Equal(0, updated.Vector.Count);
            Assert.False(updated.IsFreeTrial);
        }

        [Fact]
        public void LookupStatusOfNoIdAnswersNull()
        {
            Assert.Null(new Session().LookupStatus(0));
        }
    }
}
