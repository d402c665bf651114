// Stand-in for Unity's WWW and WWWForm: the request (HTTP over System.Net.Http, or a file:// read)
// is made when the WWW is created, so yielding it waits one frame; a failure or an HTTP error status
// sets error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;

namespace UnityEngine
{
    public sealed class WWW : CustomYieldInstruction
    {
        static readonly HttpClient _client = new HttpClient();

        public WWW(string url) : this(url, null) { }
        public WWW(string url, WWWForm form)
        {
            this.url = url;
            try
            {
                var uri = new Uri(url);
                if (uri.IsFile) { text = File.ReadAllText(uri.LocalPath); return; }
                using HttpResponseMessage r = form == null ? _client.GetAsync(uri).Result
                    : _client.PostAsync(uri, new FormUrlEncodedContent(form._fields)).Result;
                text = r.Content.ReadAsStringAsync().Result;
                if (!r.IsSuccessStatusCode) error = (int)r.StatusCode + " " + r.ReasonPhrase;
            }
            catch (Exception e) { error = (e.InnerException ?? e).Message; }
        }

        public string url { get; }
        public string text { get; } = string.Empty;
        public string error { get; }
        public bool isDone => true;
        public override bool keepWaiting => false;
    }

    public sealed class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => _fields.Add(new KeyValuePair<string, string>(fieldName, value));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
    }
}
