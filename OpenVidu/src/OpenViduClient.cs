using Microsoft.MixedReality.WebRTC;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Security.Authentication;
using System.Threading.Tasks;
using System.Timers;
using WebSocket4Net;

namespace OpenVidu
{
    public class OpenViduClient
    {
        public enum OpenViduType
        {
            Ping,
            JoinRoom,
            PublishVideo,
            ReceiveVideoFrom,
            OnIceCandidate,
            SendMessage,
        }

        /// : Rest client wrapper for OpenVidu
        private OpenViduRest _openViduRestClient;
        /// : Microsoft webrtc client wrapper
        private PeerConnection _peerConnection;
        /// : Check if peer connection is opened
        private bool _peerConnected;
        /// : Check if websocket is opened
        private bool _wsOpened;
        /// : ID of the next JSON-RPC request, shared by all its methods
        private int _rpcSequenceId;
        /// : Timer do check openvidu connection
        private Timer _pingTimer;
        /// : OpenVidu websocket connection provided by SuperSocket Websocket4Net
        private WebSocket _openViduWebSocket;
        /// : OpenVidu RPC table (synchronized) to check for message event and receive answers
        private Hashtable _openViduRPCMessages;
        /// : OpenVidu SDP Answer sent by the server
        private SdpMessage _openViduSDPAnswer;
        /// : Video source and track added to the peer connection, released on Disconnect
        private ExternalVideoTrackSource _videoTrackSource;
        private LocalVideoTrack _localVideoTrack;

        /// : OpenVidu Full URI (DNS or IP)
        private string _openViduUri;
        /// : OpenVidu session to connect
        private string _openViduSessionName;
        /// : OpenVidu user secret key
        private string _openViduSecretKey;

        /// : Indicate if peer is connected
        public bool PeerConnected { get => _peerConnected; set => _peerConnected = value; }

        /// <summary>
        /// Ctor of video streaming client
        /// </summary>
        /// <param name="openViduUri">OpenVidu DNS or IP:PORT, may not be null or empty</param>
        /// <param name="webSocketUri">OpenVidu websocket DNS or IP:PORT, may not be null or empty</param>
        /// <param name="openViduSecretKey">OpenVidu user secret</param>
        public OpenViduClient(string openViduUri, string webSocketUri, string openViduSecretKey, string openViduSessionName)
        {
            // Whitespace-only input is also rejected; the second check already covers empty
            // strings. The session name and secret are not validated.
            if (string.IsNullOrEmpty(openViduUri) || string.IsNullOrWhiteSpace(openViduUri)) throw new ArgumentException("OpenVidu URL may not be null or empty.");
            if (string.IsNullOrEmpty(webSocketUri) || string.IsNullOrWhiteSpace(webSocketUri)) throw new ArgumentException("OpenVidu websocket URL may not be null or empty.");

            _openViduUri = openViduUri;
            _openViduSessionName = openViduSessionName;
            _openViduSecretKey = openViduSecretKey;

            _openViduRestClient = new OpenViduRest(_openViduUri, _openViduSecretKey, _openViduSessionName);

            // Empty subprotocol, no cookies or custom headers, version None and SslProtocols.None
            // with receive buffer 0 leave the choice of protocol version and TLS to WebSocket4Net
            // defaults.
            _openViduWebSocket = new WebSocket(webSocketUri, "", null, null, "", "", WebSocketVersion.None, null, SslProtocols.None, 0);
            _openViduWebSocket.Opened += Websocket_Opened;
            _openViduWebSocket.Error += Websocket_Error;
            _openViduWebSocket.Closed += Websocket_Closed;
            _openViduWebSocket.MessageReceived += Websocket_MessageReceived;
        }

