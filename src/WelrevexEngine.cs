using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Boo.Lang.Runtime;
using UnityEngine;

[Serializable]
public class WelrevexEngine : MonoBehaviour
{
	private string contentUrl;

	private string scriptUrl;

	public EditorHost editorHost;

	private string loginUrl;

	private string keyGenPath;

	private string loginAnonUrl;

	private string resetLoginUrl;

	private bool loggedIn;

	[NonSerialized]
	public static bool loggedInAdmin;

	[NonSerialized]
	public string[] loginNames;

	/// <summary>
	/// Non-null only while a request coroutine is waiting; every coroutine clears it when it
	/// finishes, on both the error and success paths.
	/// </summary>
	private WWW www;

	[NonSerialized]
	public string lastResult;

	public WelrevexEngine()
	{
		contentUrl = "/{0}/{1}";
		scriptUrl = "/{0}?{1}";
		editorHost = EditorHost.LocalServer;
		loginUrl = "/validateLogin?username={0}&password={1}";
		keyGenPath = "/generatePurchaseKey?email={0}";
		loginAnonUrl = "/validateLogin?passkey={0}";
		resetLoginUrl = "/account?username={0}&resetpw=simple";
		loginNames = new string[2];
		lastResult = string.Empty;
	}

	static WelrevexEngine()
	{
	}

	public virtual bool IsProcessing()
	{
		return www != null;
	}

	public virtual bool IsRegistered()
	{
		return loggedIn;
	}

	/// <summary>
	/// The editor always counts as admin; player builds rely on the static flag that Login sets.
	/// </summary>
	public static bool IsAdmin()
	{
		bool isEditor = Application.isEditor;
		if (!isEditor)
		{
			isEditor = loggedInAdmin;
		}
		return isEditor;
	}

	public virtual string BaseUrl()
	{
		// Plain http is used only for LocalServer in an editor or debug build; every other case
		// uses https.
		if ((Application.isEditor || Debug.isDebugBuild) && editorHost == EditorHost.LocalServer)
		{
			return RuntimeServices.op_Addition("http://", Host());
		}
		return RuntimeServices.op_Addition("https://", Host());
	}

	public virtual string Host()
	{
		// Here editorHost picks the host: LocalServer gives localhost:8080, ProductionServer gives
		// the main host, and any other value gives the next host.
		if (Application.isEditor || Debug.isDebugBuild)
		{
			return (editorHost != EditorHost.LocalServer)
				? ((editorHost != EditorHost.ProductionServer) ? "next.game-server.example" : "game-server.example")
				: "localhost:8080";
		}
		string text = "game-server.example";
		if (UI.serverVersion == ServerVersion.Next)
		{
			text = "next.game-server.example";
		}
		return text;
	}

	public virtual string KeyGenUrl(string email)
	{
		return RuntimeServices.op_Addition(BaseUrl(), string.Format(keyGenPath, WWW.EscapeURL(email)));
	}

	public virtual string ContentUrl(string type, string content)
	{
		return RuntimeServices.op_Addition(RuntimeServices.op_Addition("http://", Host()), string.Format(contentUrl, type, content));
	}

	/// <summary>
	/// Each arg is split at its first '=' and the key and value are escaped separately, so "k=v=w"
	/// keeps its second '=' escaped inside the value. Args are joined with '&amp;'; for example
	/// {"id=7","x"} gives "/script?id=7&amp;x", and an empty array gives "/script?".
	/// </summary>
	public virtual string ScriptUrl(string script, string[] args)
	{
		string text = string.Empty;
		string[] array = args;
		for (int i = 0; i < array.Length; i++)
		{
			if (!string.IsNullOrEmpty(text))
			{
				text = RuntimeServices.op_Addition(text, "&");
			}
			int num = array[i].IndexOf("=");
			if (num >= 0)
			{
				text = RuntimeServices.op_Addition(text, RuntimeServices.op_Addition(RuntimeServices.op_Addition(WWW.EscapeURL(array[i].Substring(0, num)), "="), WWW.EscapeURL(array[i].Substring(num + 1))));
			}
			else
			{
				text = RuntimeServices.op_Addition(text, WWW.EscapeURL(array[i]));
			}
		}
		return RuntimeServices.op_Addition(BaseUrl(), string.Format(scriptUrl, script, text));
	}

