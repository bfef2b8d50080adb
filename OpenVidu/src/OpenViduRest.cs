/*
 * Calls the OpenVidu REST API over RestSharp to check, create and delete a session, and to create
 * and delete one connection in it, for the client that drives the websocket. Every request builds
 * a fresh RestClient for its full URL and carries the same Basic authorization header, built once
 * in the constructor from the secret. CreateConnection must succeed before CloseConnection can do
 * anything, because only it stores the connection id and token. Each API method reduces the
 * response to a bool based on its status code.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Net;

namespace OpenVidu
{
    #region Json structures

    [Serializable]
	internal struct OVConnection
	{
		public string id;

		/// <summary>
		/// `object` is a C# keyword, so the field takes another name and the attribute maps it back
		/// to the JSON member.
		/// </summary>
		[JsonProperty("object")]
		public string Object;

		public string type;

		public string status;

		public string sessionId;

		public string createdAt;

		public string activeAt;

		public string location;

		public string platform;

		public string token;

		public string serverData;

		public string clientData;

		public bool record;

		public string role;

		public object kurentoOptions;

		public string rtspUri;

		public string adaptativeBitrate;

		public string onlyPlayWithSubscribers;

		public string networkCache;

		public object publishers;

		public object subscribers;
	}

	[Serializable]
	internal struct OVSStructure
	{
		public string jsonrpc;

		public string method;

		/// <summary>
		/// Typed as object so callers can pass an anonymous type; the attribute writes it under the
		/// lower-case JSON-RPC name "params".
		/// </summary>
		[JsonProperty("params")]
		public object Params;

		public long id;
	}

    #endregion

    internal class OpenViduRest
    {
        public string ConnectionTokenResponce { get => _connectionTokenResponce; set => _connectionTokenResponce = value; }
        /// <summary>
        /// Read-only here; set only by a successful CreateConnection and used both as the ICE
        /// endpoint name and in the delete URL.
        /// </summary>
        public string ConnectionIdResponce { get => _connectionIdResponce; }
        /// <summary>
        /// The setter changes the header of every later request, since SendRequest reads the field
        /// each time.
        /// </summary>
        public string OpenViduAuthToken { get => _openViduAuthToken; set => _openViduAuthToken = value; }

        private string _openViduUri;
        private string _openViduSessionName;
        private string _openViduAuthToken;

        private string _connectionIdResponce;
        private string _connectionTokenResponce;

        public OpenViduRest(string openViduUri, string openViduSecretKey, string openViduSessionName)
        {
            _openViduUri = openViduUri;
            _openViduSessionName = openViduSessionName;
            _openViduAuthToken = GenerateAuthToken(openViduSecretKey);
        }

        #region Rest Requests

        private string GenerateAuthToken(string openViduSecretKey)
        {
            // Example: secret "abc" becomes "OPENVIDUAPP:abc", encoded as "T1BFTlZJRFVBUFA6YWJj",
            // the user:password form of HTTP Basic.
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("OPENVIDUAPP:" + openViduSecretKey));
        }

        /// <summary>
        /// The endpoint is the full URL, not a path relative to a base.
        /// </summary>
        private IRestResponse SendRequest(Method method, string endpoint)
        {
            var client = new RestClient(endpoint);
            client.Timeout = -1;
            var request = new RestRequest(method);
            request.AddHeader("Authorization", "Basic " + _openViduAuthToken);
            request.AddHeader("Content-type", "application/json; charset=utf-8");
            return client.Execute(request);
        }

        private IRestResponse SendRequest(Method method, string endpoint, object jsonObject)
        {
            var client = new RestClient(endpoint);
            client.Timeout = -1;
            var request = new RestRequest(method);
            request.AddHeader("Authorization", "Basic " + _openViduAuthToken);
            request.AddHeader("Content-type", "application/json; charset=utf-8");
            // Serializes the object as the JSON request body.
            request.AddJsonBody(jsonObject);
            return client.Execute(request);
        }

        private IRestResponse RequestGet(string endpoint)
        {
            return SendRequest(Method.GET, endpoint);
        }

        private IRestResponse RequestDelete(string endpoint)
        {
            return SendRequest(Method.DELETE, endpoint);
        }

        private IRestResponse RequestPost(string endpoint, object jsonObject)
        {
            return SendRequest(Method.POST, endpoint, jsonObject);
        }

        private IRestResponse RequestPut(string endpoint, object jsonObject)
        {
            return SendRequest(Method.PUT, endpoint, jsonObject);
        }

        private IRestResponse RequestPatch(string endpoint, object jsonObject)
        {
            return SendRequest(Method.PATCH, endpoint, jsonObject);
        }

        #endregion

        #region OpenVidu REST API

        public bool SessionExist()
        {
            var response = RequestGet(_openViduUri + "/openvidu/api/sessions/" + _openViduSessionName);
            // Any status other than 200 counts as not existing, so the caller will then try to
            // create the session.
            if (response.StatusCode == HttpStatusCode.OK) return true;
            else return false;
        }

        public bool CreateSession()
        {
            // customSessionId makes the server use the configured name, so later URLs built from
            // _openViduSessionName address this session.
            var response = RequestPost(_openViduUri + "/openvidu/api/sessions", new
            {
                customSessionId = _openViduSessionName
            });
            if (response.StatusCode == HttpStatusCode.OK) return true;
            else return false;
        }

        public bool CloseSession()
        {
            var response = RequestDelete(_openViduUri + "/openvidu/api/sessions/" + _openViduSessionName);
            // A delete counts as successful on either 200 or 204.
            if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.NoContent) return true;
            else return false;
        }

        public bool CreateConnection()
        {
            var response = RequestPost(_openViduUri + "/openvidu/api/sessions/" + _openViduSessionName + "/connection", new
            {
                type = "WEBRTC",
                data = "GD-VideoPlayer",
                record = false,
                role = "PUBLISHER"
            });

            if (response.StatusCode == HttpStatusCode.OK)
            {
                // On any other status, the id and token from an earlier call are kept.
                OVConnection connection = JsonConvert.DeserializeObject<OVConnection>(response.Content);
                _connectionIdResponce = connection.id;
                _connectionTokenResponce = connection.token;
            }
            if (response.StatusCode == HttpStatusCode.OK) return true;
            else return false;
        }

        public bool CloseConnection()
        {
            // Before any successful CreateConnection, no request is sent and false is returned.
            if (string.IsNullOrEmpty(_connectionIdResponce)) return false;

            var response = RequestDelete(_openViduUri + "/openvidu/api/sessions/" + _openViduSessionName + "/connection/" + _connectionIdResponce);
            if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.NoContent) return true;
            else return false;
        }
        #endregion
    }
}