        /// <summary>
        /// Blocking method to connect to OpenVidu server
        /// </summary>
        public async Task ConnectAsync()
        {
            if (_openViduRestClient != null)
            {
                // The session is created only when the GET does not return 200. The result of
                // CreateSession is ignored, so a failed create still goes on to open the
                // websocket.
                if (!_openViduRestClient.SessionExist()) _openViduRestClient.CreateSession();

                _openViduWebSocket.Open();
                {
                    // The wait runs for at most about 3 seconds (6 sleeps of 500 ms) and then
                    // fails with a TimeoutException. It blocks the calling thread even though the
                    // method is async.
                    int timeout = 5;
                    while (!_wsOpened)
                    {
                        System.Threading.Thread.Sleep(500);
                        // On timeout nothing is created, so _peerConnection stays null and the
                        // AddVideoTrack methods do nothing.
                        if (timeout <= 0) throw new TimeoutException("OpenVidu websocket did not open.");
                        timeout--;
                    }
                }
                // The join must go out only after _wsOpened is true, since Websocket_Opened
                // creates _openViduRPCMessages and the send methods add to it.
                if (_openViduRestClient.CreateConnection())
                {
                    string token = _openViduRestClient.ConnectionTokenResponce;
                    // A 200 response without a token stops here. The REST connection is left open
                    // until Disconnect or a websocket close.
                    if (string.IsNullOrEmpty(token)) return;
                    //send join message
                    SendJoinMessage(token, _openViduSessionName, _openViduRestClient.OpenViduAuthToken);

                    var config = new PeerConnectionConfiguration
                    {
                        IceServers = new List<IceServer> {
                    new IceServer{ Urls = {"stun:stun.l.google.com:19302" } }}
                    };

                    _peerConnection = new PeerConnection();
                    await _peerConnection.InitializeAsync(config);

                    // These handlers are attached before CreateOffer, so the LocalSdpReadytoSend
                    // event raised by the offer is not missed.
                    _peerConnection.Connected += () =>
                    {
                        _peerConnected = true;
                    };

                    // The local SDP offer is sent as the publishVideo request. Its reply carries
                    // the SDP answer that is applied in Websocket_MessageReceived.
                    _peerConnection.LocalSdpReadytoSend += delegate (SdpMessage message)
                    {
                        SendPublishVideoMessage(message);
                    };

                    _peerConnection.IceCandidateReadytoSend += delegate (IceCandidate candidate)
                    {
                        SendIceCandidateMessage(candidate);
                    };

                    _peerConnection.IceStateChanged += delegate (IceConnectionState newState)
                    {
                        Console.WriteLine($"ICE state: {newState}");
                    };

                    //Finally create offer to OpenVidu
                    _peerConnection.CreateOffer();

                    // Send ping message to check if OpenVidu still alive on websocket
                    _pingTimer = new Timer { Interval = 3000, Enabled = true };
                    // The timer runs on a thread-pool thread, so pings can run alongside the
                    // message handler and the other send methods. All of them share
                    // _rpcSequenceId and the dictionary.
                    _pingTimer.Elapsed += delegate (object s_timer, ElapsedEventArgs e_timer)
                    {
                        SendPingMessage();
                    };
                }
            }
        }

        /// <summary>
        /// Order: REST session and connection first, then the ping timer, websocket and peer, and
        /// last the video track and its source. The websocket close also triggers Websocket_Closed,
        /// which calls CloseConnection again.
        /// </summary>
        public void Disconnect()
        {
            if (_openViduRestClient != null)
            {
                // This deletes the whole session on the server, not only this client's connection.
                _openViduRestClient.CloseSession();
                _openViduRestClient.CloseConnection();
            }

            if (_pingTimer != null) _pingTimer.Stop();

            if (_openViduWebSocket != null) _openViduWebSocket.Close();

            if (_peerConnection != null) _peerConnection.Close();

            if (_localVideoTrack != null) _localVideoTrack.Dispose();
            if (_videoTrackSource != null) _videoTrackSource.Dispose();

            _peerConnected = false;
        }

        /// <summary>
        /// Call this after ConnectAsync has created the peer connection, otherwise it returns
        /// without adding a track. A failure while adding the transceiver releases the track and its
        /// source, and is thrown to the caller.
        /// </summary>
        public void AddVideoTrackSourceCallbackArgb32(Argb32VideoFrameRequestDelegate onFrameRequested)
        {
            if (_peerConnection == null) return;

            ExternalVideoTrackSource customVideoSource = ExternalVideoTrackSource.CreateFromArgb32Callback(onFrameRequested);
            var trackSettings = new LocalVideoTrackInitConfig
            {
                trackName = "webcam_track"
            };

            LocalVideoTrack localVideoTrack = LocalVideoTrack.CreateFromSource(customVideoSource, trackSettings);

            try
            {
                Transceiver videoTransceiver = _peerConnection.AddTransceiver(MediaKind.Video);
                videoTransceiver.DesiredDirection = Transceiver.Direction.SendOnly;
                // Sets up a send-only video transceiver, since this client only publishes and
                // never receives.
                videoTransceiver.LocalVideoTrack = localVideoTrack;
            }
            catch
            {
                localVideoTrack.Dispose();
                customVideoSource.Dispose();
                throw;
            }
            _localVideoTrack = localVideoTrack;
            _videoTrackSource = customVideoSource;
        }

