/*
 * Records, uploads, plays and transcribes short voice messages, sending each request to either the
 * Yunva IM SDK or the GME push-to-talk controller. VoiceMgr is a lazily created singleton whose
 * constructor subscribes its handlers to string events on EventDispatcher. Game code drives it by
 * dispatching events such as start_record_sound, and it answers with events such as
 * record_upload_success or parse_sound_return_url. Most recording, upload and playback methods
 * test InitConfig.Instance.NoYunVa(): when that is false the Yunva branch runs, otherwise the GME
 * branch runs only if IsUseGME(true) was called. A take flows from StartRecord to a stop handler,
 * then to an upload and optionally to speech-to-text, with the file path, duration and download
 * reference carried between asynchronous callbacks in instance fields. The internal wrapper
 * classes each attach one GME completion callback, pass the result to the caller's handler and
 * then unsubscribe.
 */
using UnityEngine;
using System;
using System.IO;

using YunvaIM;
using TencentMobileGaming;

using sw.util;
using sw.game;

/// <summary>
/// Both SDK branches share the same state fields, and each request overwrites them. If recordings
/// or uploads overlap, they read and replace the same savePath, recFilePath, recordTime and
/// downLoadUrl.
/// </summary>
public class VoiceMgr {
    /// <summary>
    /// Created on first read of Instance. Each constructed VoiceMgr subscribes its own set of event
    /// handlers.
    /// </summary>
    private static VoiceMgr _instance;
    /// <summary>
    /// Cache filled by GetVoicePath. While it is empty, GetVoicePath recomputes it on every call.
    /// </summary>
    private string rootPath = string.Empty;
    /// <summary>
    /// Yunva recording target set in StartRecord, then replaced by the path the SDK reports when
    /// the recording stops.
    /// </summary>
    private string savePath = string.Empty;
    /// <summary>
    /// Result of the last upload: a Yunva file URL or a GME file id. ParseRecordReturnUrl sends it
    /// out together with the transcription.
    /// </summary>
    private string downLoadUrl = string.Empty;
    /// <summary>
    /// GME only: the path of the last finished take. The GME upload calls send this path instead of
    /// their path argument.
    /// </summary>
    private string recFilePath = string.Empty;
    /// <summary>
    /// Last level received from a Yunva volume notification.
    /// </summary>
    private int soundVar = 0;
    private bool isInit = false;            //sdk初始化
    private bool isLogin = false;           //sdk登陆
    private bool isRecording = false;       //正在录音
    private bool isPlaying = false;         //正在播放
    private bool isParsing = false;         //正在解析
    private bool isCancel = false;          //是否取消此次录音
    /// <summary>
    /// Duration reported for the last take. It is reset to 0 in StartRecord and attached to the
    /// upload and transcription events.
    /// </summary>
    private uint recordTime = 0;            //录音时长
    private bool isEditor = false;          //是否编辑器

    private bool isUseGME = false;          //是否使用腾讯的语音sdk
    private bool hasPermission = false;     //是否有权限
    /// <summary>
    /// Read by the GME record-complete callback to choose between UploadRecord and
    /// UploadRecordAndParse. The stop handlers set it just before StopRecording, so the choice is
    /// fixed before the callback fires.
    /// </summary>
    private bool isStopRecordAndParse = false;  //录音后立刻解析
    /// <summary>
    /// Master switch checked by most methods. Either init handler or the set.is.use.audio.record
    /// event turns it on.
    /// </summary>
    private bool isUseAudioRec = false;

    /// <summary>
    /// Each of these fields holds the handle that AddEventListener returned for one event name.
    /// RemoveListener passes that handle back to detach the handler.
    /// </summary>
    private double _StartRecordIndex = 0;       //开始录音
    private double _StopRecordIndex = 0;        //停止录音
    private double _StopRecordAndParseIndex = 0;//停止录音并且解析
    private double _CancelRecordIndex = 0;      //取消录音
    private double _PlayUrlIndex = 0;          //播放url
    private double _StopPlayIndex = 0;         //停止播放
    private double _StopAndParseIndex = 0;      //停止并且解析
    private double _StartParseIndex = 0;        //开始解析
    private double _CancelParseIndex = 0;       //取消解析
    private double _SetIsUseAudioRecord = 0;    //是否使用语音
    private double _InitYunvaId = 0;            //云娃语音初始化
    private double _InitGMEId = 0;              //腾讯语音初始化

    /// <summary>
    /// Reads the editor flag and subscribes every handler. The manager therefore reacts to events
    /// only after Instance has been read once.
    /// </summary>
    public VoiceMgr() {
        CheckIsEditor();
        AddListener();
    }

    /// <summary>
    /// Builds the manager on the first read; later reads return the same object.
    /// </summary>
    public static VoiceMgr Instance {
        get
        {
            if (_instance == null)
            {
                _instance = new VoiceMgr();
            }

            return _instance;
        }
    }

    //是否使用腾讯的语音sdk
    public void IsUseGME(bool isUse) { 
        // Only consulted when NoYunVa() is true, because the Yunva branch is always checked first.
        isUseGME = isUse;
    }

