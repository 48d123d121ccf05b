/*
 * Runs HTTP requests as Unity coroutines and wraps their results in HttpResponse objects. HttpTask
 * builds a GET or a POST. POST bodies are zlib-compressed, Base64-encoded and wrapped in a JSON
 * object, and each request gets either a client-id header or a checksum query parameter, depending
 * on server type. The Request coroutine polls WWW with a stall timeout, then checks and decodes
 * the reply. For the EvbeDor server it deserializes the reply into GameServerResponse, which
 * applies meta files and RC4-encrypted sync data using the shared static e_token. Every outcome
 * ends in EndRequest, which clears the flag that UntilDone waits on.
 */
namespace EvbeDor
{
    using UnityEngine;
    using System.Text;
    using System.Collections;
    using System.Collections.Generic;
    using Ionic.Zlib;
    using System;
    using UnityExtensions;

    /// <summary>
    /// Data holder filled from deserialized JSON or built directly by HttpTask; status_data may be
    /// absent, so the accessors below create it or guard against it.
    /// </summary>
    public class HttpResponse
    {
        public ResponseStatus status_data;
        public string raw_data;
        public string call_data;
        public ConfigData config_data;
        private ServerType server_type;

        public string post_data;
        public string url;
        public string sync_data;
        public HttpResponse()
        {
            // Sets a default server type; Request always overwrites ServerType on the responses it
            // builds this way.
            this.ServerType = ServerType.GalnovoLive;
        }
        /// <summary>
        /// Builds an error response; this constructor does not chain to the default one, so
        /// ServerType keeps the enum's default value.
        /// </summary>
        public HttpResponse(StatusCode errorCode, string msg)
        {
            status_data = new ResponseStatus(errorCode, msg);
        }
        /// <summary>
        /// The base class returns the payload as stored; GameServerResponse overrides this to
        /// decrypt it.
        /// </summary>
        public virtual string GetDecodedResponse()
        {
            return call_data;
        }
        public virtual ConfigData GetConfigData()
        {
            return config_data;
        }

        #region Properties

        /// <summary>
        /// Creates status_data on first access, so reading or setting the status never dereferences
        /// null, for example on a response built with the default constructor.
        /// </summary>
        public StatusCode Status
        {
            get
            {
                if (status_data == null)
                {
                    status_data = new ResponseStatus();
                }
                return status_data.status_no;
            }
            set
            {
                if (status_data == null)
                {
                    status_data = new ResponseStatus();
                }
                status_data.status_no = value;
            }
        }

        public string Message
        {
            get
            {
                if (status_data == null)
                {
                    status_data = new ResponseStatus();
                }
                return status_data.status_message;
            }
            set
            {
                if (status_data == null)
                {
                    status_data = new ResponseStatus();
                }
                status_data.status_message = value;
            }
        }