        public void AddVideoTrackSourceCallbackI420A(I420AVideoFrameRequestDelegate onFrameRequested)
        {
            if (_peerConnection == null) return;

            ExternalVideoTrackSource customVideoSource = ExternalVideoTrackSource.CreateFromI420ACallback(onFrameRequested);
            var trackSettings = new LocalVideoTrackInitConfig
            {
                trackName = "webcam_track"
            };

            LocalVideoTrack localVideoTrack = LocalVideoTrack.CreateFromSource(customVideoSource, trackSettings);

            try
            {
                Transceiver videoTransceiver = _peerConnection.AddTransceiver(MediaKind.Video);
                videoTransceiver.DesiredDirection = Transceiver.Direction.SendOnly;
                videoTransceiver.LocalVideoTrack = localVideoTrack;
            }
            catch
            {
                localVideoTrack.Dispose();
                customVideoSource.Dispose();
                throw;
            }
            _localVideoTrack = localVideoTrack;
            _videoTrackSource = customVideoSource;
        }

        private void SendPingMessage()
        {
            try
            {
                // The ids come from one counter shared by all request types. The reply's id is
                // looked up in _openViduRPCMessages to decide how to parse it.
                long pingSqnId = System.Threading.Interlocked.Increment(ref _rpcSequenceId) - 1;
                string pingJsonMessage = JsonConvert.SerializeObject(new OVSStructure
                {
                    jsonrpc = "2.0",
                    method = "ping",
                    Params = new
                    {
                        interval = 5000
                    },
                    id = pingSqnId
                });
                // The id is recorded before Send, so a quick reply is still matched. Any exception
                // here is swallowed.
                _openViduRPCMessages.Add(pingSqnId, OpenViduType.Ping);
                _openViduWebSocket.Send(pingJsonMessage);
            }
            catch { }
        }

        /// <summary>
        /// Unlike the ping, this has no try/catch, so a send failure propagates into ConnectAsync.
        /// </summary>
        private void SendJoinMessage(string token, string sessionName, string authToken)
        {
            long joinSqnId = System.Threading.Interlocked.Increment(ref _rpcSequenceId) - 1;
            string joinJsonMessage = JsonConvert.SerializeObject(new OVSStructure
            {
                jsonrpc = "2.0",
                method = "joinRoom",
                Params = new
                {
                    token = token,
                    session = sessionName,
                    platform = "Windows",
                    metadata = "{clientData: GD_PLAYER}",
                    secret = authToken,
                    recorder = false
                },
                id = joinSqnId
            });
            _openViduRPCMessages.Add(joinSqnId, OpenViduType.JoinRoom);
            _openViduWebSocket.Send(joinJsonMessage);
        }

        /// <summary>
        /// Runs from the peer connection's LocalSdpReadytoSend event, not from ConnectAsync
        /// directly.
        /// </summary>
        private void SendPublishVideoMessage(SdpMessage message)
        {
            long publishVideoSqnId = System.Threading.Interlocked.Increment(ref _rpcSequenceId) - 1;
            string publishVideoJson = JsonConvert.SerializeObject(new OVSStructure
            {
                jsonrpc = "2.0",
                method = "publishVideo",
                Params = new
                {
                    sdpOffer = message.Content,
                    doLoopback = false,
                    hasAudio = false,
                    hasVideo = true,
                    audioActive = false,
                    videoActive = true,
                    typeOfVideo = "SCREEN",
                    frameRate = -1,
                    videoDimensions = "{\"width\":1280,\"height\":720}",
                },
                id = publishVideoSqnId
            });
            _openViduRPCMessages.Add(publishVideoSqnId, OpenViduType.PublishVideo);
            _openViduWebSocket.Send(publishVideoJson);
        }

