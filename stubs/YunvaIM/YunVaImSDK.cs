// Stand-in for the YunVa IM voice SDK, written from VoiceMgr's calls: recording goes through the
// microphone stand-in, storage is a folder (VoiceDevice.CloudStore) and speech recognition answers
// the text that the microphone heard. Callbacks come at once, inside the call.
using System;
using System.Collections.Generic;
using System.IO;
using LitJson;
using VoiceDevice;

namespace YunvaIM
{
    public enum ProtocolEnum
    {
        IM_RECORD_VOLUME_NOTIFY
    }

    public class ImRecordVolumeNotify
    {
        public int v_volume;
    }

    public class ImThirdLoginResp
    {
        public int result;
        public string msg;
    }

    public class ImRecordStopResp
    {
        public string strfilepath;
        public uint time;
    }

    public class ImSpeechResp
    {
        public int result;
        public string text;
        public string msg;
    }

    public class ImUploadFileResp
    {
        public int result;
        public string fileurl;
        public string msg;
    }

    public class ImPlayResp
    {
        public int result;
    }

    public class EventListenerManager
    {
        static readonly Dictionary<ProtocolEnum, Action<object>> listeners = new Dictionary<ProtocolEnum, Action<object>>();

        public static void AddListener(ProtocolEnum protocol, Action<object> listener)
        {
            Action<object> current;
            listeners.TryGetValue(protocol, out current);
            listeners[protocol] = current + listener;
        }

        public static void RemoveListener(ProtocolEnum protocol, Action<object> listener)
        {
            Action<object> current;
            listeners.TryGetValue(protocol, out current);
            listeners[protocol] = current - listener;
        }

        internal static void Send(ProtocolEnum protocol, object data)
        {
            Action<object> listener;
            if (listeners.TryGetValue(protocol, out listener) && listener != null)
            {
                listener(data);
            }
        }
    }

    public class YunVaImSDK
    {
        public static readonly YunVaImSDK instance = new YunVaImSDK();

        bool inited;
        string recordPath;

        public int YunVa_Init(int context, int appId, string path, bool isTest, bool oversea)
        {
            if (appId <= 0 || string.IsNullOrEmpty(path))
            {
                return -1;
            }
            Directory.CreateDirectory(path);
            inited = true;
            return 0;
        }

        public void YunVaOnLogin(string json, string serverId, string[] channels, int wildChannel, Action<ImThirdLoginResp> callback)
        {
            ImThirdLoginResp resp = new ImThirdLoginResp();
            JsonData user = JsonMapper.ToObject(json);
            if (!inited)
            {
                resp.result = 1;
                resp.msg = "not initialised";
            }
            else if (!user.ContainsKey("uid") || string.IsNullOrEmpty((string)user["uid"]))
            {
                resp.result = 2;
                resp.msg = "no uid";
            }
            callback(resp);
        }

        public void RecordSetInfoReq(bool isAutoPlay)
        {
        }

        public void YunVaLogOut()
        {
        }

        public void RecordStartRequest(string path, int speech, string ext)
        {
            recordPath = path;
            Microphone.Start();
            EventListenerManager.Send(ProtocolEnum.IM_RECORD_VOLUME_NOTIFY, new ImRecordVolumeNotify { v_volume = Microphone.level });
        }

        public void RecordStopRequest(Action<ImRecordStopResp> callback)
        {
            ImRecordStopResp resp = new ImRecordStopResp();
            int duration = Microphone.Stop(int.MaxValue);
            if (duration >= 0)
            {
                Microphone.Save(recordPath, duration);
                resp.strfilepath = recordPath;
                resp.time = (uint)duration;
            }
            callback(resp);
        }

        public void SpeechStartRequest(string path, string tranId, Action<ImSpeechResp> callback)
        {
            ImSpeechResp resp = new ImSpeechResp();
            if (!File.Exists(path))
            {
                resp.result = 1;
                resp.msg = "no file";
            }
            else if ((resp.text = Microphone.Heard(path)).Length == 0)
            {
                resp.result = 2;
                resp.msg = "no speech";
            }
            callback(resp);
        }

        public void UploadFileRequest(string path, string tranId, Action<ImUploadFileResp> callback)
        {
            ImUploadFileResp resp = new ImUploadFileResp();
            string id = CloudStore.Upload(path);
            if (id == null)
            {
                resp.result = 1;
                resp.msg = "no file";
            }
            else
            {
                resp.fileurl = new Uri(Path.Combine(CloudStore.folder, id)).AbsoluteUri;
            }
            callback(resp);
        }

        public void RecordStartPlayRequest(string path, string url, string tranId, Action<ImPlayResp> callback)
        {
            Uri uri;
            string file = Uri.TryCreate(url, UriKind.Absolute, out uri) ? uri.LocalPath : path;
            callback(new ImPlayResp { result = Speaker.Play(file) ? 0 : 1 });
        }

        public void RecordStopPlayRequest()
        {
            Speaker.Stop();
        }
    }
}
