/*
 * Bundles an HttpWebRequest, its JSON body string and the typed callback into one object that can
 * travel with an asynchronous request.
 */
using System;
using System.Net;

namespace SyleRex.TG.Core.Net
{
  // State object for request.
  internal class RequestState<T>
  {
    /// <summary>
    /// Starts with all three properties null; the caller fills them in.
    /// </summary>
    public RequestState()
    {
      Request = null;
      RequestJsonString = null;
      Callback = null;
    }

    public HttpWebRequest Request { get; set; }

    public string RequestJsonString { get; set; }

    public AsyncCallback<T> Callback { get; set; }
  }
}
