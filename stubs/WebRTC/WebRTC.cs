// Stand-in for Microsoft.MixedReality.WebRTC, whose native WebRTC engine no registry serves here for Linux. Only the
// members that OpenViduClient and its example call. It negotiates in SDP but carries no media: an offer is made from
// the transceivers and followed by one local host candidate, an answer connects the peer, and a video source asks its
// callback for frames, which go nowhere, while its track is sent on a connected peer.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.MixedReality.WebRTC
{
    public enum SdpMessageType { Offer, Answer }
    public enum MediaKind { Audio, Video }
    public enum IceConnectionState { New, Checking, Connected, Completed, Failed, Disconnected, Closed }

    public class SdpMessage
    {
        public SdpMessageType Type;
        public string Content;
    }

    public class IceCandidate
    {
        public string SdpMid;
        public int SdpMlineIndex;
        public string Content;
    }

    public class IceServer
    {
        public List<string> Urls = new List<string>();
    }

    public class PeerConnectionConfiguration
    {
        public List<IceServer> IceServers = new List<IceServer>();
    }

    public class PeerConnection
    {
        private readonly List<Transceiver> _transceivers = new List<Transceiver>();
        private readonly List<IceCandidate> _remoteCandidates = new List<IceCandidate>();
        private bool _initialized;

        public event Action Connected;
        public event Action<SdpMessage> LocalSdpReadytoSend;
        public event Action<IceCandidate> IceCandidateReadytoSend;
        public event Action<IceConnectionState> IceStateChanged;

        public bool IsConnected { get; private set; }

        /// <summary>
        /// The configuration is ignored here, so its ICE servers are never used, while the library
        /// sets up its native peer with them.
        /// </summary>
        public Task InitializeAsync(PeerConnectionConfiguration config = null)
        {
            _initialized = true;
            return Task.CompletedTask;
        }

        public Transceiver AddTransceiver(MediaKind mediaKind)
        {
            Transceiver transceiver = new Transceiver(this, mediaKind, _transceivers.Count.ToString());
            _transceivers.Add(transceiver);
            return transceiver;
        }

        /// <summary>
        /// Makes an SDP offer with one media section a transceiver, raised on LocalSdpReadytoSend, then gathers the
        /// local host candidate, raised on IceCandidateReadytoSend.
        /// </summary>
        public bool CreateOffer()
        {
            if (!_initialized) return false;
            StringBuilder sdp = new StringBuilder("v=0\r\no=- " + DateTime.UtcNow.Ticks + " 2 IN IP4 127.0.0.1\r\ns=-\r\nt=0 0\r\n");
            foreach (Transceiver transceiver in _transceivers)
            {
                sdp.Append(transceiver.MediaKind == MediaKind.Video ? "m=video 9 UDP/TLS/RTP/SAVPF 96\r\n" : "m=audio 9 UDP/TLS/RTP/SAVPF 111\r\n");
                sdp.Append("c=IN IP4 0.0.0.0\r\na=mid:" + transceiver.Mid + "\r\na=setup:actpass\r\n");
                sdp.Append("a=" + transceiver.SdpDirection + "\r\n");
                sdp.Append(transceiver.MediaKind == MediaKind.Video ? "a=rtpmap:96 VP8/90000\r\n" : "a=rtpmap:111 opus/48000/2\r\n");
            }
            LocalSdpReadytoSend?.Invoke(new SdpMessage { Type = SdpMessageType.Offer, Content = sdp.ToString() });
            // The one candidate is a fixed loopback host entry, where the library gathers
            // candidates from the machine's network.
            IceCandidateReadytoSend?.Invoke(new IceCandidate { SdpMid = "0", SdpMlineIndex = 0, Content = "candidate:2 1 udp 2113937151 127.0.0.1 50000 typ host" });
            return true;
        }

        /// <summary>Takes the remote answer; the peer then counts as connected.</summary>
        public Task SetRemoteDescriptionAsync(SdpMessage message)
        {
            // Only an answer is taken here and an offer fails, while the library also accepts a
            // remote offer. The peer counts as connected at once, with no ICE checks.
            if (message.Type != SdpMessageType.Answer || message.Content == null || !message.Content.StartsWith("v=0"))
            {
                return Task.FromException(new ArgumentException("Not an SDP answer."));
            }
            IceStateChanged?.Invoke(IceConnectionState.Checking);
            IsConnected = true;
            IceStateChanged?.Invoke(IceConnectionState.Connected);
            Connected?.Invoke();
            return Task.CompletedTask;
        }

        public void AddIceCandidate(IceCandidate candidate)
        {
            // Remote candidates are only stored and printed, not used for connectivity as in the
            // library.
            _remoteCandidates.Add(candidate);
            Console.WriteLine($"WebRTC: remote ICE candidate {candidate.SdpMid} {candidate.Content}");
        }

        public void Close()
        {
            if (!IsConnected) return;
            IsConnected = false;
            IceStateChanged?.Invoke(IceConnectionState.Closed);
        }
    }

    public class Transceiver
    {
        public enum Direction { SendReceive, SendOnly, ReceiveOnly, Inactive }

        private LocalVideoTrack _localVideoTrack;

        internal Transceiver(PeerConnection peerConnection, MediaKind mediaKind, string mid)
        {
            PeerConnection = peerConnection;
            MediaKind = mediaKind;
            Mid = mid;
        }

        public PeerConnection PeerConnection { get; }
        public MediaKind MediaKind { get; }
        public string Mid { get; }
        public Direction DesiredDirection { get; set; } = Direction.SendReceive;

        public LocalVideoTrack LocalVideoTrack
        {
            get => _localVideoTrack;
            set
            {
                _localVideoTrack = value;
                if (value != null) value.Transceiver = this;
            }
        }

        internal bool Sends => DesiredDirection == Direction.SendOnly || DesiredDirection == Direction.SendReceive;

        internal string SdpDirection => new[] { "sendrecv", "sendonly", "recvonly", "inactive" }[(int)DesiredDirection];
    }

    public class LocalVideoTrackInitConfig
    {
        public string trackName;
    }

    public class LocalVideoTrack : IDisposable
    {
        public Transceiver Transceiver { get; internal set; }

        public static LocalVideoTrack CreateFromSource(ExternalVideoTrackSource source, LocalVideoTrackInitConfig initConfig)
        {
            LocalVideoTrack track = new LocalVideoTrack();
            source.Track = track;
            return track;
        }

        /// <summary>Detaches the track, so that its source asks for no more frames.</summary>
        public void Dispose() => Transceiver = null;
    }

    public struct Argb32VideoFrame
    {
        public uint width;
        public uint height;
        public IntPtr data;
        public int stride;
    }

    public struct I420AVideoFrame
    {
        public uint width;
        public uint height;
        public IntPtr dataY;
        public IntPtr dataU;
        public IntPtr dataV;
        public IntPtr dataA;
        public int strideY;
        public int strideU;
        public int strideV;
        public int strideA;
    }

    /// <summary>A source's request for one frame; the callback answers it with CompleteRequest.</summary>
    public struct FrameRequest
    {
        public ExternalVideoTrackSource Source;

        /// <summary>
        /// Both overloads drop the frame, while the library hands it to the source's track.
        /// </summary>
        public void CompleteRequest(in Argb32VideoFrame frame) { }
        public void CompleteRequest(in I420AVideoFrame frame) { }
    }

    public delegate void Argb32VideoFrameRequestDelegate(in FrameRequest request);
    public delegate void I420AVideoFrameRequestDelegate(in FrameRequest request);

    /// <summary>Asks its callback for a frame about 30 times a second while its track is sent on a connected peer.</summary>
    public class ExternalVideoTrackSource : IDisposable
    {
        private readonly Action<FrameRequest> _requestFrame;
        private readonly Timer _timer;

        private ExternalVideoTrackSource(Action<FrameRequest> requestFrame)
        {
            _requestFrame = requestFrame;
            _timer = new Timer(_ => RequestFrame(), null, 33, 33);
        }

        internal LocalVideoTrack Track { get; set; }

        public static ExternalVideoTrackSource CreateFromArgb32Callback(Argb32VideoFrameRequestDelegate callback) => new ExternalVideoTrackSource(request => callback(in request));

        public static ExternalVideoTrackSource CreateFromI420ACallback(I420AVideoFrameRequestDelegate callback) => new ExternalVideoTrackSource(request => callback(in request));

        private void RequestFrame()
        {
            Transceiver transceiver = Track?.Transceiver;
            if (transceiver != null && transceiver.Sends && transceiver.PeerConnection.IsConnected)
            {
                _requestFrame(new FrameRequest { Source = this });
            }
        }

        public void Dispose() => _timer.Dispose();
    }
}
