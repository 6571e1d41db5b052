// Plain stand-in for Unity's WWW and WWWForm, written for this port. Nothing goes on the network: a request is
// answered on the next frame by WWW.Handler (the studio web API stand-in plugs in there); without one it fails
// with the error "no network".
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            _fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>The fields in the order they were added.</summary>
        public IList<KeyValuePair<string, string>> Fields
        {
            get { return _fields.AsReadOnly(); }
        }

        /// <summary>The value last added under fieldName, or null.</summary>
        public string GetField(string fieldName)
        {
            string value = null;
            foreach (KeyValuePair<string, string> f in _fields)
            {
                if (f.Key == fieldName)
                {
                    value = f.Value;
                }
            }
            return value;
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable, IFrameOperation
    {
        /// <summary>Answers a request (url, form or null) with the response text; throw to fail it with the
        /// exception's message. Null: every request fails with "no network".</summary>
        public static Func<string, WWWForm, string> Handler;

        private string _text;

        public WWW(string url) : this(url, null)
        {
        }

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            this.form = form;
            EngineLoop.AddOperation(this);
        }

        public string url { get; private set; }

        public WWWForm form { get; private set; }

        public bool isDone { get; private set; }

        public string error { get; private set; }

        public string text
        {
            get { return _text ?? string.Empty; }
        }

        public byte[] bytes
        {
            get { return Encoding.UTF8.GetBytes(text); }
        }

        public override bool keepWaiting
        {
            get { return !isDone; }
        }

        public void Dispose()
        {
        }

        bool IFrameOperation.Advance()
        {
            Func<string, WWWForm, string> handler = Handler;
            if (handler == null)
            {
                error = "no network";
            }
            else
            {
                try
                {
                    _text = handler(url, form);
                    if (_text == null)
                    {
                        error = "no network";
                    }
                }
                catch (Exception e)
                {
                    error = e.Message;
                }
            }
            isDone = true;
            return true;
        }
    }
}
