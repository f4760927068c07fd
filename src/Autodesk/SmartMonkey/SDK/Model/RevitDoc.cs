/*
 * Identifies a model; every field starts at Guid.Empty or an empty string, never null.
 */
using Autodesk.SmartMonkey.Contract.DataContracts;
using System;

namespace Autodesk.SmartMonkey.SDK.Model
{
    public class RevitDoc
    {
        public Guid ProjectId = Guid.Empty;
        public string A360ProjectId = string.Empty;
        public string ModelId = string.Empty;
        public string ModelName = string.Empty;
    }
}