    //检测是否编辑器
    private void CheckIsEditor() {
        this.isEditor = Application.isEditor;
    }

    #region 事件

    /**
     * 是否使用语音功能
     * */
    public void SetIsUseAudioRec(params object[] arg)
    {
        // Casts the first argument to bool. A missing argument or one of another type throws.
        this.isUseAudioRec = (bool)arg[0];
    }

    public bool GetIsUseAudioRec(bool isUse) {
        return this.isUseAudioRec;
    }

    //添加监听
    void AddListener() {
        // Each registration keeps its handle so RemoveListener can detach exactly this delegate.
        _StartRecordIndex = EventDispatcher.AddEventListener("start_record_sound", new EventDispatcher.EventBack(StartRecord));
        _StopRecordIndex = EventDispatcher.AddEventListener("stop_record_sound", new EventDispatcher.EventBack(StopRecord));
        _StopRecordAndParseIndex = EventDispatcher.AddEventListener("stop_record_and_parse", new EventDispatcher.EventBack(StopRecordAndParse));
        _CancelRecordIndex = EventDispatcher.AddEventListener("cancel_record_sound", new EventDispatcher.EventBack(CancelRecord));

        _PlayUrlIndex = EventDispatcher.AddEventListener("play_record_url", new EventDispatcher.EventBack(PlayUrl));
        _StopPlayIndex = EventDispatcher.AddEventListener("stop_play_record", new EventDispatcher.EventBack(StopPlay));

        // 语音转文字
        _StartParseIndex = EventDispatcher.AddEventListener("start_parse_sound", new EventDispatcher.EventBack(StartRecord));
        // Transcription reuses the recording handlers: start_parse_sound maps to StartRecord and
        // cancel_parse_sound maps to CancelRecord. Only stop_parse_sound goes to a handler of its
        // own, StopAndParse.
        _StopAndParseIndex = EventDispatcher.AddEventListener("stop_parse_sound", new EventDispatcher.EventBack(StopAndParse));
        _CancelParseIndex = EventDispatcher.AddEventListener("cancel_parse_sound", new EventDispatcher.EventBack(CancelRecord));

        //是否使用语音
        _SetIsUseAudioRecord = EventDispatcher.AddEventListener("set.is.use.audio.record", new EventDispatcher.EventBack(SetIsUseAudioRec));

        //云娃语音sdk初始化
        _InitYunvaId = EventDispatcher.AddEventListener("audio.init.yunva", new EventDispatcher.EventBack(InitYunva));

        //腾讯语音初始化
        _InitGMEId = EventDispatcher.AddEventListener("audio.init.gme", new EventDispatcher.EventBack(InitGME));
    }

    //移除监听
    void RemoveListener() {
        EventDispatcher.RemoveEventListener("start_record_sound", _StartRecordIndex);
        EventDispatcher.RemoveEventListener("stop_record_sound", _StopRecordIndex);
        EventDispatcher.RemoveEventListener("stop_record_and_parse", _StopRecordAndParseIndex);
        EventDispatcher.RemoveEventListener("cancel_record_sound", _CancelRecordIndex);

        EventDispatcher.RemoveEventListener("play_record_url", _PlayUrlIndex);
        EventDispatcher.RemoveEventListener("stop_play_record", _StopPlayIndex);

        // 语音转文字
        EventDispatcher.RemoveEventListener("start_parse_sound", _StartParseIndex);
        EventDispatcher.RemoveEventListener("stop_parse_sound", _StopAndParseIndex);
        EventDispatcher.RemoveEventListener("cancel_parse_sound", _CancelParseIndex);

        // These three handles are set to -1 after removal, so a repeated RemoveListener call skips
        // them.
        if (_SetIsUseAudioRecord >= 0)
        {
            EventDispatcher.RemoveEventListener("set.is.use.audio.record", _SetIsUseAudioRecord);
            _SetIsUseAudioRecord = -1;
        }

        if (_InitYunvaId >= 0)
        {
            EventDispatcher.RemoveEventListener("audio.init.yunva", _InitYunvaId);
            _InitYunvaId = -1;
        }

        if (_InitGMEId >= 0)
        {
            EventDispatcher.RemoveEventListener("audio.init.gme", _InitGMEId);
            _InitGMEId = -1;
        }
    }

	
	//初始化云娃语音
    public void InitYunva(params object[] arg) {

        // isInit is shared with InitGME. Once either SDK starts successfully, the other init
        // handler returns here. In the editor no SDK is started at all.
        if (this.isEditor || this.isInit) {
            return;
        }
        LoggerHelper.Debug("InitYunva");


        // Turned on before the init result is known, and left on even if init fails below.
        this.isUseAudioRec = true;

        // The volume listener is attached before YunVa_Init and removed again on failure, so it
        // stays attached only while Yunva initialized successfully.
        EventListenerManager.AddListener(ProtocolEnum.IM_RECORD_VOLUME_NOTIFY, ImRecordVolume);

        int ret = -1;
        if (InitConfig.Instance.LanguageType == 2)//越南语
        {
            // The voice directory comes from GetVoicePath. A return value of 0 counts as success
            // below.
            ret = YunVaImSDK.instance.YunVa_Init(0, 1003313, this.GetVoicePath(), false, true);
        }
        else//非越南语
        {
            ret = YunVaImSDK.instance.YunVa_Init(0, 1001065, this.GetVoicePath(), false, false);
        }

        if (ret == 0)
        {
            LoggerHelper.Debug("语音sdk初始化成功...");
            this.isInit = true;
        }
        else
        {
            LoggerHelper.Warning("语音sdk初始化失败...");
            this.isInit = false;
            EventListenerManager.RemoveListener(ProtocolEnum.IM_RECORD_VOLUME_NOTIFY, ImRecordVolume);
        }




    }