        public string ResponseData
        {
            get
            {
                return raw_data;
            }
            set
            {
                raw_data = value;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Returns 0 when there is no status block; otherwise the time is converted through its
        /// string form, which throws if that form is not an integer.
        /// </summary>
        public long Time()
        {
            return status_data == null ? 0 : Convert.ToInt64(status_data.time.ToString());
        }

        public ServerType ServerType
        {
            get
            {
                return server_type;
            }
            set
            {
                server_type = value;
            }
        }

        /// <summary>
        /// A missing status block counts as failure.
        /// </summary>
        public bool IsSuccess()
        {
            return status_data == null ? false : status_data.status_no == StatusCode.SUCCESS;
        }

        public void print()
        {

        }

        public string GetSyncData()
        {
            return sync_data;
        }
        #endregion
    }

    /// <summary>
    /// Shape of replies from the EvbeDor server; T is the meta manager type that is built from
    /// files_data.
    /// </summary>
    public class GameServerResponse<T> : HttpResponse where T : MetaManager
    {

        private T data;
        public System.Collections.Generic.Dictionary<string, object> files_data;

        public GameServerResponse() { }
        
        /// <summary>
        /// Runs only when meta files arrived and none have been built yet. It creates a T, loads it
        /// from files_data, passes it to the MetaDataManager and then drops both references, so a
        /// second call returns false. Its result, whether the manager reported an update, tells
        /// Request whether to wait for OnMetaUpdated.
        /// </summary>
        public bool CheckMetaFiles()
        {
            if (files_data != null && data == null)
            {
                data = (T)System.Activator.CreateInstance(typeof(T));
                data.FromDict(new DictionaryExtended(files_data));
                bool updated = GameLoader.Instance.MetaDataManager.UpdateData(data);
                GameLoader.Instance.MetaDataManager.InformMetaFetched();
                data = null;
                files_data = null;
                return updated;
            }
            return false;
        }

        /// <summary>
        /// sync_data is Base64 of RC4 data keyed by HttpTask.e_token; the decrypted UTF-8 JSON is
        /// read as PlayerSyncInfo and applied to the current player, so e_token must be set before
        /// the reply arrives.
        /// </summary>
        public void CheckSyncData()
        {
            if (sync_data != null)
            {
                byte[] input = Convert.FromBase64String(sync_data);
                RC4 rc4 = new RC4(HttpTask.e_token);
                byte[] finalData = rc4.Decrypt(input);
                string result = Encoding.UTF8.GetString(finalData);
                PlayerSyncInfo playerInfo = JsonFx.Json.JsonReader.Deserialize<PlayerSyncInfo>(result);
                GameLoader.Instance.GameStateManager.GamePlayer.processSyncData(playerInfo);
            }
        }
        /// <summary>
        /// Same decoding as the sync data: Base64, then RC4 with e_token, then UTF-8. A null
        /// call_data makes FromBase64String throw.
        /// </summary>
        public override string GetDecodedResponse()
        {
            byte[] input = Convert.FromBase64String(call_data);
            string beforeDes = Encoding.UTF8.GetString(input);

            RC4 rc4 = new RC4(HttpTask.e_token);
            byte[] finalData = rc4.Decrypt(input);
            return Encoding.UTF8.GetString(finalData);
        }
    }

    /// <summary>
    /// One request with its own retry and error-display policy: construct it, call StartRequest,
    /// then wait on UntilDone or the callback.
    /// </summary>
    public class HttpTask
    {
        /// <summary>
        /// Static events, so subscribers hear about every HttpTask, not only one instance.
        /// </summary>
        public static event GalnovoAction OnHttpRequestStarted;
        public static event GalnovoAction OnHttpRequestFailed;
        public static event GalnovoAction OnHttpRequestSucceed;
        public static event GalnovoAction OnForceUpdateRequired;

        private GalnovoAction m_callback = null;
        /// <summary>
        /// A finished request is padded to take at least 0.4 seconds.
        /// </summary>
        private readonly float m_minTime = 0.4f;
        /// <summary>
        /// Seconds that progress may stay unchanged before the request counts as timed out; this is
        /// not a limit on total duration.
        /// </summary>
        private readonly float m_timeOut = 15f;
        private string m_requestUri = "";
        private string m_cookie = null;
        private float m_requestTime = 0;
        private RequestType m_requestType = RequestType.GET;
        private int m_tag = 0;
        private HttpResponse m_responseObj = null;
        private ServerType m_serverType = ServerType.GalnovoLive;
        private bool m_forceRetry = true;
        private bool m_showError = true;
        private bool m_WaitMeta = true;
        /// <summary>
        /// True from construction until EndRequest; Requesting polls it for UntilDone.
        /// </summary>
        private bool m_requesting = false;

        private byte[] m_postBytes = null;
        /// <summary>
        /// Shared by all tasks and null until set elsewhere: the salt turns on checksums for
        /// EvbeDor requests and replies, and e_token is the RC4 key for reply payloads.
        /// </summary>
        public static string security_salt = null;
        public static string e_token = null;

        public HttpTask(string url, int tag, ServerType type, GalnovoAction callback, bool retry, bool showError, bool waitMetaUpdated = false)
        {
            m_callback = callback;
            m_requestUri = url;
            m_requesting = true;
            m_requestType = RequestType.GET;
            m_tag = tag;
            m_serverType = type;
            m_forceRetry = retry;
            m_showError = showError;
            m_WaitMeta = waitMetaUpdated;
        }

        /// <summary>
        /// POST variant. The body is stored as raw UTF-8 and only wrapped and compressed inside
        /// Request, so every retry starts again from these same bytes.
        /// </summary>
        public HttpTask(string url, string postData, int tag, ServerType type, GalnovoAction callback, bool retry, bool showError, bool waitMetaUpdated = false)
        {
            m_callback = callback;
            m_requestUri = url;
            m_requesting = true;
            m_requestType = RequestType.POST;
            UTF8Encoding encoding = new UTF8Encoding();
            m_postBytes = encoding.GetBytes(postData);
            m_tag = tag;
            m_serverType = type;
            m_forceRetry = retry;
            m_showError = showError;
            m_WaitMeta = waitMetaUpdated;
        }

        public string RequestUri
        {
            get
            {
                return m_requestUri;
            }
        }
        public string Cookie
        {
            get
            {
                return m_cookie;
            }
        }
        /// <summary>
        /// Each read starts a new polling task that ends once EndRequest clears m_requesting; it
        /// stays pending through any retries until some path calls EndRequest.
        /// </summary>
        public Coroutine UntilDone
        {
            get
            {
                return Task.Create(Requesting()).UntilDone;
            }
        }
        public HttpResponse Response
        {
            get
            {
                return m_responseObj;
            }
        }

        /// <summary>
        /// Fires OnHttpRequestStarted once; retries from the error popups call Request directly and
        /// do not fire it again.
        /// </summary>
        public void StartRequest()
        {
            DelegateExtensions.InvokeEvent(OnHttpRequestStarted );
            Task.Create(Request(m_requestUri, m_postBytes));
        }

        private IEnumerator Request(string url, byte[] postData = null)
        {
            Hashtable header = new Hashtable();
            header.Add("Content-Type", "application/json");
            // POST bodies are sent as JSON with one key, GB_ZIP_DATA, that holds the Base64 of the
            // zlib-compressed body. The local postData is replaced, so the checksum and post_data
            // below see the wrapped JSON, not the caller's body.
            if (postData != null)
            {
                byte[] compressed = Ionic.Zlib.ZlibStream.CompressBuffer(postData);
                string encodedStr = EvbeDorUtilities.EncodeBytesToBase64(compressed);
                Dictionary<string, object> dictData = new Dictionary<string, object>();
                dictData.Add("GB_ZIP_DATA", encodedStr);
                string strPostData = JsonFx.Json.JsonWriter.Serialize(dictData);
                UTF8Encoding encoding = new UTF8Encoding();
                postData = encoding.GetBytes(strPostData);
            }

            // GameServer requests identify themselves with a header. EvbeDor POSTs instead carry a
            // checksum of the wrapped body, added with an ampersand, so their URL must already
            // contain a query part.
            if (m_serverType == ServerType.GameServer)
            {
                header.Add("GCLIENTID", EvbeDorConstants.GameServerClientId);
            }
            else if (m_serverType == ServerType.EvbeDor && postData != null && security_salt != null)
            {
                url += "&GB_CHECKSUM=" + EvbeDorUtilities.calculateServerChecksum(postData, security_salt);
            }

            WWW www = null;
            // GET requests send no headers, so Content-Type and GCLIENTID reach the server only on
            // POST.
            if (m_requestType == RequestType.GET)
            {
                www = new WWW(url);
            }
            else
            {
                www = new WWW(url, postData, header);
            }
            using (www)
            {
                float startTime = Time.time;
                float unChangeTime = 0;
                float previousProgress = 0;
                float progress = 0;

                // Only time without a change in progress is counted. A download that advances
                // every few seconds can run well past 15 s, while one stuck at the same progress
                // for 15 s of frame time is abandoned.
                while (!www.isDone && unChangeTime < m_timeOut)
                {
                    progress = www.progress;
                    if (previousProgress != progress)
                    {
                        unChangeTime = 0;
                        previousProgress = progress;
                    }
                    else
                    {
                        unChangeTime += Time.deltaTime;
                    }
                    yield return null;
                }
                m_requestTime = Time.time - startTime;
                // For example, a reply that arrives in 0.1 s waits another 0.3 s before it is
                // processed.
                if (m_requestTime < m_minTime)
                    yield return new WaitForSeconds(m_minTime - m_requestTime);

                bool restartGame = false;

                // Reaching this branch means WWW finished; HTTP errors and failed checksums are
                // still handled by the invalid-response branch below.
                if (unChangeTime < m_timeOut)
                {
                    // Success
                    //Cookies --
                    string cookieStr = www.responseHeaders.ContainsKey("SET-COOKIE") ?
                                                    www.responseHeaders["SET-COOKIE"] : null;
                    if (cookieStr != null)
                    {
                        m_cookie = cookieStr;
                    }

                    //Uncompress --
                    bool validResponse = false;
                    // Valid means no WWW error and, for EvbeDor, a GB_CHECKSUM header that equals
                    // the checksum of the raw reply bytes under security_salt. With no salt or no
                    // header, EvbeDor replies are always invalid; other server types need only the
                    // error check.
                    if (string.IsNullOrEmpty(www.error))
                    {
                        if (m_serverType == ServerType.EvbeDor)
                        {
                            if (security_salt != null)
                            {
                                string computed = EvbeDorUtilities.calculateServerChecksum(www.bytes, security_salt);
                                if (www.responseHeaders.ContainsKey("GB_CHECKSUM"))
                                {
                                    string checksum = www.responseHeaders["GB_CHECKSUM"];
                                    validResponse = computed.Equals(checksum);
                                }
                            }
                        }
                        else
                        {
                            validResponse = true;
                        }
                    }

                    if (validResponse)
                    {
                        bool waitForCallback = false;
                        if (m_serverType == ServerType.EvbeDor)
                        {
                            // JSON Deserialize
                            try
                            {
                                // EvbeDor replies are zlib-compressed JSON. Any exception from
                                // decompressing, parsing, building a Version, or meta and sync
                                // handling lands in the catch, which makes an UNKNOWN response
                                // that then continues below like any other.
                                string uncompressed = ZlibStream.UncompressString(www.bytes);
                                
                                GameServerResponse<GameMetaManager> response = JsonFx.Json.JsonReader.Deserialize<GameServerResponse<GameMetaManager>>(uncompressed);
                                m_responseObj = response;
                                m_responseObj.ResponseData = uncompressed;
                                m_responseObj.ServerType = m_serverType;

                                bool requireUpdate = false;
                                // Version compares each part as a number, so bundle 1.2.0 against
                                // live 1.10.0 forces an update. That path fires the event and ends
                                // the coroutine without EndRequest, so the callback never runs and
                                // m_requesting stays true.
                                if (response.config_data != null && !string.IsNullOrEmpty(response.config_data.live_version))
                                {
                                    Version currentVersion = new Version(UtilityBinding.getBundleVersion());
                                    Version supportedVersion = new Version(response.config_data.live_version);
                                    if (currentVersion < supportedVersion)
                                    {
                                        requireUpdate = true;
                                        DelegateExtensions.InvokeEvent(OnForceUpdateRequired);
                                        yield break;
                                    }
                                }

                                // Always true here, because the update case has already left the
                                // coroutine.
                                if (!requireUpdate)
                                {
                                    // Meta files are applied before sync data, and only the meta
                                    // result decides whether completion waits.
                                    waitForCallback = response.CheckMetaFiles();
                                    response.CheckSyncData();
                                }
                            }
                            catch
                            {
                                Debug.Log("Error deserializing " + url + " response: " + www.text);
                                m_responseObj = new HttpResponse(StatusCode.UNKNOWN, "Server not available!\nPlease try again");
                            }
                        }
                        else
                        {
                            string data;
                            // Non-EvbeDor replies are not parsed: GameServer replies are
                            // decompressed as zlib, any other type is taken as plain text, and the
                            // status is set to SUCCESS.
                            if (m_serverType == ServerType.GameServer)
                            {
                                data = Ionic.Zlib.ZlibStream.UncompressString(www.bytes);
                            }
                            else
                            {
                                data = www.text;
                            }
                            m_responseObj = new HttpResponse();
                            m_responseObj.ResponseData = data;
                            m_responseObj.ServerType = m_serverType;
                            m_responseObj.Status = StatusCode.SUCCESS;
                        }

                        // url includes any appended checksum, and post_data is the wrapped JSON,
                        // not the caller's original body.
                        m_responseObj.url = url;
                        if(postData != null) 
                        {
                            m_responseObj.post_data = Encoding.UTF8.GetString (postData);
                        }

                        m_responseObj.print();

                        // If need to wait for meta update, don't call the return callbacks yet
                        if (m_WaitMeta && waitForCallback == true)
                        {
                            MetaManager.OnMetaUpdated += OnMetaUpdated;
                        }
                        else
                        {
                            EndRequest(true);
                        }
                    }
                    else
                    {
                        Debug.Log("Request Failed For URL " + url);
                        Debug.Log("Error is " + www.error);
                        m_responseObj = new HttpResponse(StatusCode.UNKNOWN, "Server not available!\nPlease try again");
                        // The server may override the status and message through the HTTP_CODE and
                        // STATUS headers; int.Parse throws if HTTP_CODE is not numeric.
                        if (www.responseHeaders.ContainsKey("HTTP_CODE"))
                        {
                            m_responseObj.Status = (StatusCode) int.Parse(www.responseHeaders["HTTP_CODE"]);
                        }
                        if (www.responseHeaders.ContainsKey("STATUS"))
                        {
                            m_responseObj.Message = www.responseHeaders["STATUS"];
                        }

                        HandleError();
                    }
                }
                else
                {
                    // Timeouts get an UNKNOWN status and a JSON-shaped message.
                    m_responseObj = new HttpResponse(StatusCode.UNKNOWN, "{\"status\":\"Time out\"}");
                    HandleTimeout();
                }
            }
        }

        /// <summary>
        /// Unsubscribes after finishing, so a later meta update cannot end this task a second time.
        /// </summary>
        private void OnMetaUpdated()
        {
            EndRequest(true);
            MetaManager.OnMetaUpdated -= OnMetaUpdated;
        }

        private IEnumerator Requesting()
        {
            while (m_requesting)
            {
                // wait for request to return before continue
                yield return null;
            }
        }

        /// <summary>
        /// The single completion point: it releases UntilDone, passes the response, tag and task to
        /// the caller's callback, and then raises the global success or failure event.
        /// </summary>
        private void EndRequest(bool success)
        {
            m_requesting = false;
            DelegateExtensions.InvokeEvent(m_callback, m_responseObj, m_tag, this);

            if (success)
            {
                DelegateExtensions.InvokeEvent(OnHttpRequestSucceed);
            }
            else
            {
                DelegateExtensions.InvokeEvent(OnHttpRequestFailed);
            }
        }

        private void HandleTimeout()
        {
            // With neither retry nor error display the request fails at once. Otherwise the
            // popup's button reruns Request with the same URI and original body when retry is set,
            // or ends the request as failed.
            if (m_showError || m_forceRetry)
            {
                Service.Get<PopupService>().ShowErrorPopup(
                    Text.Get("ERRORMSG_CONNECTIONTITLE_01"),
                    Text.Get("ERRORMSG_CONNECTIONBODY_01"),
                    GameErrorType.OtherErrors,
                    m_forceRetry == true ? Text.Get("BUTTON_RETRY") : Text.Get("BUTTON_OK"),
                    (action) =>
                    {
                        if (m_forceRetry == true)
                        {
                            Task.Create(Request(m_requestUri, m_postBytes));
                        }
                        else
                        {
                            EndRequest(false);
                        }
                    },
                    true);
            }
            else
            {
                EndRequest(false);
            }
        }

        private void HandleError()
        {
            // Branches are tried in order. The no-network popup appears only when errors are
            // shown; without that flag, a missing network falls through to the status checks
            // below.
            if (EvbeDorUtilities.IsNetworkNotAvailable() && m_showError)
            {
                Service.Get<PopupService>().ShowErrorPopup(
                    Text.Get("ERRORMSG_CONNECTIONTITLE_02"),
                    Text.Get("ERRORMSG_CONNECTIONBODY_02"),
                    GameErrorType.OtherErrors,
                    m_forceRetry == true ? Text.Get("BUTTON_RETRY") : Text.Get("BUTTON_OK"),
                    (action) =>
                    {
                        if (m_forceRetry == true)
                        {
                            Task.Create(Request(m_requestUri, m_postBytes));
                        }
                        else
                        {
                            // Only this branch replaces the response before failing; the others
                            // pass on the response built from the headers.
                            m_responseObj = new HttpResponse(StatusCode.UNKNOWN, "Server not available!\nPlease try again");
                            EndRequest(false);
                        }
                    },
                    true);
            }
            else if (m_responseObj.Status == StatusCode.Forbidden)
            {
                // Forbidden in the start scene, or once the session is already flagged, just
                // fails, so only one login popup appears before the restart.
                if (Service.Get<SceneService>().CurrentScene != Service.Get<SceneService>().StartScene && PlayerStatus.SessionInvalid == false)
                {
                    Debug.Log("Error and session is not valid. show a popup");
                    Service.Get<PopupService>().ShowErrorPopup(
                        Text.Get("ERRORMSG_LOGINTITLE_01"),
                        Text.Get("ERRORMSG_LOGINBODY_01"),
                        GameErrorType.OtherErrors,
                        Text.Get("BUTTON_OK"),
                        (action) =>
                        {
                            EndRequest(false);
                            // The flag is set after the callback runs, and the scene restarts
                            // last.
                            PlayerStatus.SessionInvalid = true;
                            Service.Get<SceneService>().Restart("");
                        },
                        true);
                }
                else
                {
                    EndRequest(false);
                }
            }
            else if (m_forceRetry || m_showError)
            {
                string title = Text.Get("ERRORMSG_CONNECTIONTITLE_01");
                string msg = Text.Get("ERRORMSG_CONNECTIONBODY_01");
                Service.Get<PopupService>().ShowErrorPopup(
                    title,
                    msg,
                    GameErrorType.OtherErrors,
                    m_forceRetry == true ? Text.Get("BUTTON_RETRY") : Text.Get("BUTTON_OK"),
                    (action) =>
                    {
                        if (m_forceRetry == true)
                        {
                            Task.Create(Request(m_requestUri, m_postBytes));
                        }
                        else
                        {
                            EndRequest(false);
                        }
                    },
                    true);
            }
            else
            {
                EndRequest(false);
            }
        }
    }
}
