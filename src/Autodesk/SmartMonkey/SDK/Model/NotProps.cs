/*
 * Holds the notification settings as four public fields copied from the service DTO; the
 * constructor needs a non-null DTO.
 */
using Autodesk.SmartMonkey.Contract.DataContracts;

namespace Autodesk.SmartMonkey.SDK.Model
{
    public class NotProps
    {
        public string BaseUri;
        public string SubscribeKey;  
        public string SubscribeCipher;       
        public string ChannelNamespace;

        public NotProps(NotPropsDTO dto)
        {
            BaseUri = dto.BaseUri;
            SubscribeKey = dto.SubscribeKey;
            SubscribeCipher = dto.SubscribeCipher;
            ChannelNamespace = dto.ChannelNamespace;
        }
    }
}