    //初始化腾讯语音
    public void InitGME(params object[] args)
    {
        if (this.isEditor || this.isInit)
        {
            return;
        }

        this.isUseAudioRec = true;
        //语音数据初始化
        string appId = (string)args[0];
        string key = (string)args[1];
        string userId = (string)args[2];
        // The flag arrives as a double; for example 1.0 becomes 1. Any nonzero value makes isTest
        // true.
        int isTestInt = (int)((double)args[3]);
        string openId = null;
        bool isTest = false;
        if (isTestInt == 0) { isTest = false; } else { isTest = true; }

        LoggerHelper.Debug("gme初始化数据：appId=" + appId + "\tuserId = " + userId + "\tisTest=" + isTest);


        QAVThreadHelper.CreateThreadHelper();
        ITMGContext.GetInstance().SetAppVersion("Engine: Unity");
        // The test environment, auth buffer and message length are applied only after a successful
        // Init. On failure the method returns with isInit false, so a later audio.init event can
        // try again.
        int ret = ITMGContext.GetInstance().Init(appId, userId);
        if (ret == QAVError.OK)
        {
            LoggerHelper.Debug("gme init success");
            this.isInit = true;
        }
        else
        {
            LoggerHelper.Warning(string.Format("语音Init Failed {0}", ret));
            this.isInit = false;
            return;
        }
        ITMGContext.GetInstance().SetTestEnv(isTest);
        //设置语音文件大小

        byte[] authBuffer = QAVAuthBuffer.GenAuthBuffer(int.Parse(appId), openId, userId, key);
        ITMGContext.GetInstance().GetPttCtrl().ApplyPTTAuthbuffer(authBuffer);
        ITMGContext.GetInstance().GetPttCtrl().SetMaxMessageLength(60000);
    }
    #endregion
	
	//云娃语音sdk登陆
	public void DoLogin() {
        // Only the Yunva branch has a login. When NoYunVa() is true this method just logs.
        LoggerHelper.Debug("voiceMgr::DoLogin   isUseAudioRec=" + this.isUseAudioRec);

        if (this.isEditor || !this.isUseAudioRec)
        {
            return;
        }

        LoggerHelper.Debug("voiceMgr::DoLogin   isUseGME=" + this.isUseGME);

		if(!InitConfig.Instance.NoYunVa()) {
            LoggerHelper.Debug("voiceMgr::DoLogin   isInit=" + this.isInit);
            LoggerHelper.Debug("voiceMgr::DoLogin   isLogin=" + this.isLogin);

            // Requires a successful InitYunva and is skipped while already logged in. isLogin
            // becomes true only when the asynchronous success callback runs.
            if (this.isInit == false || this.isLogin == true) {
				return;
			}

            LoggerHelper.Debug("语音SDK登陆开始");
            // The doubled braces are format escapes, so extra becomes a JSON object such as
            // {"nickname":"Name","uid":"31001"}. The uid is the zone number followed directly by
            // the user id, so zone 3 and id 1001 give 31001.
            string tempStr = "{{\"nickname\":\"{0}\",\"uid\":\"{1}\"}}";
            string extra = string.Format(tempStr, DataRepository.Instance.mainPlayerData.mapData.parentfield.name, DataRepository.Instance.mainPlayerData.mapData.parentfield.zone.ToString() + DataRepository.Instance.mainPlayerData.userData.dwUserID);
            string[] ChannelArr = new string[2]{"0x001","0x002" };

            LoggerHelper.Debug("语音sdk登陆:" + extra);

            YunVaImSDK.instance.YunVaOnLogin(extra, "1", ChannelArr, 0, (ImThirdLoginResp data) => {
                if (data.result == 0) {//成功
                    LoggerHelper.Debug("语音sdkd登陆成功...");
                    YunVaImSDK.instance.RecordSetInfoReq(true);
                    this.isLogin = true;
                }
                else {//登陆失败
                    LoggerHelper.Warning(string.Format("语音sdk登录失败，错误消息：{0}", data.msg));
                }
            });
        }
        
	}
	
	//云娃语音sdk退出
	public void DoLogout() {
		// Sends the Yunva logout whether or not a login succeeded, and clears isLogin at once so
		// DoLogin can log in again.
		if(this.isEditor || !this.isUseAudioRec) {
			return;
		}
		
		if(!InitConfig.Instance.NoYunVa()) {
			YunVaImSDK.instance.YunVaLogOut();
			this.isLogin = false;
		}
	}

