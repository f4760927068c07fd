/*
 * Contract for telling the collaboration service which model is active and what activity occurred,
 * each returning success.
 */
using Autodesk.SmartMonkey.SDK.Model;
using SmartMonkey.Common;
using System;


namespace Autodesk.SmartMonkey.SDK
{
    public interface ICollaborationClient
    {
        bool SetActiveModel(RevitDoc revitDoc);
        bool AddActivitity(RevitDoc revitDoc, CollaborationActionType actionType,
            CollaborationFollowupActionType followupActionType, String comments);
    }
}
