/*
 * Shapes that Newtonsoft.Json fills from OpenVidu websocket messages. Each message is first read
 * as the base type to pick its kind, then read again as the subclass that matches its method name
 * or its pending request id. Fields the JSON lacks keep their default values, and JSON members
 * with no matching field are dropped.
 */
using Microsoft.MixedReality.WebRTC;
using System;

namespace OpenVidu
{
    #region Base
    [Serializable]
    public class OpenViduMessageJson
    {
        /// <summary>
        /// Compared with the ids stored when requests were sent; a message with no id reads as 0.
        /// </summary>
        public long id;
        public string Jsonrpc;
        public string Method;
    }

    /// <summary>
    /// Only SdpMid, SdpMLineIndex and Candidate are copied into the IceCandidate given to the peer
    /// connection.
    /// </summary>
    [Serializable]
    public class IceCandidatParams
    {
        public string SenderConnectionId;
        public string EndpointName;
        public int SdpMLineIndex;
        public string SdpMid;
        public string Candidate;
    }

    [Serializable]
    public class OpenViduIceCandidateEvent : OpenViduMessageJson
    {
        public IceCandidatParams Params;
    }

    [Serializable]
    public class OpenViduOnIceCandidateAnswer : OpenViduMessageJson
    {
        public OnIceCandidateResult Result;
    }

    [Serializable]
    public class OnIceCandidateResult
    {
        public string SessionId;
    }

    [Serializable]
    public class OpenViduPublishVideoAnswer : OpenViduMessageJson
    {
        public OpenViduPublishVideoResult Result;
    }

    [Serializable]
    public class OpenViduPublishVideoResult
    {
        public string SdpAnswer;
        public string Id;
        public long CreatedAt;
        public string SessionId;
    }

    public class OpenViduJoinRoomAnswer : OpenViduMessageJson
    {
        /// <summary>
        /// Lower-case, unlike the Result fields of the other answers; Newtonsoft's default
        /// case-insensitive matching still fills it from "result".
        /// </summary>
        public JoinRoomAnswerResult result;
    }

    [Serializable]
    public class JoinRoomAnswerResult
    {
        public string id;
        public long createdAt;
        public string metadata;
        public JoinRoomAnswerValue[] value;
        public string sessionId;
    }

    [Serializable]
    public class JoinRoomAnswerValue
    {
        public string id;
        public long createdAt;
        public string metadata;
        public JoinRoomAnswerStream[] streams;
    }

    [Serializable]
    public class JoinRoomAnswerStream
    {
        public string Id;
        public long CreatedAt;
        public bool HasAudio;
        public bool HasVideo;
        public bool VideoActive;
        public bool AudioActive;
        public string TypeOfVideo;
        public long FrameRate;
        public string VideoDimensions;
        public JoinRoomAnswerFilter Filter;
    }

    /// <summary>
    /// Has no fields, so any filter object in the answer deserializes to an empty instance.
    /// </summary>
    [Serializable]
    public class JoinRoomAnswerFilter
    {

    }
    #endregion
}
