// How a caller uses the SDK: dotnet run --project example -- <projectId> <actionType> <followupActionType> <comment>
using Autodesk.SmartMonkey.SDK;
using SmartMonkey.Common;

// Runs the SDK from the command line, taking a project GUID, an action type, a follow-up type and
// a comment, in that order. It maps the project to its A360 id and lists the project's models. If
// there is at least one model, it marks the first as active and posts an activity for it. It ends
// by printing the notification settings, or "none" when it gets null.
Guid projectId = Guid.Parse(args[0]);
IA360Adapter adapter = ServiceClientFacade.GetA360Adapter();
adapter.AddProductInfo("SmartMonkeyExample", "1.0");

string a360ProjectId = adapter.MapA360ProjectId(projectId);
Console.WriteLine($"A360 project id: {a360ProjectId}");
var models = adapter.GetAllModels(projectId);
foreach (var model in models)
{
    Console.WriteLine($"Model: {model.ModelId} {model.ModelName}");
}

if (models.Count > 0)
{
    var revitDoc = models[0];
    revitDoc.A360ProjectId = a360ProjectId;
    ICollaborationClient collaborationClient = ServiceClientFacade.GetCollaborationClient();
    Console.WriteLine($"SetActiveModel: {collaborationClient.SetActiveModel(revitDoc)}");
    // Enum.Parse<T> is case-sensitive and throws ArgumentException for a name the enum lacks.
    // Valid action types are Open, Comment and Synchronize; valid follow-up types are None, Reload
    // and Synchronize.
    Console.WriteLine($"AddActivitity: {collaborationClient.AddActivitity(revitDoc, Enum.Parse<CollaborationActionType>(args[1]), Enum.Parse<CollaborationFollowupActionType>(args[2]), args[3])}");
}

var notProps = ServiceClientFacade.GetNotPropsClient().GetNotConfig();
Console.WriteLine(notProps == null ? "Notification settings: none" : $"Notification settings: {notProps.BaseUri} {notProps.SubscribeKey} {notProps.SubscribeCipher} {notProps.ChannelNamespace}");
