/*
 * Defines the data carried by device messages: MessageArgs holds a packet's command, flags,
 * session id, body length, raw body string and parsed content, and Content subclasses add fields
 * for bind replies, scanned text and device status.
 */
using System;

namespace WpsGoWifi
{
    public class MessageArgs : EventArgs
    {
        public Command cmd;
        public int flags;
        public int sessionId;
        public int bodyLength;
        public ResponseBody body;
        public Content ParsedContent;
    }

    public class ResponseBody
    {
        public string content;
    }
    // 解析得到的JSON，请求远端服务器返回的结果集
    public class Content : EventArgs
    {
        /// <summary>
        /// Fields shared by every parsed message type.
        /// </summary>
        public Message msgType;
        public string uid;
        public string penid;
    }
    // 服务器返回的Json格式数据集
    public class ServerResponseContent
    {
        public ResponseCode code;
        public string data;
    }
    // 绑定响应
    public class BindContent : Content
    {
        /// <summary>
        /// Repeats ServerResponseContent's code and data fields on top of Content.
        /// </summary>
        public ResponseCode code;
        public string data;
    }

    // 掃描結果
    public class ScanContent : Content
    {
        public ScanText text;
    }

    public class ScanText
    {
        public string scanBody;
    }

    // 裝置資訊、電量與設定的回應
    public class DeviceContent : Content
    {
        public DeviceText text;
    }

    public class DeviceText
    {
        public string devModel;
        public string firmwareVer;
        public string appVer;
        public string devId;
        public int electric;
        public int scanLang;
        public bool direction;
    }
}
