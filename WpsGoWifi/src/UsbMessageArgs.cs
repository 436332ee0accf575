/*
 * Holds a USB packet's header fields, its JSON body as a JObject, and parsed content.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WpsGoWifi
{
    // USB数据包，附加数据结构
    public class UsbMessageArgs
    {
        public Command cmd;
        public int flags;
        public int sessionId;
        public int bodyLength;
        public JObject body;
        public Content ParsedContent;
    }
}
