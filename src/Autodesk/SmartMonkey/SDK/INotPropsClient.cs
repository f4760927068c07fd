/*
 * Contract for fetching the notification settings as a NotProps object.
 */
using Autodesk.SmartMonkey.SDK.Model;


namespace Autodesk.SmartMonkey.SDK
{
    public interface INotPropsClient
    {
        NotProps GetNotConfig();
    }
}