	//开始录音
	public void StartRecord(params object[] arg) {
		if(this.isEditor || !this.isUseAudioRec) {
			return;
		}

        // The per-take flags are reset before the permission check runs.
        this.isRecording = true;
        this.isCancel = false;
        this.recordTime = 0;
        // Permission is requested only until it has been granted once, and the result is cached.
        // On denial, show_voloume_ui is sent with false and nothing is recorded.
        if (!this.hasPermission) {
           this.hasPermission = BaseHome.Instance.GetPermission("android.permission.RECORD_AUDIO");
            if (!this.hasPermission) {
                EventDispatcher.DispatchEvent("show_voloume_ui", new object[] { false});
                return;
            }
        }

        LoggerHelper.Debug("*开始录制");
		if(!InitConfig.Instance.NoYunVa()) {
            // Each Yunva take gets a new .amr file named by DateTime.Now.ToFileTime(), so takes
            // started at different ticks get different names.
            this.savePath = string.Format("{0}/{1}.amr", this.GetVoicePath(), System.DateTime.Now.ToFileTime());
            YunVaImSDK.instance.RecordStartRequest(this.savePath, 0, string.Empty);
		}  else if (this.isUseGME) {
            // GME reports the end of a take through this callback, after StopRecording or after a
            // failed start. It uses isCancel and isStopRecordAndParse to decide whether to upload,
            // upload and transcribe, or skip the upload.
            AudioRecordDelegateImpl impl = new AudioRecordDelegateImpl((code, filePath) =>
            {
                LoggerHelper.Debug("录制回调：code:" + code + "filePath:" + filePath);
                // The polling timer started below is stopped on every outcome, success or failure.
                VolumeTimerStop();

                if (this == null) { //如果建议取消了录制语音回来语音对象是空的#22205
                    return;
                }

                if (code == QAVError.OK)
                {
                    LoggerHelper.Debug("录制完成:" + filePath);
                    this.recFilePath = filePath;
                    // The duration is read from the finished file.
                    this.recordTime = (uint)ITMGContext.GetInstance().GetPttCtrl().GetVoiceFileDuration(filePath);

                    if (!this.isCancel) {
                        if (!this.isStopRecordAndParse)
                        {
                            // UploadRecord on the GME branch uploads recFilePath, which was just
                            // set to this same filePath.
                            UploadRecord(filePath);
                        }
                        else
                        {
                            UploadRecordAndParse(filePath);
                        }
                    }
                }
                else
                {
                    this.isRecording = false;
                    // On failure, the log message depends first on whether a GME voice room is
                    // entered, then on code 4103, which is logged as a take that was too short.
                    if (ITMGContext.GetInstance().IsRoomEntered())
                    {
                        LoggerHelper.Warning("当前正在通话中, 无法录制语音");
                    }
                    else if (code == 4103)
                    {
                        LoggerHelper.Warning("录制时长太短");
                    }else { 
                        LoggerHelper.Warning("录制失败:" + Convert.ToString(code));
                    }
                }

            });
            // GME has no volume notification, so a repeating timer polls the recording level
            // instead. It starts before the recording, so a start that fails at once stops it.
            VolumeTimerStart();
            impl.start();
		}
	}
	
	//停止录音
	public void StopRecord(params object[] arg) {
		
		if(this.isEditor || !this.isUseAudioRec) {
			return;
		}

        LoggerHelper.Debug("StopRecord");
		if(!InitConfig.Instance.NoYunVa()) {
            // The stop callback uploads only if the take was not cancelled. CancelRecord sets
            // isCancel before calling here, so the same stop request discards the upload.
            this.isRecording = false;
			YunVaImSDK.instance.RecordStopRequest((data1) => {
				if(this.isCancel == false) {
					string filePath = data1.strfilepath;
                    this.savePath = filePath;
                    this.recordTime = data1.time;
                    UploadRecord(this.savePath);
				}
			});
		} else if (this.isUseGME)
        {
            this.isRecording = false;
            // Clearing the flag before StopRecording makes the pending GME callback choose a plain
            // upload.
            this.isStopRecordAndParse = false;
            ITMGContext.GetInstance().GetPttCtrl().StopRecording(); 
        }
	}


    //停止录音并且解析
    public void StopRecordAndParse(params object[] arg)
    {
        if (this.isEditor || !this.isUseAudioRec)
        {
            return;
        }

        if (!InitConfig.Instance.NoYunVa())
        {
            this.isRecording = false;
            // Works like StopRecord, except the finished file goes to UploadRecordAndParse, whose
            // result arrives as parse_sound_return_url.
            YunVaImSDK.instance.RecordStopRequest((data1) =>
            {
                if (this.isCancel == false)
                {
                    string filePath = data1.strfilepath;
                    this.savePath = filePath;
                    this.recordTime = data1.time;
                    UploadRecordAndParse(this.savePath);
                }
            });
        }
        else if (this.isUseGME)
        {
            LoggerHelper.Debug("StopRecordAndParse");
            this.isRecording = false;
            // Set before StopRecording so the pending GME callback sends the file to
            // UploadRecordAndParse.
            this.isStopRecordAndParse = true;
            ITMGContext.GetInstance().GetPttCtrl().StopRecording();
        }
    }

