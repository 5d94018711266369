// Stand-in for Unity's WWW and WWWForm: real HTTP requests run in the background (engine replacement; Unity cannot run here).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine;

public sealed class WWWForm
{
    readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

    public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));

    public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));

    /// <summary>The fields as application/x-www-form-urlencoded UTF-8 bytes.</summary>
    public byte[] data
    {
        get
        {
            var sb = new StringBuilder();
            foreach (var f in fields)
            {
                if (sb.Length > 0)
                {
                    sb.Append('&');
                }
                sb.Append(Uri.EscapeDataString(f.Key)).Append('=').Append(Uri.EscapeDataString(f.Value));
            }
            return Encoding.UTF8.GetBytes(sb.ToString());
        }
    }
}

/// <summary>
/// GET (url only) or POST (with a form). isDone turns true when the request ends; error is null
/// on a 2xx answer, else a message. A coroutine yielding it waits until isDone.
/// </summary>
public class WWW : IDisposable
{
    static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

    volatile bool m_Done;
    string m_Error;
    byte[] m_Bytes = new byte[0];

    public WWW(string url)
    {
        this.url = url;
        Begin(() => client.GetAsync(url));
    }

    public WWW(string url, WWWForm form)
    {
        this.url = url;
        var content = new ByteArrayContent(form != null ? form.data : new byte[0]);
        content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
        Begin(() => client.PostAsync(url, content));
    }

    public string url { get; }

    public bool isDone => m_Done;

    public string error => m_Done ? m_Error : null;

    public byte[] bytes => m_Done ? m_Bytes : new byte[0];

    public string text => m_Done ? Encoding.UTF8.GetString(m_Bytes) : "";

    void Begin(Func<Task<HttpResponseMessage>> send)
    {
        Task.Run(async () =>
        {
            try
            {
                using (var response = await send().ConfigureAwait(false))
                {
                    m_Bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                m_Error = e.InnerException != null ? e.Message + " (" + e.InnerException.Message + ")" : e.Message;
            }
            finally
            {
                m_Done = true;
            }
        });
    }

    public void Dispose()
    {
    }
}
