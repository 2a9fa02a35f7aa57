/*
 * A scheme factory that, for requests whose scheme name matches "custom" in any letter case,
 * returns a handler serving no content: zero length, no redirect, a null stream.
 */
using CefSharp;
using System.IO;

namespace TwitterInAnApp
{
	public class CustomResourceHandler : IResourceHandler
	{
		public Stream GetResponse(IResponse response, out long responseLength, out string redirectUrl)
		{
			responseLength = 0;
			redirectUrl = null;
			return null;
		}

		public bool ProcessRequestAsync(IRequest request, ICallback callback)
		{
			return false;
		}
	}

	public class CustomSchemeHandlerFactory : ISchemeHandlerFactory
	{
		public const string SchemeName = "custom";

		public IResourceHandler Create(IBrowser browser, IFrame frame, string schemeName, IRequest request)
		{
			// Every request passed in is logged to the console, including ones whose scheme does
			// not match.
			System.Console.WriteLine(request.Url);
			// Both sides are lowered, so "CUSTOM" also matches; a new handler is built for each
			// request.
			if (schemeName.ToLower() == SchemeName.ToLower())
			{
				return new CustomResourceHandler();
			}

			return null;
		}
	}
}