    //取消录音
    public void CancelRecord(params object[] arg)
    {
        // isCancel must be set before StopRecord so both SDK callbacks see it and skip the upload.
        // On GME the recording is still stopped, and the callback still stops the volume timer.
        this.isCancel = true;
        StopRecord();
    }

    //停止录音并解析
    public void StopAndParse(params object[] arg) {
        // Handles only the Yunva branch; when NoYunVa() is true it does nothing. The stop callback
        // does not test isCancel. It transcribes the local file without uploading it and reports
        // through parse_sound_success or parse_sound_fail.
        if (this.isEditor || !this.isUseAudioRec) {
            return;
        }

        if (!InitConfig.Instance.NoYunVa())
        {
            this.isRecording = false;
            this.isParsing = false;
            YunVaImSDK.instance.RecordStopRequest((data1) =>
            {
                    string filePath = data1.strfilepath;
                    this.savePath = filePath;
                    this.recordTime = data1.time;
                    ParseRecord(this.savePath);
            });
        }
    }

    //解析录音成文字
    public void ParseRecord(string path) {
        if (this.isEditor || !this.isUseAudioRec) {
            return;
        }

        if (!InitConfig.Instance.NoYunVa()) {
            // Each Yunva request is tagged with a transaction id taken from the current file time,
            // converted to a string.
            string tranId = System.DateTime.Now.ToFileTime().ToString();
            YunVaImSDK.instance.SpeechStartRequest(path, tranId, (data3) =>
            {
                if (data3.result == 0)
                {
                    EventDispatcher.DispatchEvent("parse_sound_success", new object[] {data3.text });
                }
                else
                {
                    EventDispatcher.DispatchEvent("parse_sound_fail", new object[] {data3.msg });
                    LoggerHelper.Warning("识别失败，原因:" + data3.msg);
                }
            });
        }
    }

    //解析录音成文字并返回url
    public void ParseRecordReturnUrl(string path)
    {
        // Sends parse_sound_return_url with the text, the download reference and recordTime. On
        // Yunva, path is a local file and downLoadUrl must already hold the upload URL. On GME no
        // transcription happens: the text is empty and path, the file id, is sent as the
        // reference.
        if (this.isEditor || !this.isUseAudioRec) {
            return;
        }

        if (!InitConfig.Instance.NoYunVa()) {
            string tranId = System.DateTime.Now.ToFileTime().ToString();
            YunVaImSDK.instance.SpeechStartRequest(path, tranId, (data3) =>
            {
                if (data3.result == 0)
                {
                    // A trailing comma is stripped first, so "hello," becomes "hello".
                    string text = CorrectText(data3.text);
                    EventDispatcher.DispatchEvent("parse_sound_return_url", new object[] {text, downLoadUrl, this.recordTime });
                }
                else
                {
                    // Success and failure send the same event, and listeners tell them apart by
                    // the empty text.
                    EventDispatcher.DispatchEvent("parse_sound_return_url", new object[] { string.Empty, downLoadUrl, this.recordTime });
                    LoggerHelper.Warning("识别失败，原因:" + data3.msg);
                }
            });
        }
        else if (this.isUseGME)
        {
            LoggerHelper.Debug("语音识别转换取消");
            EventDispatcher.DispatchEvent("parse_sound_return_url", new object[] { string.Empty, path, this.recordTime });
        }
    }

    //把语音返回的文字结尾的特出符号替换
    private string CorrectText(string str) {
        // Removes at most one trailing ASCII comma, then at most one trailing full-width comma, in
        // that order. "好，," loses both commas, but "好,，" loses only the full-width one.
        int index = str.LastIndexOf(",");
        if (index >= 0 && index == str.Length - 1)
        {
            str = str.Substring(0, index);
        }

        index = str.LastIndexOf("，");
        if (index >= 0 && index == str.Length - 1)
        {
            str = str.Substring(0, index) ;
        }

        return str;
    }

