/*
 * Receives backend results, records the request id, payload and exception, builds a log message,
 * and queues BackendService.ResponseReceived on the Unity main thread. The three public fields
 * hold state only between a callback and PerformCallback, which clears them with Reset. Errors
 * also update BackendService.ConnectionStatus and can queue the version-divergence handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using EVDEFEN;
using EVDEFEN.Model;
using SyleRex.TG.Core.Model.Requests;
using UnityEngine;

public class TGResponseListener : IResponseListener
{
  public object Response;
  public AsyncException Exception;
  public string RequestId = string.Empty;

  public TGResponseListener() {}
  public void Reset()
  {
    Response = null;
    Exception = null;
    RequestId = string.Empty;
  }

  public void onError(AsyncException e, IList<SerializableRequest> pendingRequests)
  {
    RequestId = e.Request.RequestId;
    Response = null;
    Exception = e;

    // Both login request types report under one shared id, so the receiver sees them as a single
    // login request.
    if(e.Request is PrimaryIdLoginRequest || e.Request is CreateIdentityRequest)
      RequestId = "PerformLoginRequest";

    var msg = "[TGServices] Exception for " + e.Request.GetType().FullName + ": " + e.Exception + "\r\n";

    HandledHttpException he = e.Exception as HandledHttpException;
    if (he != null)
    {
      msg += " [Code]: " + he.Code + " [Meta]: " + he.Meta;
    }

    // The null-conditional handles an AsyncException whose Exception is null; only a WebException
    // inner exception adds the server body and connection status.
    WebException we = e.Exception?.InnerException as WebException;
    if (we != null)
    {
      if (we.Response != null)
      {
        Stream responseStream = we.Response.GetResponseStream();
        if (responseStream != null)
        {
          using (StreamReader reader = new StreamReader(responseStream))
          {
            string responseText = reader.ReadToEnd();
            // An empty server body is logged as EMPTY rather than as a blank.
            msg += "\n[Server Response]: " + (responseText.Length > 0 ? responseText : "EMPTY");
          }
        }
      }

      BackendService.ConnectionStatus = we.Status;
    }
    msg += "\n" + e.Service + " pendingRequests size: " + pendingRequests.Count;

    // INVALID_VERSION queues the divergence handler before the ordinary callback.
    if (he != null && he.Code == ExceptionCode.INVALID_VERSION)
    {
      UnityMainThreadDispatcher.Instance().Enqueue(BackendService.VersionsDivergedHandler());
    }

    

    // When BackendService is offline and not logged in, nothing counts as an error. Otherwise a
    // non-HTTP exception always counts, and an HTTP one counts only when IsError accepts its code.
    var isError = (!BackendService.IsOfflineNotLoggedIn
                   && (he == null || IsError(he.Code)));

    PerformCallback(msg, isError);
  }

  public void onResponse<T>(AsyncResponse<T> asyncResponse)
  {
    RequestId = asyncResponse.Request.RequestId;
    Response = asyncResponse;
    Exception = null;

    if(asyncResponse.Request is PrimaryIdLoginRequest || asyncResponse.Request is CreateIdentityRequest)
      RequestId = "PerformLoginRequest";

    var msg = "Response received for " + asyncResponse.Request.GetType().FullName;
    BackendService.ConnectionStatus = WebExceptionStatus.Success;

    PerformCallback(msg);
  }

  private void PerformCallback(string msg = "", bool isError = false)
  {

    // The arguments are evaluated before Reset runs, so the callback receives the values from this
    // call.
    UnityMainThreadDispatcher.Instance().Enqueue(BackendService.ResponseReceived(RequestId, Response,
      Exception, msg, isError));

    Reset();
  }

  public static HandledHttpException GetHttpException(AsyncException e)
  {
    HandledHttpException he = e.Exception as HandledHttpException;
    return he;
  }

  private static bool IsError(ExceptionCode e)
  {
    // Code zero and INVALID_VERSION are not errors; INVALID_VERSION is handled by the divergence
    // handler instead.
    return (int)e != 0 && e != ExceptionCode.INVALID_VERSION;
  }
}
