// Stand-in for UnityEngine (Unity 3.5/4.0): WWW and WWWForm; the game's servers are not rebuilt: every request is printed to standard error (its address and its form's fields) and completes half a second (ten frames) later with an error; see README.md.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        public const string NoServer = "could not connect: the game's servers are not rebuilt here";
        readonly int frame = Time.frameCount;
        public string url { get; private set; }
        public WWW(string url) { this.url = url; Console.Error.WriteLine("WWW GET " + url); }
        public WWW(string url, WWWForm form) { this.url = url; Console.Error.WriteLine("WWW POST " + url + form.Fields()); }
        public WWW(string url, byte[] postData) { this.url = url; Console.Error.WriteLine("WWW POST " + url + " (" + postData.Length + " bytes)"); }
        public WWW(string url, byte[] postData, Hashtable headers) : this(url, postData) { }

        // Done once ten frames (half a second) have passed on the virtual clock, as a connection that fails takes a while:
        // meanwhile the game shows its waiting and a key can take its Cancel. Then it holds the error and no data.
        public bool isDone { get { return Time.frameCount >= frame + 10; } }
        public float progress { get { return isDone ? 1f : 0f; } }
        public string error { get { return isDone ? NoServer : null; } }
        public string text { get { return ""; } }
        public byte[] bytes { get { return new byte[0]; } }
        public Texture2D texture { get { return new Texture2D(8, 8); } }
        public Texture2D textureNonReadable { get { return texture; } }
        public void LoadImageIntoTexture(Texture2D tex) { }
        public void LoadUnityWeb() { }
        public void Dispose() { }
        public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
        public static string UnEscapeURL(string s) { return WebUtility.UrlDecode(s); }
    }

    public class WWWForm
    {
        readonly List<string> names = new List<string>();
        readonly List<byte[]> values = new List<byte[]>();
        readonly List<string> fileNames = new List<string>(), types = new List<string>();
        const string Boundary = "----UnityWWWFormBoundary";
        bool multipart;

        public void AddField(string fieldName, string value) { Add(fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public void AddBinaryData(string fieldName, byte[] contents) { AddBinaryData(fieldName, contents, null, null); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName) { AddBinaryData(fieldName, contents, fileName, null); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            multipart = true;
            Add(fieldName, contents, fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream");
        }
        void Add(string n, byte[] v, string f, string t) { names.Add(n); values.Add(v); fileNames.Add(f); types.Add(t); }

        // The fields as WWW prints them: a line each, "name=value", binary data by its size.
        internal string Fields()
        {
            var s = new StringBuilder();
            for (int i = 0; i < names.Count; i++)
                s.Append("\n  " + names[i] + "=" + (types[i] == null ? Encoding.UTF8.GetString(values[i]) : "(" + values[i].Length + " bytes " + types[i] + ")"));
            return s.ToString();
        }

        public Hashtable headers
        {
            get { return new Hashtable { { "Content-Type", multipart ? "multipart/form-data; boundary=\"" + Boundary + "\"" : "application/x-www-form-urlencoded" } }; }
        }
        // The body as Unity would post it: url-encoded fields, or multipart when binary data was added.
        public byte[] data
        {
            get
            {
                var m = new MemoryStream();
                void W(string s) { var b = Encoding.UTF8.GetBytes(s); m.Write(b, 0, b.Length); }
                for (int i = 0; i < names.Count; i++)
                {
                    if (!multipart) { W((i > 0 ? "&" : "") + WWW.EscapeURL(names[i]) + "=" + WWW.EscapeURL(Encoding.UTF8.GetString(values[i]))); continue; }
                    W("--" + Boundary + "\r\nContent-Disposition: form-data; name=\"" + names[i] + "\"" + (fileNames[i] != null ? "; filename=\"" + fileNames[i] + "\"" : "") + "\r\n");
                    W("Content-Type: " + (types[i] ?? "text/plain; charset=\"utf-8\"") + "\r\n\r\n");
                    m.Write(values[i], 0, values[i].Length);
                    W("\r\n");
                }
                if (multipart) W("--" + Boundary + "--\r\n");
                return m.ToArray();
            }
        }
    }
}
