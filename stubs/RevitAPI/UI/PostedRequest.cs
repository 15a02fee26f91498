// Stand-in for the Revit API (Autodesk.Revit.UI): PostedRequest, plain, for running the add-in outside Revit.
using System;

namespace Autodesk.Revit.UI
{
    /// <summary>
    /// A request the add-in posts (PostRequestForElementTypePlacement) that Revit carries out once
    /// the add-in returns: here it is queued with the raised external events and run by the host.
    /// </summary>
    internal class PostedRequest : IExternalEventHandler
    {
        private readonly Action work;

        internal PostedRequest(Action work) { this.work = work; }

        public void Execute(UIApplication app) => work();

        public string GetName() => "PostedRequest";
    }
}
