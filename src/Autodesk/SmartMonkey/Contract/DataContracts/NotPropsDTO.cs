namespace Autodesk.SmartMonkey.Contract.DataContracts
{
    /// <summary>
    /// Notification settings as the service sends them in JSON.
    /// </summary>
    public class NotPropsDTO
    {
        public string BaseUri { get; set; }
        public string SubscribeKey { get; set; }
        public string SubscribeCipher { get; set; }
        public string ChannelNamespace { get; set; }
    }
}
