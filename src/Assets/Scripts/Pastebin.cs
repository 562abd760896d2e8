/*
 * Provides static helpers that post form requests to a paste service. Paste uploads content under
 * a name for a user, and Get asks for a stored paste by id with the user's password. Both return
 * the WWW request at once, so callers must wait on it before reading the reply.
 */
using System;
using UnityEngine;

[Serializable]
public class Pastebin : MonoBehaviour
{
		[NonSerialized]
		 static string key = "YOUR_PASTEBIN_API_KEY";
		[NonSerialized]
		 static string apiurl = "/postcontent";

		public static WWW Paste ( string userid ,  string name ,  string content  ){
			WWWForm form = new WWWForm();
			form.AddField( "api_dev_key" , key );
			form.AddField( "api_option" , "paste" );
			form.AddField( "api_paste_code" , content );
			form.AddField( "api_paste_name" , name );
			form.AddField( "api_paste_user" , userid );
			form.AddField( "api_paste_private" , 0 );
			form.AddField( "api_paste_expire_date" , "1M" );
			// Web player builds post to a path relative to their own host; other builds prefix an
			// absolute server address.
			return new WWW((!Application.isWebPlayer?"https://www.paste-relay.example" :"")+ apiurl, form);
		}
		
		public static WWW Get (  string userid ,  string password ,  string id  ){
			WWWForm form = new WWWForm();
			form.AddField( "api_dev_key" , key );
			form.AddField( "api_option" , "get" );
			form.AddField( "api_paste_user" , userid );
			form.AddField( "api_paste_password" , password );
			form.AddField( "api_getid" , id );
			return new WWW((!Application.isWebPlayer?"https://www.paste-relay.example" :"")+ apiurl, form);
		}
		    public  virtual void  Main (){}
}
