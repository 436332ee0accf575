/*
 * Builds the packets the app sends to the pen. Each static factory sets a Command together with a
 * body object of the type that command expects, addressed by the client uid and, where needed, the
 * pen id. Device queries and settings all travel as Command.Message with a MessageBody, whose
 * msgType picks the request and whose text holds an empty string, hand-built text or a MessageText
 * object. After a packet is built, ToUsbPacket can turn its body into a UsbBody holding the body's
 * JSON, using the shared settings that drop null fields.
 */
using Newtonsoft.Json;

namespace WpsGoWifi
{
    public class Packet
    {
        /// <summary>
        /// Fields left null are omitted from the JSON, so packets without a body, such as the
        /// heartbeat, carry no body property.
        /// </summary>
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings()
        {
            NullValueHandling = NullValueHandling.Ignore,
        };

        /// <summary>
        /// Tells the receiver how to read body, so each factory sets it together with the matching
        /// body class.
        /// </summary>
        public Command cmd;
        /// <summary>
        /// Never set by these factories, so it serialises as 0.
        /// </summary>
        public int sessionId;
        /// <summary>
        /// Typed as the interface, so it can hold any body class, and after ToUsbPacket it holds a
        /// UsbBody.
        /// </summary>
        public IBody body;

        /// <summary>
        /// Private so that packets are built only through the factory methods, each of which pairs
        /// a command with its body type.
        /// </summary>
        private Packet()
        {

        }

        public static Packet CreateRegisterPacket(string uid)
        {
            // Registration carries only the uid and the client type, with no pen id.
            var register = new Packet
            {
                cmd = Command.Register,
                body = new RegisterBody()
                {
                    uid = uid,
                    type = 1, // App client
                }
            };
            return register;
        }

        public static Packet CreateBindPacket(string uid, string penId)
        {
            // Binding pairs the client uid with a pen id in a single body.
            var bind = new Packet
            {
                cmd = Command.Bind,
                body = new BindBody()
                {
                    uid = uid,
                    penid = penId,
                }
            };
            return bind;
        }

        public static Packet CreateGetClientPacket(string penId)
        {
            // This request names only the pen, with no uid of the sender.
            var getClient = new Packet
            {
                cmd = Command.GetConnectedClient,
                body = new GetClientBody()
                {
                    penid = penId,
                }
            };
            return getClient;
        }

        public static Packet CreateDeviceInfoPacket(string uid, string penId)
        {
            // Text is an empty string rather than null, so under the null-ignoring settings the
            // text property is still written.
            var info = new Packet
            {
                cmd = Command.Message,
                body = new MessageBody()
                {
                    msgType = Message.DeviceInfo,
                    fromUid = uid,
                    toUid = penId,
                    text = "",
                }
            };
            return info;
        }

        public static Packet CreateBatteryPacket(string uid, string penId)
        {
            // Same shape as the device info request, differing only in msgType.
            var battery = new Packet
            {
                cmd = Command.Message,
                body = new MessageBody()
                {
                    msgType = Message.Battery,
                    fromUid = uid,
                    toUid = penId,
                    text = "",
                }
            };
            return battery;
        }

        public static Packet CreateScanLanguagePacket(string uid, string penId, int langId)
        {
            // Built by concatenation rather than serialised, e.g. langId 3 gives "{ scanLang: 3 }"
            // with an unquoted key, which is not strict JSON.
            string langText = "{ scanLang: " + langId.ToString() + " }";

            var language = new Packet
            {
                cmd = Command.Message,
                body = new MessageBody()
                {
                    msgType = Message.SetLanguage,
                    fromUid = uid,
                    toUid = penId,
                    text = langText,
                }
            };
            return language;
        }

        public static Packet CreateUiLanguagePacket(string uid, string penId, int langId)
        {
            // Same shape as the scan language text, e.g. "{ uiLang: 3 }".
            string langText = "{ uiLang: " + langId.ToString() + " }";

            var language = new Packet
            {
                cmd = Command.Message,
                body = new MessageBody()
                {
                    msgType = Message.SetUiLanguage,
                    fromUid = uid,
                    toUid = penId,
                    text = langText,
                }
            };
            return language;
        }

        public static Packet CreateDirectionPacket(string uid, string penId, bool isRightHand)
        {
            // Here text is a MessageText object, so it serialises as a nested JSON object rather
            // than a string; for example, isRightHand true sets direction to true.
            var direction = new Packet
            {
                cmd = Command.Message,
                body = new MessageBody()
                {
                    msgType = Message.SetDirection,
                    fromUid = uid,
                    toUid = penId,
                    text = new MessageText()
                    {
                        direction = isRightHand,
                    }
                }
            };
            return direction;
        }

        public static Packet CreateShutdownPacket(string uid, string penId, ShutdownTime time)
        {
            // timeType holds the numeric value of the ShutdownTime member, not its name.
            var shutdown = new Packet
            {
                cmd = Command.Message,
                body = new MessageBody()
                {
                    msgType = Message.SetAutoShutdown,
                    fromUid = uid,
                    toUid = penId,
                    text = new MessageText()
                    {
                        timeType = (int)time,
                    }
                }
            };
            return shutdown;
        }

        public static Packet CreateSleepPacket(string uid, string penId, SleepTime time)
        {
            // Same shape as the shutdown packet, but with SetAutoSleep and a SleepTime value in
            // the same timeType field.
            var sleep = new Packet
            {
                cmd = Command.Message,
                body = new MessageBody()
                {
                    msgType = Message.SetAutoSleep,
                    fromUid = uid,
                    toUid = penId,
                    text = new MessageText()
                    {
                        timeType = (int)time,
                    }
                }
            };
            return sleep;
        }

        public static Packet CreateHeartbeatPacket()
        {
            // Only cmd is set, so this packet carries no uid, pen id or body.
            var heartbeat = new Packet
            {
                cmd = Command.Heatbeat,
            };
            return heartbeat;
        }

        /// <summary>
        /// Call at most once: it wraps the current body as a JSON string inside a UsbBody, and a
        /// second call would nest it again.
        /// </summary>
        public void ToUsbPacket()
        {
            // The right-hand side runs first, so the old body is serialised before the field is
            // replaced; cmd and sessionId stay on the outer packet.
            this.body = new UsbBody()
            {
                content = JsonConvert.SerializeObject(this.body, settings)
            };
        }
    }
}