    //上传语音文件
    public void UploadRecord(string path) {
        // Yunva uploads path and reports record_upload_success with the file URL and recordTime.
        // GME uploads recFilePath instead, and on success also runs ParseRecordReturnUrl with the
        // file id, so GME listeners receive parse_sound_return_url even after a plain upload.
        if (this.isEditor || !this.isUseAudioRec) {
            return;
        }

        if (!InitConfig.Instance.NoYunVa()) {
            string tranId = System.DateTime.Now.ToFileTime().ToString();
            YunVaImSDK.instance.UploadFileRequest(path, tranId, (data1) =>
            {
                if (data1.result == 0)
                {
                    this.downLoadUrl = data1.fileurl;
                    EventDispatcher.DispatchEvent("record_upload_success", new object[] { downLoadUrl, this.recordTime });
                }
                else
                {
                    // Failure events carry the SDK message and recordTime. The GME branch puts the
                    // file id in the message slot instead.
                    EventDispatcher.DispatchEvent("record_upload_fail", new object[] { data1.msg, this.recordTime });
                    LoggerHelper.Warning("上传失败:" + data1.msg);
                }
            });
        } else if (this.isUseGME) {
            FileUploadDelegateImpl impl = new FileUploadDelegateImpl((code, filepath, fileid) =>
            {
                if (code == QAVError.OK)
                {
                    LoggerHelper.Debug("上传成功:" + fileid);
                    this.downLoadUrl = fileid;
                    EventDispatcher.DispatchEvent("record_upload_success", new object[] { fileid, this.recordTime });
                    ParseRecordReturnUrl(fileid);
                }
                else { 
                    LoggerHelper.Warning("上传失败" + Convert.ToString(code));
                    EventDispatcher.DispatchEvent("record_upload_fail", new object[] { fileid, this.recordTime });
                }
            });
            impl.start(this.recFilePath);
        }
    }

    //上传语音文件小转文件
    public void UploadRecordAndParse(string path)
    {
        // Unlike UploadRecord, success here sends no record_upload_success; the only success event
        // is parse_sound_return_url. On Yunva the local path is transcribed, and downLoadUrl is
        // stored first so the event can include the URL.
        if (this.isEditor || !this.isUseAudioRec)
        {
            return;
        }

        if (!InitConfig.Instance.NoYunVa())
        {
            string tranId = System.DateTime.Now.ToFileTime().ToString();
            YunVaImSDK.instance.UploadFileRequest(path, tranId, (data1) =>
            {
                if (data1.result == 0)
                {
                    this.downLoadUrl = data1.fileurl;
                    ParseRecordReturnUrl(path);
                }
                else
                {
                    // This failure event carries only the message, without recordTime.
                    EventDispatcher.DispatchEvent("record_upload_fail", new object[] { data1.msg });
                    LoggerHelper.Warning("上传失败:" + data1.msg);
                }
            });
        }else if(this.isUseGME)
        {
            FileUploadDelegateImpl impl = new FileUploadDelegateImpl((code, filepath, fileid) =>
            {
                if (code == QAVError.OK)
                {
                    LoggerHelper.Debug("上传成功:" + fileid);
                    this.downLoadUrl = fileid;
                    ParseRecordReturnUrl(fileid);
                }
                else
                {
                    LoggerHelper.Warning("上传失败" + Convert.ToString(code));
                    EventDispatcher.DispatchEvent("record_upload_fail", new object[] { fileid, this.recordTime });
                }
            });
            impl.start(this.recFilePath);
        }
    }

    //下载远程文件并且播放
    public void DownloadAndPlay(string fileId, string savePath) {
        // Only the GME branch downloads. fileId is the id returned by a GME upload, and a
        // successful download is played through PlaySaved. Failures are only logged.
        if (this.isEditor || !this.isUseAudioRec) {
            return;
        }

        if (this.isUseGME) {
            FileDownloadDelegateImpl impl = new FileDownloadDelegateImpl((code, filepath, fileid) =>
            {
                if (code == QAVError.OK)
                {
                    LoggerHelper.Debug("下载成功:" + filepath);
                    PlaySaved(filepath);
                }
                else { 
                    LoggerHelper.Warning("下载失败" + Convert.ToString(code));
                }
            });
            impl.start(fileId, savePath);
        }

    }

    //播放语音文件
    public void PlayUrl(params object[] arg)
    {
        // arg[0] is a Yunva URL or a GME file id, matching what record_upload_success delivered.
        string url = (string)arg[0];
        if (this.isEditor || !this.isUseAudioRec) {
            return;
        }

        // A new request stops any current playback first.
        if (this.isPlaying) {
            StopPlay();
        }

        if (!InitConfig.Instance.NoYunVa()) {
            string tranId = System.DateTime.Now.ToFileTime().ToString();
            this.isPlaying = true;
            // play_record_complete carries 1 on success and 0 on failure, and isPlaying is cleared
            // in both cases.
            YunVaImSDK.instance.RecordStartPlayRequest(string.Empty, url, tranId, (data2) =>
            {
                if (data2.result == 0)
                {
                    EventDispatcher.DispatchEvent("play_record_complete", new object[] { 1});
                    this.isPlaying = false;
                }
                else
                {
                    EventDispatcher.DispatchEvent("play_record_complete", new object[] { 0 });
                    this.isPlaying = false;
                }
            });
       }else if (this.isUseGME) {
            // Every GME download goes to the same fixed path, gmeVoiceDownload in the voice
            // directory.
            DownloadAndPlay(url, GetVoicePath() + "/gmeVoiceDownload");
        }
    }

