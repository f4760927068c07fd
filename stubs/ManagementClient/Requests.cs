// Stands in for the management client library, which no registry serves.
using System;
using Autodesk.RevitServer.Management.Client.ObjectModel;

namespace Autodesk.RevitServer.Management.Client
{
    public enum ActionType
    {
        Get,
        Create,
        Update,
        Delete
    }

    public interface IRequest
    {
        Project Project { get; set; }
        ActionType Action { get; set; }
        /// <summary>
        /// The address the request goes to, set by the client before it is signed.
        /// </summary>
        Uri UnsignedUri { get; set; }
    }

    public interface IModelRequest : IRequest
    {
    }

    public class ProjectRequest : IRequest
    {
        public Project Project { get; set; }
        public ActionType Action { get; set; }
        public Uri UnsignedUri { get; set; }
    }

    public class ModelRequest : ProjectRequest, IModelRequest
    {
    }
}
