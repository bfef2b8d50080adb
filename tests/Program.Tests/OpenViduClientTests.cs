/*
 * Drives OpenViduClient end to end against a local server on port 4443, then checks the server's
 * log (read from the file named by OPENVIDU_LOG) and the test host's Output. Each test uses a
 * fresh session name built from a GUID. It records the log length first, so only lines written
 * during that test are searched. Connect creates the client and awaits ConnectAsync, and most
 * tests then wait for PeerConnected before asserting and end with Disconnect. Private members of
 * the client are reached by name through the host's Field helper and reflection.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.MixedReality.WebRTC;
using OpenVidu;
using Xunit;
using static Program.Tests.InspireHost;

namespace Program.Tests
{
    /// <summary>
    /// Runs against the OpenVidu server stand-in that tests/run.sh starts, reading what it printed.
    /// </summary>
    public class OpenViduClientTests
    {
        /// <summary>
        /// REST calls and the socket share host and port 4443; Secret is the value the server
        /// accepts, and the refused case passes another.
        /// </summary>
        private const string Server = "http://127.0.0.1:4443", Socket = "ws://127.0.0.1:4443/openvidu", Secret = "MY_SECRET";

        /// <summary>
        /// Expression-bodied, so every read calls ReadShared again and sees lines the server has
        /// appended since.
        /// </summary>
        private static string ServerLog => ReadShared(Environment.GetEnvironmentVariable("OPENVIDU_LOG"));

        private static async Task<OpenViduClient> Connect(string session, string secret = Secret)
        {
            OpenViduClient client = new OpenViduClient(Server, Socket, secret, session);
            await client.ConnectAsync();
            return client;
        }

        [Fact]
        public async Task ConnectCreatesTheSessionJoinsAndPublishes()
        {
            string session = "connect-" + Guid.NewGuid().ToString("N");
            int mark = ServerLog.Length, outputMark = Output.Length;
            OpenViduClient client = await Connect(session);
            Eventually(() => client.PeerConnected);
            // Gives the client time to send the two or more pings counted below.
            Thread.Sleep(3500);
            string log = ServerLog.Substring(mark);
            Assert.Contains("session " + session + " created", log);
            // Carriage returns are stripped so \n matches. The \1 backreference requires joinRoom
            // and the ICE candidate, in that order, to name the same con_ id the server reported
            // making.
            Assert.Matches("connection (con_\\w+) made in " + session + "\n(.|\n)*rpc joinRoom session=" + session + " token=ws://127.0.0.1\\?sessionId=" + session + "&token=tok_\\w+ -> joined as \\1(.|\n)*rpc onIceCandidate endpoint=\\1 candidate=candidate:2 1 udp", log.Replace("\r", ""));
            Assert.Contains("rpc publishVideo session=" + session, log);
            Assert.True(Count(log, "rpc ping") >= 2);
            Assert.Contains("ICE state: Connected", Output.Substring(outputMark));
            Assert.Contains("WebRTC: remote ICE candidate 0 candidate:1 1 udp 2113937151 127.0.0.1 40000 typ host", Output.Substring(outputMark));
            client.Disconnect();
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task VideoTrackIsSentAndItsSourceAskedForFrames(bool i420a)
        {
            OpenViduClient client = await Connect("video-" + Guid.NewGuid().ToString("N"));
            Eventually(() => client.PeerConnected);
            int frames = 0;
            if (i420a)
            {
                // Interlocked keeps the count exact if frame requests arrive concurrently.
                client.AddVideoTrackSourceCallbackI420A((in FrameRequest request) => Interlocked.Increment(ref frames));
            }
            else
            {
                client.AddVideoTrackSourceCallbackArgb32((in FrameRequest request) => Interlocked.Increment(ref frames));
            }
            Eventually(() => frames > 5);
            client.Disconnect();
            // The first pause lets requests already under way finish; if the count still changes
            // during the second pause, the source was not stopped.
            Thread.Sleep(200);
            int stopped = frames;
            Thread.Sleep(300);
            Assert.Equal(stopped, frames);
        }

        [Fact]
        public async Task DisconnectDeletesTheSessionAndTheConnection()
        {
            string session = "disconnect-" + Guid.NewGuid().ToString("N");
            int mark = ServerLog.Length;
            OpenViduClient client = await Connect(session);
            Eventually(() => client.PeerConnected);
            client.Disconnect();
            Assert.False(client.PeerConnected);
            Eventually(() => ServerLog.Substring(mark).Contains("socket closed for con_"));
            string log = ServerLog.Substring(mark);
            Assert.Contains("session " + session + " deleted", log);
            Assert.Contains("DELETE /openvidu/api/sessions/" + session + "/connection/con_", log);
        }

        [Fact]
        public async Task ClosingTheConnectionAndTheSessionReportsSuccess()
        {
            OpenViduClient client = await Connect("close-" + Guid.NewGuid().ToString("N"));
            // Both close methods are invoked by reflection with no arguments. A second
            // CloseSession on the already closed session must return false.
            object rest = Field<object>(client, "_openViduRestClient");
            Func<string, bool> call = method => (bool)rest.GetType().GetMethod(method).Invoke(rest, null);
            Assert.True(call("CloseConnection"));
            Assert.True(call("CloseSession"));
            Assert.False(call("CloseSession"));
            client.Disconnect();
        }

        [Fact]
        public async Task EmptyUriWrongSecretOrUnopenedSocketStopBeforeJoining()
        {
            // A whitespace-only server URI and an empty socket URI are both rejected by the
            // constructor.
            Assert.Throws<ArgumentException>(() => new OpenViduClient(" ", Socket, Secret, "s"));
            Assert.Throws<ArgumentException>(() => new OpenViduClient(Server, "", Secret, "s"));

            string session = "refused-" + Guid.NewGuid().ToString("N");
            int mark = ServerLog.Length;
            // With a wrong secret, ConnectAsync completes without throwing, but the server answers
            // 401 and never creates the session or sees joinRoom.
            OpenViduClient client = await Connect(session, "WRONG");
            string log = ServerLog.Substring(mark);
            Assert.Contains("POST /openvidu/api/sessions/" + session + "/connection -> 401", log);
            Assert.DoesNotContain("created", log);
            Assert.DoesNotContain("rpc joinRoom", log);
            Assert.False(client.PeerConnected);
            client.Disconnect();

            // Nothing listens on port 1, so ConnectAsync is expected to give up with a
            // TimeoutException.
            OpenViduClient unopened = new OpenViduClient(Server, "ws://127.0.0.1:1/openvidu", Secret, "unopened-" + Guid.NewGuid().ToString("N"));
            await Assert.ThrowsAsync<TimeoutException>(() => unopened.ConnectAsync());
        }
    }
}
