/*
 * Checks that CallbackSinkHDA routes each HDA callback to the server instance registered under the
 * callback's instance number. Two servers are made over recording clients and registered as 1 and
 * 2, and read and data-change callbacks are sent to each. A callback for an unregistered number
 * throws and reaches no client. The servers are reached through pointers and are destroyed in
 * finally.
 */
using System.Collections.Generic;
using Galsanor.Core;
using Galsanor.Meters;
using Xunit;

namespace Galsanor.Tests
{
    public unsafe class HdaProxyTests
    {
        /// <summary>
        /// Records each callback as a line of text, so the test can compare exactly which calls
        /// reached which client, and in what order.
        /// </summary>
        class Client : IOpcHdaClient
        {
            public List<string> Got = new List<string>();

            public void OnReadComplete(int transactionID, int status, HistoricalSeries[] itemValues, int[] errors)
            {
                // Only the first series' client handle and the first error are recorded, which is
                // enough for the single-item calls this test makes.
                Got.Add(string.Format("read {0} {1} h{2} {3}", transactionID, status, itemValues[0].ClientHandle, errors[0]));
            }

            public void OnDataChange(int transactionID, int status, HistoricalSeries[] itemValues, int[] errors)
            {
                Got.Add(string.Format("change {0} {1} h{2} {3}", transactionID, status, itemValues[0].ClientHandle, errors[0]));
            }

            public void OnReadAttributeComplete(int transactionID, int status, int clientHandle, OpcHdaAttribute[] attributes, int[] errors)
            {
                Got.Add("attributes");
            }

            public void ShutdownRequest(string reason)
            {
                Got.Add("shutdown");
            }
        }

        [Fact]
        public void CallbacksReachOnlyTheInstanceTheyAreFor()
        {
            var sink = new CallbackSinkHDA();
            Client first = new Client(), second = new Client();
            COpcHdaServer* server1 = COpcHdaServer.Create(first);
            COpcHdaServer* server2 = COpcHdaServer.Create(second);
            try
            {
                sink.RegisterHdaInstance(1, new COpcCallbacks(server1));
                sink.RegisterHdaInstance(2, new COpcCallbacks(server2));
                var series = new[] { new HistoricalSeries { ClientHandle = 7, Data = new List<VQT>() } };

                // The first argument picks the instance: 2 reaches the second client and 1 the
                // first.
                Assert.True(sink.cbReadComplete(2, 11, 0, series, new[] { 0 }));
                Assert.True(sink.cbDataChange(1, 12, 1, series, new[] { 0x40041002 }));
                // Errors are formatted in decimal, so 0x40041002 appears as 1074008066.
                Assert.Equal(new[] { "change 12 1 h7 1074008066" }, first.Got);
                Assert.Equal(new[] { "read 11 0 h7 0" }, second.Got);

                sink.UnregisterHdaInstance(2);
                // Once instance 2 is unregistered, its callback throws KeyNotFoundException, and
                // the second client still holds only its earlier entry.
                Assert.Throws<KeyNotFoundException>(() => sink.cbReadComplete(2, 13, 0, series, new[] { 0 }));
                Assert.Single(second.Got);
            }
            finally
            {
                // In finally, so both servers are destroyed even when an assertion fails.
                COpcHdaServer.Destroy(server1);
                COpcHdaServer.Destroy(server2);
            }
        }
    }
}
