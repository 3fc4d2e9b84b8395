using System;
using System.Collections.Concurrent;
using System.Threading;
using GarveVik.commons;
using Xunit;

namespace QuanoNia.Tests
{
    public class ClientDelegateManagerTests
    {
        static void WaitUntil(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
        }

        [Fact]
        public void SubscriberThatKeepsThrowingIsRetriedThenRemoved()
        {
            var manager = new ClientDelegateManager(3, 1);
            int calls = 0;
            Action subscriber = () => { Interlocked.Increment(ref calls); throw new InvalidOperationException("broken"); };
            manager.addDelegate(subscriber);

            manager.Execute();

            WaitUntil(() => !manager.Contains(subscriber));
            Assert.False(manager.Contains(subscriber));
            Assert.Equal(3, calls);
        }

        [Fact]
        public void SubscribersAddedWhileDispatchingDoNotBreakIt()
        {
            var manager = new ClientDelegateManager();
            var called = new ConcurrentDictionary<int, bool>();
            Action<int> add = number => manager.addDelegate(new Action(() => called[number] = true));
            for (int i = 0; i < 1000; i++)
                add(i);
            var adder = new Thread(() => { for (int i = 1000; i < 2000; i++) add(i); });

            adder.Start();
            manager.Execute();
            adder.Join();

            WaitUntil(() => called.Count >= 1000);
            for (int i = 0; i < 1000; i++)
                Assert.True(called.ContainsKey(i));
        }

        [Fact]
        public void BusyServerIsNotCountedAsRetry()
        {
            var manager = new ClientDelegateManager(1, 1);
            int calls = 0;
            var delivered = new ManualResetEventSlim();
            Action subscriber = () =>
            {
                if (Interlocked.Increment(ref calls) < 4)
                    throw new Exception("Call was rejected by callee. (RPC_E_SERVERCALL_RETRYLATER)");
                delivered.Set();
            };
            manager.addDelegate(subscriber);

            manager.Execute();

            Assert.True(delivered.Wait(TimeSpan.FromSeconds(5)));
            Assert.Equal(4, calls);
            Assert.True(manager.Contains(subscriber));
        }

        [Fact]
        public void StoppedManagerDeliversNothing()
        {
            var manager = new ClientDelegateManager();
            int calls = 0;
            Action<int> subscriber = value => Interlocked.Increment(ref calls);
            manager.addDelegate(subscriber);
            manager.Stop();

            manager.Execute(5);

            WaitUntil(() => !manager.Contains(subscriber));
            Assert.Equal(0, calls);
        }
    }
}
