// Stand-in for Unity's WWW and WWWForm: real HTTP requests run in the background.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine;

public sealed class WWWForm
{
    internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

    public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
}

/// <summary>
/// POSTs the form (application/x-www-form-urlencoded). isDone turns true when the request ends;
/// error is null on a 2xx answer, else a message. A coroutine yielding it waits until isDone.
/// Dispose has nothing to release here.
/// </summary>
public class WWW : IDisposable
{
    static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

    volatile bool m_Done;
    string m_Error;
    string m_Text = "";

    public WWW(string url, WWWForm form)
    {
        var content = new FormUrlEncodedContent(form.fields);
        Task.Run(async () =>
        {
            try
            {
                using (var response = await client.PostAsync(url, content).ConfigureAwait(false))
                {
                    m_Text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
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

    internal bool isDone => m_Done;

    public string error => m_Done ? m_Error : null;

    public string text => m_Done ? m_Text : "";

    public void Dispose()
    {
    }
}
