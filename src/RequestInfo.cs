/*
 * Holds one callback that receives the ResourceItem of a processed request.
 */
using System;

public class RequestInfo
{
	public Action<ResourceItem> OnRequestProcessEvent;
}