    //播放缓冲区语音文件
    public void PlaySaved(string filePath) {
        if (this.isEditor || !this.isUseAudioRec) {
            return;
        }

        if (this.isUseGME) {
            this.isPlaying = true;
            // StopPlay runs before the new player attaches its callback, halting any file that is
            // still playing.
            StopPlay();
            AudioPlayDelegateImpl impl = new AudioPlayDelegateImpl((code, filepath) =>
            {
                // Completion only clears isPlaying and logs. GME playback sends no
                // play_record_complete event.
                this.isPlaying = false;

                if (this == null)
                {//没有此对象
                    return;
                }

                if (code == QAVError.OK)
                {
                    LoggerHelper.Debug("播放完成" + Convert.ToString(code));
                }
                else
                {
                    LoggerHelper.Warning("播放失败" + Convert.ToString(code));
                }
            });

            LoggerHelper.Debug("PlaySaved:" + filePath);
            impl.start(filePath);
        }
    }

    //停止播放
    public void StopPlay(params object[] arg) {
		if(this.isEditor || !this.isUseAudioRec) {
			return;
		}
        // The flag is cleared even when no SDK branch applies.
        this.isPlaying = false;
        if (!InitConfig.Instance.NoYunVa()) {
            YunVaImSDK.instance.RecordStopPlayRequest();
        }else if(this.isUseGME){
            ITMGContext.GetInstance().GetPttCtrl().StopPlayFile();
        }
	}
	
	//录音路径
	public string GetVoicePath() {

        // The path is chosen once and cached. If neither branch applies, an empty string is
        // returned and the next call tries again. Only the GME branch creates the directory.
        if (string.IsNullOrEmpty(rootPath)) {

            if (!InitConfig.Instance.NoYunVa()) {
                this.rootPath = FileUtilNew.GetLocalPath() + "/voice";
            }
            else if (this.isUseGME) {
                rootPath = Application.persistentDataPath + "/voice";
                if (!Directory.Exists(this.rootPath)) {
                    Directory.CreateDirectory(this.rootPath);
                }
            }
        }
        return this.rootPath;
	}

    //录音音量
    public void ImRecordVolume(object data) {
        if (this.isEditor || !this.isUseAudioRec) {
            return;
        }

        if (!InitConfig.Instance.NoYunVa()) {
            ImRecordVolumeNotify vol = data as ImRecordVolumeNotify;
            EventDispatcher.DispatchEvent("on_record_volume", new object[] { vol.v_volume });
            // The level is published as on_record_volume, the same event the GME polling timer
            // sends, and kept in soundVar.
            this.soundVar = vol.v_volume;
        }else if(this.isUseGME){
        }
    }

    #region 计时器
    //启动声音检测计时器
    public void VolumeTimerStart()
    {
        // Registers VolumeTimerRefresh with TimerManager2. VolumeTimerStop removes it through the
        // same delegate.
        sw.util.TimerManager2.AddTimer(0, 200, VolumeTimerRefresh);
    }

    //停止声音检测计时器
    public void VolumeTimerStop()
    {
        sw.util.TimerManager2.DelTimer(VolumeTimerRefresh);
    }

    //定时器刷新
    public void VolumeTimerRefresh() {

       // Reads the current GME recording level and publishes it the same way ImRecordVolume does
       // for Yunva.
       int recordingLevel = ITMGContext.GetInstance().GetPttCtrl().GetRecordingLevel();
        LoggerHelper.Debug("recordingLevel:" + recordingLevel);
        EventDispatcher.DispatchEvent("on_record_volume", new object[] { recordingLevel });

    }
    #endregion

    /// <summary>
    /// Detaches the event handlers but leaves _instance set, so Instance keeps returning this
    /// object.
    /// </summary>
    public void Dispose() {
        RemoveListener();
    }
}

/*************************************录音*****************************************/
//录音
internal class AudioRecordDelegateImpl
{
    /// <summary>
    /// Counter for GME recording file names, shared by all instances and increased on each start,
    /// giving 0.silk, 1.silk and so on. It starts again at 0 in each process.
    /// </summary>
    private static int sUid = 0;

    private QAVRecordFileCompleteCallback mHandler;
    private QAVRecordFileCompleteCallback mInnerHandler;

    /// <summary>
    /// Subscribes a wrapper lambda instead of handler itself so the same delegate instance can be
    /// removed later. OnRecordFileComplete is a shared event, so every wrapper still subscribed
    /// when it fires receives that completion.
    /// </summary>
    public AudioRecordDelegateImpl(QAVRecordFileCompleteCallback handler)
    {
        mHandler = handler;

        mInnerHandler = (code, filePath)=>{
            innerHandlerImpl(code, filePath);
        };
        ITMGContext.GetInstance().GetPttCtrl().OnRecordFileComplete += mInnerHandler;
    }

    public void start()
    {
        // Files are written directly under persistentDataPath, not in the directory returned by
        // GetVoicePath.
        string filePath = Application.persistentDataPath + string.Format("/{0}.silk", sUid++);//只支持silk不支持mp3

        int ret = ITMGContext.GetInstance().GetPttCtrl().StartRecording(filePath);
        if (ret != QAVError.OK)
        {
            // A failed start runs the completion path at once with code -1 and an empty path. The
            // caller's handler still runs and the subscription is removed.
            innerHandlerImpl(-1, string.Empty);
        }
    }

