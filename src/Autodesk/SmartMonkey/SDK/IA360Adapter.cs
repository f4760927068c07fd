/*
 * Contract for reaching project and model data: registers product details, turns a project Guid
 * into its A360 id, and lists a project's models as RevitDoc records.
 */
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using Autodesk.RevitServer.Management.Client;
using System.Net.Http;
using Autodesk.RevitServer.Management.Client.ObjectModel;
using Autodesk.SmartMonkey.SDK.Model;
using SmartMonkey.Common.Security;


namespace Autodesk.SmartMonkey.SDK
{
    public interface IA360Adapter
    {
        void AddProductInfo(string productName, string productVersion);
        string MapA360ProjectId(Guid projectId);
        IList<RevitDoc> GetAllModels(Guid projectId);
    }
}