	public virtual string ScriptUrl(string script)
	{
		return RuntimeServices.op_Addition(RuntimeServices.op_Addition(BaseUrl(), "/"), script);
	}

	public virtual IEnumerator ResetLoginDetails(string name)
	{
		lastResult = "Connecting...";
		string urlprefix = BaseUrl();
		string url = RuntimeServices.op_Addition(urlprefix, string.Format(resetLoginUrl, WWW.EscapeURL(name)));
		www = new WWW(url);
		// Suspends the coroutine until the download completes or fails.
		yield return www;
		if (!string.IsNullOrEmpty(www.error))
		{
			Debug.Log(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("RESET ERROR: ", www.error), "\n"), urlprefix));
		}
		else
		{
			lastResult = www.text;
			Debug.Log(www.text);
		}
		www = null;
	}

	public virtual IEnumerator LoginAnon(string key)
	{
		lastResult = "Connecting...";
		string urlprefix = BaseUrl();
		string url = RuntimeServices.op_Addition(urlprefix, string.Format(loginAnonUrl, key));
		www = new WWW(url);
		yield return www;
		if (!string.IsNullOrEmpty(www.error))
		{
			Debug.Log(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("LOGIN ERROR: ", base.name), "\n"), www.error), "\n"), urlprefix));
		}
		else
		{
			string text = www.text;
			// "Verified " is 9 characters, so Substring(9) leaves the space-separated names; for
			// example "Verified Ann Bo" gives {"Ann","Bo"}.
			if (text.StartsWith("Verified "))
			{
				loggedIn = true;
				lastResult = string.Empty;
				loginNames = text.Substring(9).Split(' ');
			}
			else
			{
				lastResult = text;
				Debug.Log(text);
				text = Regex.Replace(text, "<[^>]*>", " ");
				text = Regex.Replace(text, "[\n ][\n ]*", " ");
			}
		}
		www = null;
	}

	public virtual IEnumerator Login(string name, string pw)
	{
		lastResult = string.Empty;
		string urlprefix = BaseUrl();
		string url = RuntimeServices.op_Addition(urlprefix, string.Format(loginUrl, WWW.EscapeURL(name), WWW.EscapeURL(pw)));
		www = new WWW(url);
		yield return www;
		if (!string.IsNullOrEmpty(www.error))
		{
			Debug.Log(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("LOGIN ERROR: ", name), "\n"), www.error), "\n"), urlprefix));
		}
		else
		{
			string text = www.text;
			if (text.StartsWith("Verified "))
			{
				// The flag is static and shared by all instances, and it is true only for one
				// fixed account name.
				loggedInAdmin = name == "admin@studio.example";
				loggedIn = true;
				loginNames = text.Substring(9).Split(' ');
			}
			else
			{
				// Tags become spaces and then runs of spaces and newlines collapse to one space,
				// so an HTML reply is stored in lastResult as one line.
				text = Regex.Replace(text, "<[^>]*>", " ");
				text = Regex.Replace(text, "[\n ][\n ]*", " ");
				lastResult = text;
			}
		}
		www = null;
		// OnLogin is sent on every outcome, including network errors; after a failure loggedIn
		// keeps its earlier value.
		SendMessage("OnLogin", loggedIn);
	}

	public virtual void Logout()
	{
		// Clears both login flags and notifies listeners with false; loginNames is left as it was.
		lastResult = string.Empty;
		loggedIn = false;
		loggedInAdmin = false;
		SendMessage("OnLogin", loggedIn);
	}

	public virtual void Main()
	{
	}
}
