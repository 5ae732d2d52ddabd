// Stand-in for UnityWebRequest (UnityEngine.Networking): real HTTP, answered when sent.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;

namespace UnityEngine.Networking;

/// <summary>
/// Sends real HTTP through one shared HttpClient, and SendWebRequest blocks until the whole
/// response is read, so result, responseCode and data are set when it returns, unlike Unity, which
/// sends in the background and reports InProgress until done.
/// </summary>
public class WWWForm
{
    internal readonly List<KeyValuePair<string, string>> fields = new();
    public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
}

public class DownloadHandler
{
    public byte[] data { get; internal set; } = new byte[0];
    public string text => Encoding.UTF8.GetString(data);
}

/// <summary>What a coroutine yields on; the request is done by then, so it resumes in the next frame.</summary>
public class UnityWebRequestAsyncOperation { }

public class UnityWebRequest : IDisposable
{
    public enum Result { InProgress, Success, ConnectionError, ProtocolError }

    static readonly HttpClient client = new();
    readonly HttpRequestMessage request;
    public Result result { get; private set; } = Result.InProgress;
    public long responseCode { get; private set; }
    public string error { get; private set; }
    public DownloadHandler downloadHandler { get; } = new();

    UnityWebRequest(HttpRequestMessage request) => this.request = request;

    public static UnityWebRequest Get(string uri) => new UnityWebRequest(new HttpRequestMessage(HttpMethod.Get, uri));

    /// <summary>Posts the form url-encoded.</summary>
    public static UnityWebRequest Post(string uri, WWWForm form) =>
        new UnityWebRequest(new HttpRequestMessage(HttpMethod.Post, uri) { Content = new FormUrlEncodedContent(form.fields) });

    public void Dispose() => request.Dispose();

    public void SetRequestHeader(string name, string value) => request.Headers.TryAddWithoutValidation(name, value);

    public UnityWebRequestAsyncOperation SendWebRequest()
    {
        try
        {
            using HttpResponseMessage response = client.Send(request);
            responseCode = (long)response.StatusCode;
            downloadHandler.data = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
            result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
            if (result == Result.ProtocolError) error = response.ReasonPhrase;
        }
        catch (Exception e) when (e is HttpRequestException || e is InvalidOperationException)
        {
            result = Result.ConnectionError;
            error = e.Message;
        }
        return new UnityWebRequestAsyncOperation();
    }
}
