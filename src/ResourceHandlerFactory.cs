/*
 * Tells whether a request loads an elements-host page as a child frame, or whether a frame that is
 * not the main one already shows such a page.
 */
using CefSharp;

namespace Desktop
{
    internal static class ResourceHandlerFactory
    {
        public static bool IsElementFrameRequest(IRequest request)
        {
            return request.ResourceType == ResourceType.SubFrame && Host.IsElementsUrl(request.Url);
        }

        public static bool IsInsideElementFrame(IFrame frame)
        {
            return !frame.IsMain && Host.IsElementsUrl(frame.Url);
        }
    }
}
