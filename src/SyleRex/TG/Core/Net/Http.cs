/*
 * Sends JSON requests asynchronously over HttpWebRequest and turns each outcome into a call on an
 * AsyncCallback. The public Invoke wraps the callback to track connectivity. The private Invoke
 * builds the request and either starts a bodiless response read or a request-stream write, and the
 * stream callback writes the body and then starts the response read. The response callback parses
 * the body through ReadResponse, which maps service error codes and failure messages to typed
 * exceptions. Each catch along this path logs the error and reports it through Fail.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using SyleRex.TG.Core.Exceptions;
using SyleRex.TG.Core.Model;
using SyleRex.TG.Mediator;
using SyleRex.TG.Tools;

#endregion

namespace SyleRex.TG.Core.Net
{
    public class Http
    {
        #region Private constructors

        private InternetConnectionChecker internetConnectionChecker = new InternetConnectionChecker();

        public Http()
        {
        }

        #endregion

        #region Private static methods

        /// <summary>
        /// Reads the whole body, deserializes it into a GeneralResponse&lt;T&gt;, and either
        /// returns it wrapped with the response headers or throws. An empty body throws
        /// UnhandledHttpException, and any code other than OK throws a typed exception chosen
        /// below, which GetResponseCallback routes to the callback.
        /// </summary>
        private static TGResponse<T> ReadResponse<T>(StreamReader responseReader, HttpWebResponse response)
        {
            GeneralResponse<T> responseObject = null;

            var responseText = responseReader.ReadToEnd();
            if (!String.IsNullOrEmpty(responseText))
            {
                // The raw text is logged before deserialization, so a body that fails to parse
                // still appears in the log.
                ProtocolPolicy.LogResponse(responseText);
                responseObject = ProtocolPolicy.Json.Deserialize<GeneralResponse<T>>(responseText);

                if (responseObject.Code != ExceptionCode.OK)
                {
                    // Error bodies carry a failures array under Meta, and it is converted to
                    // ServerFail objects for both the log and the thrown exception.
                    var failProp = responseObject.Meta["failures"];
                    var failures = (failProp as JArray).ToObject<List<ServerFail>>();
                    var failuresString = "Response error:";
                    failures.ForEach(x => failuresString += "\n" + x.Message);
                    ProtocolPolicy.LogError(("HTTP:: ") + failuresString);

                    // Every case throws, so only an OK code reaches the return below. Within
                    // INTERNAL_FAILURE the message checks run in order and the first match decides
                    // the exception type. The vortex and empty-sonar checks need an exact message,
                    // while the rest match a substring, and a list matching none throws a plain
                    // HandledHttpException carrying the code.
                    switch (responseObject.Code)
                    {
                        // The service encountered an unhandled exception (NullException, InvalidOperation) or another unexpected problem.
                        case ExceptionCode.INTERNAL_FAILURE:
                            // Special handling for empty vortex config
                            if (failures.Any(x => x.Message == "There is no vortex config for this app!"))
                                throw new Exceptions.EmptyVortexConfigException(failures);
                            // Special handling for empty sonar config
                            if (failures.Any(x => x.Message == "Missing sonar config in app"))
                                throw new Exceptions.EmptySonarConfigException(failures);
                            // Special handling for bad sonar config
                            if (failures.Any(x => x.Message.Contains("Invalid app_id format") || x.Message.Contains("app_id not found") ||
                            x.Message.Contains("Please include a case-sensitive header of Authorization: Basic <YOUR-REST-API-KEY-HERE> with a valid REST API key.")))
                            {
                                // replace the service error messages with clearer ones
                                var fail = failures.Find(x => x.Message.Contains("app_id not found"));
                                // The rewrite edits the ServerFail objects in place after they
                                // were logged, so the log keeps the service wording while the
                                // thrown exception's list carries the replaced text.
                                if (fail != null)
                                    fail.Message = "Application with this App Id not fount in OneSignal.";
                                fail = failures.Find(x => x.Message.Contains("Please include a case-sensitive header of Authorization: Basic <YOUR-REST-API-KEY-HERE> with a valid REST API key."));
                                if (fail != null)
                                    fail.Message = "Wrong REST API key in OneSignal.";


                                throw new Exceptions.BadSonarConfigException(failures);
                            }
                            // Special handling for sonar players incorrect 
                            if (failures.Any(x => x.Message.Contains("All included players are not subscribed")))
                                throw new Exceptions.SonarPlayersAreNotSubscribedException(failures);
                            // Special handling for emplty vault config
                            if (failures.Any(x => x.Message.Contains("Got an empty per-app vault config")))
                                throw new Exceptions.EmptyVaultConfigException(failures);
                            // Special handling for incorrect vault config
                            if (failures.Any(x => x.Message.Contains("Failed to authorize for")))
                                throw new BadVaultConfigException(failures);
                            // Repeat notification
                            if (failures.Any(x => x.Message.Contains("Notification has already been sent to all recipients")))
                                throw new NotificationAlreadyFired(failures);

                            throw new Exceptions.HandledHttpException(responseObject.Code, failures);
                        // Client provided a bad token, or the token in header has expired.
                        case ExceptionCode.INVALID_TOKEN:
                            // GetResponseCallback catches this type separately and invalidates the
                            // stored token before reporting it.
                            throw new Exceptions.InvalidTokenException(failures);
                        // The user does not have the required permission.
                        // Is used when there are some problems with the permissions.
                        case ExceptionCode.PERMISSION_DENIED:
                        // The user or service sent a invalid request.
                        // Is used if validation error has occurred (bad json, etc).
                        case ExceptionCode.MALFORMED_REQUEST:
                        // The specified resource/object was not found.
                        // Is used if notification not found, invalid uid, etc.
                        case ExceptionCode.NOT_FOUND:
                        // The requested url is not found
                        case ExceptionCode.INVALID_PATH:
                            // These four codes share one exception type, and handlers tell them
                            // apart by its Code field.
                            throw new Exceptions.HandledHttpException(responseObject.Code, failures);
                        // Vault version is invalid
                        case ExceptionCode.INVALID_VERSION:
                            throw new InvalidVaultVersionException(failures);
                        default:
                            // An unknown code leaves as NotImplementedException, which
                            // GetResponseCallback's last catch wraps as an UnhandledHttpException
                            // about parsing the response.
                            throw new NotImplementedException(responseObject.Code.ToString());
                    }
                }
            }
            else
            {
                throw new UnhandledHttpException("Empty response");
            }

            // Wraps the parsed body with the response headers and passes the header name X-Jwt to
            // the TGResponse constructor.
            return new TGResponse<T>(new HttpResponse<T>(responseObject, response.Headers), "X-Jwt");
        }

        #endregion

        #region Public methods

        /// <summary>
        /// A null header dictionary becomes an empty collection. The callback is wrapped so that
        /// InternetConnectionChecker's static flag is updated before the caller's success or
        /// failure handler runs.
        /// </summary>
        public void Invoke<T>(Method method, string url, IDictionary<string, string> headers, object data, AsyncCallback<T> callback)
        {
            internetConnectionChecker = new InternetConnectionChecker();
            internetConnectionChecker.Handle(callback);
            Invoke (method, url, headers == null ? new NameValueCollection() : headers.ToCollection(), data, internetConnectionChecker.Handle(callback));
        }

        /// <summary>
        /// Calls Add once for each value of each header, so a key with several values yields
        /// several entries. HttpWebRequest rejects restricted headers such as Content-Type in this
        /// collection with an ArgumentException, which the private Invoke reports as an
        /// UnhandledHttpException.
        /// </summary>
        private static void SetHeaders(RequestParameters parameters, HttpWebRequest request)
        {
            foreach (string name in parameters.headers.AllKeys)
            {
                foreach (string value in parameters.headers.GetValues(name))
                {
                    request.Headers.Add(name, value);
                }
            }
        }

        #endregion

        #region Private methods



        /// <summary>
        /// Builds the HttpWebRequest and starts the asynchronous exchange, then returns before any
        /// response arrives; the outcome reaches the callback from the completion callbacks.
        /// Failures thrown while building or starting the request are reported through the callback
        /// too.
        /// </summary>
        private void Invoke<T>(Method method, string url, NameValueCollection headers, object data, AsyncCallback<T> callback)
        {
            var state = new RequestState<T>();

            try
            {
                // RequestParameters copies the headers, so later changes to the caller's
                // collection don't reach the request.
                var requestParameters = new RequestParameters(method, url, headers);
                var request = (HttpWebRequest)WebRequest.Create(requestParameters.url);
                //milliseconds timeout
                request.Timeout = 60000;
                request.Method = requestParameters.method.ToString();
                SetHeaders(requestParameters, request);

                // The state object carries the request, the callback and the body across the
                // asynchronous callbacks. The callback is stored only here, so failures thrown
                // before this point find it null.
                state.Request = request;
                state.Callback = callback;
                string dataString = null;

                // GET never sends a body, even when data is given, and other methods with null
                // data also skip the request stream.
                if (method == Method.GET || data == null)
                {
                    var responseResult = request.BeginGetResponse(GetResponseCallback<T>, state);
                    RegisterTimeout(responseResult, request);
                }
                // else send the data as a JSON body
                else
                {
                    dataString = ProtocolPolicy.Json.Serialize(data);
                    request.ContentType = "application/json";
                    // The body is kept in the state because it is written later, in
                    // GetRequestStreamCallback.
                    state.RequestJsonString = dataString;
                    request.BeginGetRequestStream(GetRequestStreamCallback<T>, state);
                }
                ProtocolPolicy.LogRequest(request, dataString);
            }
            catch (WebException webException)
            {
                // A WebException or SocketException here means the request could not be started,
                // and it is reported as ConnectionProblem; if no callback was stored yet, it is
                // only logged.
                ProtocolPolicy.LogException(webException);
                var ex = new ConnectionProblem(webException);
                if (state.Callback != null)
                    state.Callback.Fail(ex);
            }
            catch (SocketException socketException)
            {
                ProtocolPolicy.LogException(socketException);
                var ex = new ConnectionProblem(socketException);
                if (state.Callback != null)
                    state.Callback.Fail(ex);
            }
            catch (Exception exception)
            {
                // Any other failure is wrapped as UnhandledHttpException and thrown to the caller
                // only when no callback was stored yet, for example when WebRequest.Create rejects
                // the URL.
                ProtocolPolicy.LogException(exception);
                var ex = new UnhandledHttpException("Unexpected exception occurred during async request", exception);
                if (state.Callback != null)
                    state.Callback.Fail(ex);
                else
                    throw ex;
            }
        }

        /// <summary>
        /// HttpWebRequest ignores Timeout for BeginGetResponse, so this waits on the operation's
        /// handle for request.Timeout milliseconds (60000, one minute) and aborts the request if it
        /// has not completed. Abort makes EndGetResponse throw a WebException whose status is not
        /// ProtocolError, so the caller sees ConnectionProblem. The wait runs once, and if the
        /// request finishes first, timedOut is false and nothing happens.
        /// </summary>
        private static void RegisterTimeout(IAsyncResult result, HttpWebRequest request)
        {
            ThreadPool.RegisterWaitForSingleObject(result.AsyncWaitHandle, (s, timedOut) =>
            {
                if (timedOut)
                    ((HttpWebRequest)s).Abort();
            }, request, request.Timeout, true);
        }

        /// <summary>
        /// Runs when the request stream is ready: it writes the JSON body as UTF-8, then starts the
        /// response read with the same state and registers its timeout. Failures are reported
        /// through the callback as in Invoke, but none is rethrown.
        /// </summary>
        private void GetRequestStreamCallback<T>(IAsyncResult asynchronousResult)
        {
            var state = (RequestState<T>)asynchronousResult.AsyncState;

            try
            {
                var request = state.Request;
                var requestString = state.RequestJsonString;
                var postStream = request.EndGetRequestStream(asynchronousResult);
                // Disposing the writer flushes and closes the request stream, which must happen
                // before BeginGetResponse.
                using (var streamWriter = new StreamWriter(postStream, Encoding.UTF8))
                {
                    streamWriter.Write(requestString);
                }
                var responseResult = request.BeginGetResponse(GetResponseCallback<T>, state);
                RegisterTimeout(responseResult, request);
            }
            catch (WebException webException)
            {
                ProtocolPolicy.LogException(webException);
                var ex = new ConnectionProblem(webException);
                if (state.Callback != null)
                    state.Callback.Fail(ex);
            }
            catch (SocketException socketException)
            {
                ProtocolPolicy.LogException(socketException);
                var ex = new ConnectionProblem(socketException);
                if (state.Callback != null)
                    state.Callback.Fail(ex);
            }
            catch (Exception exception)
            {
                ProtocolPolicy.LogException(exception);
                var ex = new UnhandledHttpException("Unexpected exception occurred while streaming request", exception);
                if (state.Callback != null)
                    state.Callback.Fail(ex);
            }
        }

        /// <summary>
        /// Runs when the response arrives or the read fails: it parses the body with ReadResponse
        /// and passes the result to Success, or maps the exception to Fail. Because Success runs
        /// inside the try, an exception thrown by the success handler is also caught below and
        /// passed to Fail.
        /// </summary>
        private void GetResponseCallback<T>(IAsyncResult asynchronousResult)
        {
            RequestState<T> state = (RequestState<T>)asynchronousResult.AsyncState;

            try
            {
                var request = state.Request;
                // EndGetResponse throws WebException for non-success HTTP statuses, so body error
                // codes reach ReadResponse only when the server answers with a success status.
                using (HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(asynchronousResult))
                {
                    using (Stream dataStream = response.GetResponseStream())
                    {
                        using (StreamReader responseReader = new StreamReader(dataStream, Encoding.UTF8))
                        {
                            var tgResponse = ReadResponse<T>(responseReader, response);
                            if (state.Callback != null)
                                state.Callback.Success(tgResponse);
                        }
                    }
                }
            }
            catch (EmptyVortexConfigException emptyVortexSettingsException)
            {
                // Configuration problems are logged as warnings and then passed on unchanged.
                ProtocolPolicy.LogWarning(("HTTP:: ") + "Vortex settings are incorrect: " +
                    emptyVortexSettingsException.Message);
                if (state.Callback != null)
                    state.Callback.Fail(emptyVortexSettingsException);
            }
            catch (BadSonarConfigException badSonarSettingsException)
            {
                ProtocolPolicy.LogWarning(("HTTP:: ") + "Sonar settings are incorrect: " +
                    badSonarSettingsException.Message);
                if (state.Callback != null)
                    state.Callback.Fail(badSonarSettingsException);
            }
            catch (BadVaultConfigException badVaultSettingsException)
            {
                ProtocolPolicy.LogWarning(("HTTP:: ") + "Vault settings are incorrect: " +
                    badVaultSettingsException.Message);
                if (state.Callback != null)
                    state.Callback.Fail(badVaultSettingsException);
            }
            catch (InvalidTokenException unauthorizedException)
            {
                ProtocolPolicy.LogWarning(("HTTP:: ") + "Token expired:" + unauthorizedException.Message);
                // The stored token is invalidated before the failure handler runs, so a retry
                // started from that handler sees it already invalidated.
                BackendController.Instance.Client.CredentialManager.InvalidateToken();
                if (state.Callback != null)
                    state.Callback.Fail(unauthorizedException);
            }
            catch (LockedVaultVersionException outdatedException)
            {
                ProtocolPolicy.LogException(outdatedException);
                LockedVaultVersionException exception = outdatedException;
                if (state.Callback != null)
                    state.Callback.Fail(exception);
            }
            catch (HandledHttpException httpException)
            {
                // Catches HandledHttpException and any subtype not caught above.
                ProtocolPolicy.LogException(httpException);
                if (state.Callback != null)
                    state.Callback.Fail(httpException);
            }
            catch (WebException ex)
            {
                ProtocolPolicy.LogException(ex);
                Exceptions.UnhandledHttpException exception;
                // ProtocolError means the server answered with an error status, and it becomes
                // UnhandledHttpException. Other statuses, including an abort after the timeout,
                // mean there was no usable answer, and they become ConnectionProblem.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                    exception = new Exceptions.UnhandledHttpException(ex.Message, ex);
                else
                    exception = new Exceptions.ConnectionProblem(ex);
                if (state.Callback != null)
                    state.Callback.Fail(exception);
                // The error response is closed after the callback so its connection is released.
                if (ex.Response != null)
                    ex.Response.Close();
            }
            catch (SocketException socketException)
            {
                ProtocolPolicy.LogException(socketException);
                var ex = new ConnectionProblem(socketException);
                if (state.Callback != null)
                    state.Callback.Fail(ex);
            }
            catch (Exception exception)
            {
                ProtocolPolicy.LogException(exception);
                var ex = new UnhandledHttpException("Unexpected exception occurred while parsing response", exception);
                if (state.Callback != null)
                    state.Callback.Fail(ex);
            }
        }

        #endregion

        #region Inner

        /// <summary>
        /// Each name is sent as the HTTP verb, e.g. PATCH becomes "PATCH". Only GET changes how
        /// Invoke builds the request, since it never sends a body.
        /// </summary>
        public enum Method
        {
            GET,
            POST,
            PUT,
            DELETE,
            PATCH,

            UNKNOWN
        }

        #endregion
    }
}
