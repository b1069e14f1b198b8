/*
 * Counts a request as successful only if it finished with a response that is not 408 or 504, so
 * other 4xx and 5xx statuses still pass.
 */
using BestHTTP;

public static class ApiResponseStatusExtension
{
	public static bool IsSuccess (this HTTPRequest request)
	{
	    return request.State == HTTPRequestStates.Finished 
	        && request.Response != null
	        && request.Response.StatusCode != 408 
	        && request.Response.StatusCode != 504;
	}
}
