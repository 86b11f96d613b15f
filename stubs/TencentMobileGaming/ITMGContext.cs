// Stand-in for Tencent's GME voice SDK (push-to-talk voice messages), written from VoiceMgr's calls:
// recording goes through the microphone stand-in, storage is a folder (VoiceDevice.CloudStore) and
// speech to text answers the text that the microphone heard. Callbacks come at once, inside the call.
using System;
using System.Text;
using VoiceDevice;

namespace TencentMobileGaming
{
    /// <summary>
    /// Imitates GME's push-to-talk flow: Init stores the app and user ids, and ApplyPTTAuthbuffer
    /// accepts only a buffer naming them. The calls that finish a recording, upload, download,
    /// playback or speech-to-text return their code and also raise the matching event with it.
    /// </summary>
    public delegate void QAVRecordFileCompleteCallback(int code, string filePath);
    public delegate void QAVPlayFileCompleteCallback(int code, string filePath);
    public delegate void QAVUploadFileCompleteCallback(int code, string filePath, string fileId);
    public delegate void QAVDownloadFileCompleteCallback(int code, string filePath, string fileId);
    public delegate void QAVSpeechToTextCallback(int code, string fileId, string result);

    public class QAVError
    {
        public const int OK = 0;
        internal const int InvalidArgument = 1001;
        internal const int NotAuthorised = 1002;
        internal const int NoFile = 1003;
        internal const int NotRecording = 1004;
        internal const int TooShort = 4103;
    }

    public class QAVThreadHelper
    {
        /// <summary>
        /// Empty here; GME sets up the helper that runs its callbacks on Unity's main thread.
        /// </summary>
        public static void CreateThreadHelper()
        {
        }
    }

    public class QAVAuthBuffer
    {
        /// <summary>
        /// Unlike GME, which builds an encrypted buffer from these values, this stub joins the app
        /// id, user id and key as plain text and ignores roomId.
        /// </summary>
        public static byte[] GenAuthBuffer(int appId, string roomId, string userId, string key)
        {
            return Encoding.UTF8.GetBytes(appId + "|" + userId + "|" + key);
        }
    }

    public class ITMGContext
    {
        static readonly ITMGContext context = new ITMGContext();

        readonly PttControl ptt = new PttControl();
        internal string appId;
        internal string userId;

        public static ITMGContext GetInstance()
        {
            return context;
        }

        public void SetAppVersion(string version)
        {
        }

        public int Init(string appId, string userId)
        {
            int id;
            if (!int.TryParse(appId, out id) || string.IsNullOrEmpty(userId))
            {
                return QAVError.InvalidArgument;
            }
            this.appId = appId;
            this.userId = userId;
            return QAVError.OK;
        }

        public void SetTestEnv(bool test)
        {
        }

        // There are no voice rooms here.
        public bool IsRoomEntered()
        {
            return false;
        }

        public PttControl GetPttCtrl()
        {
            return ptt;
        }
    }

    public class PttControl
    {
        public event QAVRecordFileCompleteCallback OnRecordFileComplete;
        public event QAVUploadFileCompleteCallback OnUploadFileComplete;
        public event QAVDownloadFileCompleteCallback OnDownloadFileComplete;
        public event QAVPlayFileCompleteCallback OnPlayFileComplete;
        public event QAVSpeechToTextCallback OnSpeechToTextComplete;

        bool authorised;
        int maxLength = int.MaxValue;
        string recordPath;

        // Recording, upload and download answer an error code until a buffer for the initialised app
        // and user is applied.
        public int ApplyPTTAuthbuffer(byte[] authBuffer)
        {
            ITMGContext context = ITMGContext.GetInstance();
            string[] parts = Encoding.UTF8.GetString(authBuffer).Split('|');
            authorised = context.appId != null && parts.Length == 3 && parts[0] == context.appId && parts[1] == context.userId;
            return authorised ? QAVError.OK : QAVError.NotAuthorised;
        }

        public int SetMaxMessageLength(int msTime)
        {
            maxLength = msTime;
            return QAVError.OK;
        }

        public int StartRecording(string filePath)
        {
            if (!authorised)
            {
                return QAVError.NotAuthorised;
            }
            recordPath = filePath;
            Microphone.Start();
            return QAVError.OK;
        }

        public int StopRecording()
        {
            int duration = Microphone.Stop(maxLength);
            int code = duration < 0 ? QAVError.NotRecording : duration < 1000 ? QAVError.TooShort : QAVError.OK;
            if (code == QAVError.OK)
            {
                Microphone.Save(recordPath, duration);
            }
            if (OnRecordFileComplete != null)
            {
                OnRecordFileComplete(code, recordPath);
            }
            return code;
        }

        public int GetVoiceFileDuration(string filePath)
        {
            return Microphone.Duration(filePath);
        }

        public int GetRecordingLevel()
        {
            return Microphone.recording ? Microphone.level : 0;
        }

        public int UploadRecordedFile(string filePath)
        {
            string fileId = authorised ? CloudStore.Upload(filePath) : null;
            int code = !authorised ? QAVError.NotAuthorised : fileId == null ? QAVError.NoFile : QAVError.OK;
            if (OnUploadFileComplete != null)
            {
                OnUploadFileComplete(code, filePath, fileId);
            }
            return code;
        }

        public int DownloadRecordedFile(string fileId, string filePath)
        {
            int code = !authorised ? QAVError.NotAuthorised : CloudStore.Download(fileId, filePath) ? QAVError.OK : QAVError.NoFile;
            if (OnDownloadFileComplete != null)
            {
                OnDownloadFileComplete(code, filePath, fileId);
            }
            return code;
        }

        public int PlayRecordedFile(string filePath)
        {
            int code = Speaker.Play(filePath) ? QAVError.OK : QAVError.NoFile;
            if (OnPlayFileComplete != null)
            {
                OnPlayFileComplete(code, filePath);
            }
            return code;
        }

        public int StopPlayFile()
        {
            Speaker.Stop();
            return QAVError.OK;
        }

        public int SpeechToText(string fileId, string language)
        {
            string path = System.IO.Path.Combine(CloudStore.folder, fileId ?? string.Empty);
            string text = System.IO.File.Exists(path) ? Microphone.Heard(path) : null;
            int code = text == null ? QAVError.NoFile : QAVError.OK;
            if (OnSpeechToTextComplete != null)
            {
                OnSpeechToTextComplete(code, fileId, text);
            }
            return code;
        }
    }
}
