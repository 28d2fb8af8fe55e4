/*
 * Gives each derived web service a fresh response object, marked not an error.
 */
using System.Web.Services;
using System.Web.Services.Protocols;

public class WSBase : System.Web.Services.WebService
{
	internal Utility.ResponseObject _Response;
	
	public WSBase()
	{
		_Response = new Utility.ResponseObject();
		_Response.Handler = "";
		_Response.IsError = false;
	}
}
