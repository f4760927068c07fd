// Stands in for the management client library, which no registry serves.
using System;
using System.Collections.Generic;

namespace Autodesk.RevitServer.Management.Client.ObjectModel
{
    public class Project
    {
        public Guid Id { get; set; }
        public List<ExternalService> ExternalServices { get; set; }
    }

    public class ExternalService
    {
        public string Id { get; set; }
    }

    public class Model
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