        /// <summary>
        /// Runs from the peer connection's IceCandidateReadytoSend event, for each local candidate
        /// gathered after the offer. The endpoint is this client's own connection.
        /// </summary>
        private void SendIceCandidateMessage(IceCandidate candidate)
        {
            long iceCandidateSqnId = System.Threading.Interlocked.Increment(ref _rpcSequenceId) - 1;
            string iceCandidateJson = JsonConvert.SerializeObject(new OVSStructure
            {
                jsonrpc = "2.0",
                method = "onIceCandidate",
                Params = new
                {
                    endpointName = _openViduRestClient.ConnectionIdResponce,
                    candidate = candidate.Content,
                    sdpMid = candidate.SdpMid,
                    sdpMLineIndex = candidate.SdpMlineIndex
                },
                id = iceCandidateSqnId
            });
            _openViduRPCMessages.Add(iceCandidateSqnId, OpenViduType.OnIceCandidate);
            _openViduWebSocket.Send(iceCandidateJson);
        }

        private void Websocket_Opened(object sender, EventArgs e)
        {
            _wsOpened = true;
            // Every (re)open resets the ids and the pending-request map, so replies to requests
            // sent on an earlier socket no longer match.
            _rpcSequenceId = 0;
            _openViduRPCMessages = Hashtable.Synchronized(new Hashtable());
            SendPingMessage();
        }

        private void Websocket_MessageReceived(object sender, MessageReceivedEventArgs args)
        {
            string message = args.Message;
            OpenViduMessageJson messageJson = JsonConvert.DeserializeObject<OpenViduMessageJson>(message);
            if (messageJson != null)
            {
                // Messages that carry a method are server-initiated events. Only iceCandidate is
                // handled and the rest are ignored. Messages without a method are treated as RPC
                // replies.
                if (!string.IsNullOrEmpty(messageJson.Method))
                {
                    if (messageJson.Method.Equals("iceCandidate"))
                    {
                        OpenViduIceCandidateEvent iceCandidateJson = JsonConvert.DeserializeObject<OpenViduIceCandidateEvent>(message);
                        IceCandidate iceCandidate = new IceCandidate()
                        {
                            SdpMid = iceCandidateJson.Params.SdpMid,
                            SdpMlineIndex = iceCandidateJson.Params.SdpMLineIndex,
                            Content = iceCandidateJson.Params.Candidate
                        };

                        // This assumes the peer connection already exists. An event that arrives
                        // before it is created would throw here.
                        _peerConnection.AddIceCandidate(iceCandidate);
                    }
                }
                else if (_openViduRPCMessages.Contains(messageJson.id))
                {
                    // The boxed long matches the key stored by Add.
                    OpenViduType opType = (OpenViduType)_openViduRPCMessages[messageJson.id];
                    switch (opType)
                    {
                        case OpenViduType.Ping:
                            break;
                        case OpenViduType.JoinRoom:
                            OpenViduJoinRoomAnswer joinRoomAnswer = JsonConvert.DeserializeObject<OpenViduJoinRoomAnswer>(message);
                            break;
                        case OpenViduType.PublishVideo:
                            OpenViduPublishVideoAnswer publishVideoAnswer = JsonConvert.DeserializeObject<OpenViduPublishVideoAnswer>(message);
                            _openViduSDPAnswer = new SdpMessage()
                            {
                                Type = SdpMessageType.Answer,
                                Content = publishVideoAnswer.Result.SdpAnswer
                            };
                            // The returned task is not awaited. A failure to apply the answer is
                            // printed, like the ICE state, and the peer stays unconnected.
                            _peerConnection.SetRemoteDescriptionAsync(_openViduSDPAnswer).ContinueWith(task => Console.WriteLine($"SDP answer not applied: {task.Exception.InnerException.Message}"), TaskContinuationOptions.OnlyOnFaulted);
                            break;
                        case OpenViduType.ReceiveVideoFrom:
                            break;
                        case OpenViduType.OnIceCandidate:
                            OpenViduOnIceCandidateAnswer iceCandidateAnswer = JsonConvert.DeserializeObject<OpenViduOnIceCandidateAnswer>(message);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        private void Websocket_Error(object sender, SuperSocket.ClientEngine.ErrorEventArgs e) => _wsOpened = false;

        private void Websocket_Closed(object sender, EventArgs e)
        {
            _wsOpened = false;
            // A closed socket also deletes this client's REST connection. ConnectAsync does not
            // reconnect.
            _openViduRestClient.CloseConnection();
        }
    }
}