    private void innerHandlerImpl(int code, string filePath)
    {
        if (mHandler != null)
        {
            mHandler(code, filePath);
        }

        // The caller's handler runs before the unsubscribe, so a handler that starts another
        // wrapper does not affect this removal.
        ITMGContext.GetInstance().GetPttCtrl().OnRecordFileComplete -= mInnerHandler;
    }
}

/*************************************播放*****************************************/
//播放
internal class AudioPlayDelegateImpl
{
    private QAVPlayFileCompleteCallback mHandler;
    private QAVPlayFileCompleteCallback mInnerHandler;

    /// <summary>
    /// Uses the same one-shot subscribe, forward and unsubscribe pattern for OnPlayFileComplete.
    /// </summary>
    public AudioPlayDelegateImpl(QAVPlayFileCompleteCallback handler)
    {
        mHandler = handler;

        mInnerHandler = (code, filepath) =>
        {
            innerHandlerImpl(code, filepath);
        };
        ITMGContext.GetInstance().GetPttCtrl().OnPlayFileComplete += mInnerHandler;
    }

    public void start(string filePath)
    {
        ITMGContext.GetInstance().GetPttCtrl().PlayRecordedFile(filePath);
    }

    private void innerHandlerImpl(int code, string filePath)
    {
        if (mHandler != null)
        {
            mHandler(code, filePath);
        }

        ITMGContext.GetInstance().GetPttCtrl().OnPlayFileComplete -= mInnerHandler;
    }
}

/*************************************文件上传下载*****************************************/
//文件上传
internal class FileUploadDelegateImpl
{
    private QAVUploadFileCompleteCallback mHandler;
    private QAVUploadFileCompleteCallback mInnerHandler;

    /// <summary>
    /// One-shot wrapper around OnUploadFileComplete. The file id it reports is what VoiceMgr later
    /// uses as the download reference.
    /// </summary>
    public FileUploadDelegateImpl(QAVUploadFileCompleteCallback handler)
    {
        mHandler = handler;

        mInnerHandler = (code, filepath, fileid) =>
        {
            innerHandlerImpl(code, filepath, fileid);
        };
        ITMGContext.GetInstance().GetPttCtrl().OnUploadFileComplete += mInnerHandler;
    }

    /// <summary>
    /// Uploads whatever path the caller passes; VoiceMgr passes recFilePath.
    /// </summary>
    public void start(string filePath)
    {
        ITMGContext.GetInstance().GetPttCtrl().UploadRecordedFile(filePath);
    }

    private void innerHandlerImpl(int code, string filePath, string fileId)
    {
        if (mHandler != null)
        {
            mHandler(code, filePath, fileId);
        }

        ITMGContext.GetInstance().GetPttCtrl().OnUploadFileComplete -= mInnerHandler;
    }
}

/*************************************文件下载*****************************************/
//文件下载
internal class FileDownloadDelegateImpl
{
    private QAVDownloadFileCompleteCallback mHandler;
    private QAVDownloadFileCompleteCallback mInnerHandler;

    /// <summary>
    /// One-shot wrapper around OnDownloadFileComplete. start takes the file id to fetch and the
    /// local path to write to.
    /// </summary>
    public FileDownloadDelegateImpl(QAVDownloadFileCompleteCallback handler)
    {
        mHandler = handler;

        mInnerHandler = (code, filepath, fileid) =>
        {
            innerHandlerImpl(code, filepath, fileid);
        };
        ITMGContext.GetInstance().GetPttCtrl().OnDownloadFileComplete += mInnerHandler;
    }

    public void start(string fileId, string filePath)
    {
        ITMGContext.GetInstance().GetPttCtrl().DownloadRecordedFile(fileId, filePath);
    }

    private void innerHandlerImpl(int code, string filePath, string fileId)
    {
        if (mHandler != null)
        {
            mHandler(code, filePath, fileId);
        }

        ITMGContext.GetInstance().GetPttCtrl().OnDownloadFileComplete -= mInnerHandler;
    }
}
/*************************************语音转文字*****************************************/
//语音转文字
internal class ConvertTextDelegateImpl
{
    private QAVSpeechToTextCallback mHandler;
    private QAVSpeechToTextCallback mInnerHandler;

    /// <summary>
    /// One-shot wrapper around OnSpeechToTextComplete. start takes a file id and a language.
    /// </summary>
    public ConvertTextDelegateImpl(QAVSpeechToTextCallback handler)
    {
        mHandler = handler;

        mInnerHandler = (code, fileid, result) =>
        {
            innerHandlerImpl(code, fileid, result);
        };
        ITMGContext.GetInstance().GetPttCtrl().OnSpeechToTextComplete += mInnerHandler;
    }

    public void start(string fileId, string language)
    {
        ITMGContext.GetInstance().GetPttCtrl().SpeechToText(fileId, language);
    }

    private void innerHandlerImpl(int code, string fileid, string result)
    {
        if (mHandler != null)
        {
            mHandler(code, fileid, result);
        }

        ITMGContext.GetInstance().GetPttCtrl().OnSpeechToTextComplete -= mInnerHandler;
    }
}
