/*
 * Drives the voice manager only through dispatched event names, against fake microphone, speaker,
 * cloud store and platform objects, on both the YunVa path and the GME path. Each test reads the
 * singleton first so its listeners exist, then sends an init event. A recording is made by setting
 * the text the fake microphone will hear, starting, advancing simulated time, and dispatching a
 * stop or cancel event. Results come back on listened events such as record_upload_success, whose
 * first value is a file URI for YunVa or a stored file name for GME, followed by the duration in
 * ms as a uint.
 */
using System;
using System.Collections.Generic;
using System.IO;
using sw.game;
using TencentMobileGaming;
using UnityEngine;
using VoiceDevice;
using Xunit;

public class VoiceMgrTests : GameTest
{
    /// <summary>
    /// These are the twelve event names the manager listens to. The start and dispose tests expect
    /// exactly one listener on each while it is alive and none after Dispose.
    /// </summary>
    static readonly string[] VoiceEvents =
    {
        "start_record_sound", "stop_record_sound", "stop_record_and_parse", "cancel_record_sound", "play_record_url",
        "stop_play_record", "start_parse_sound", "stop_parse_sound", "cancel_parse_sound", "set.is.use.audio.record",
        "audio.init.yunva", "audio.init.gme",
    };

    /// <summary>
    /// Instance is read before the init event is dispatched, so the manager's listeners are in
    /// place to receive it.
    /// </summary>
    static VoiceMgr YunVa()
    {
        VoiceMgr voice = VoiceMgr.Instance;
        Dispatch("audio.init.yunva");
        return voice;
    }

    /// <summary>
    /// Selects GME through the config flag and IsUseGME before initialising with the app id, key,
    /// user and a number. GmeInitFailure passes app instead of the default id.
    /// </summary>
    static VoiceMgr Gme(string appId = "1400001")
    {
        InitConfig.Instance.noYunVa = true;
        VoiceMgr voice = VoiceMgr.Instance;
        voice.IsUseGME(true);
        Dispatch("audio.init.gme", appId, "key", "user", 1d);
        return voice;
    }

    /// <summary>
    /// heard is the text the fake microphone attaches to the recording, and ms is simulated
    /// recording time, which comes back as the reported duration.
    /// </summary>
    static void Record(string heard, int ms, string stop)
    {
        Microphone.text = heard;
        Dispatch("start_record_sound");
        Wait(ms);
        Dispatch(stop);
    }

    [Fact]
    public void StartRegistersTheListenersAndTheAudioSwitch()
    {
        VoiceMgr voice = VoiceMgr.Instance;
        foreach (string name in VoiceEvents)
        {
            Assert.Equal(1, Registered(name));
        }
        Dispatch("set.is.use.audio.record", true);
        Assert.True(voice.GetIsUseAudioRec(false));
        Dispatch("set.is.use.audio.record", false);
        Assert.False(voice.GetIsUseAudioRec(false));
        Assert.Equal(Application.persistentDataPath + "/voice", voice.GetVoicePath());
    }

    [Fact]
    public void YunVaInit()
    {
        VoiceMgr voice = VoiceMgr.Instance;
        Assert.Contains("语音sdk初始化成功", Log(() => Dispatch("audio.init.yunva")));
        Assert.True(voice.GetIsUseAudioRec(false));
        Assert.True(Directory.Exists(voice.GetVoicePath()));
    }

    [Fact]
    public void GmeInit()
    {
        Assert.Contains("gme init success", Log(() => Gme()));
        Assert.Equal(Application.persistentDataPath + "/voice", VoiceMgr.Instance.GetVoicePath());
    }

    [Fact]
    public void YunVaLoginOnceUntilLogout()
    {
        VoiceMgr voice = YunVa();
        // The uid in the login JSON is the zone followed by the user id, so zone 3 and id 42 give
        // 342.
        DataRepository.Instance.mainPlayerData.mapData.parentfield.name = "Ann";
        DataRepository.Instance.mainPlayerData.mapData.parentfield.zone = 3;
        DataRepository.Instance.mainPlayerData.userData.dwUserID = 42;
        string log = Log(voice.DoLogin);
        Assert.Contains("{\"nickname\":\"Ann\",\"uid\":\"342\"}", log);
        Assert.Contains("语音sdkd登陆成功", log);
        // A second DoLogin before DoLogout must not produce that log line. After logout, login
        // succeeds again.
        Assert.DoesNotContain("语音SDK登陆开始", Log(voice.DoLogin));
        voice.DoLogout();
        Assert.Contains("语音sdkd登陆成功", Log(voice.DoLogin));
    }

    [Fact]
    public void YunVaRecordAndSend()
    {
        YunVa();
        List<object[]> uploaded = Listen("record_upload_success");
        Record("hi", 1000, "stop_record_sound");
        object[] got = Assert.Single(uploaded);
        // The YunVa upload reports a local file URI, and reading it back through the fake
        // microphone proves that the recorded text was saved.
        Assert.Equal("hi", Microphone.Heard(new Uri((string)got[0]).LocalPath));
        Assert.Equal(1000u, got[1]);
    }

    [Fact]
    public void GmeRecordAndSend()
    {
        Gme();
        List<object[]> uploaded = Listen("record_upload_success"), parsed = Listen("parse_sound_return_url");
        Record("hi", 1500, "stop_record_sound");
        object[] got = Assert.Single(uploaded);
        // GME reports a file name inside the fake cloud store's folder. The same upload also
        // raises parse_sound_return_url with empty text, that name and the duration.
        Assert.True(File.Exists(Path.Combine(CloudStore.folder, (string)got[0])));
        Assert.Equal(1500u, got[1]);
        Assert.Equal(new object[] { "", got[0], 1500u }, Assert.Single(parsed));
    }

    [Fact]
    public void WithoutPermissionNothingIsRecorded()
    {
        YunVa();
        // The platform permission call answers false, so starting sends false to the volume UI
        // event and the microphone never starts.
        AndroidJavaObject.SetAnswer("GetPermission", false);
        List<object[]> volumeUi = Listen("show_voloume_ui");
        Dispatch("start_record_sound");
        Assert.Equal(new object[] { false }, Assert.Single(volumeUi));
        Assert.False(Microphone.recording);
    }

    [Fact]
    public void YunVaRecordSendAndParseRemovesTrailingCommas()
    {
        YunVa();
        List<object[]> parsed = Listen("parse_sound_return_url");
        // Both the full-width and the ASCII trailing comma are stripped from the recognised text.
        // An empty recognition gives empty text, not a failure.
        Record("hello，,", 1000, "stop_record_and_parse");
        object[] got = Assert.Single(parsed);
        Assert.Equal("hello", got[0]);
        Assert.StartsWith("file://", (string)got[1]);
        Assert.Equal(1000u, got[2]);
        Record("", 1000, "stop_record_and_parse");
        Assert.Equal("", parsed[1][0]);
    }

    [Fact]
    public void CancelUploadsNothing()
    {
        YunVa();
        List<object[]> uploaded = Listen("record_upload_success"), failed = Listen("record_upload_fail");
        // Cancelling after a full second of recording raises neither upload event and turns the
        // microphone off.
        Record("hi", 1000, "cancel_record_sound");
        Assert.Empty(uploaded);
        Assert.Empty(failed);
        Assert.False(Microphone.recording);
    }

    [Fact]
    public void GmeCancelUploadsNothing()
    {
        Gme();
        List<object[]> uploaded = Listen("record_upload_success");
        Record("hi", 1000, "cancel_parse_sound");
        Assert.Empty(uploaded);
    }

    [Fact]
    public void SpeechToText()
    {
        YunVa();
        List<object[]> parsed = Listen("parse_sound_success"), failed = Listen("parse_sound_fail");
        Microphone.text = "hello";
        // Recognition without an upload returns its text on parse_sound_success. A recording with
        // no text yields parse_sound_fail with no speech.
        Dispatch("start_parse_sound");
        Wait(1000);
        Dispatch("stop_parse_sound");
        Assert.Equal(new object[] { "hello" }, Assert.Single(parsed));
        Record("", 1000, "stop_parse_sound");
        Assert.Equal(new object[] { "no speech" }, Assert.Single(failed));
    }

    [Fact]
    public void YunVaPlayAndStop()
    {
        YunVa();
        List<object[]> uploaded = Listen("record_upload_success"), played = Listen("play_record_complete");
        Record("hi", 1000, "stop_record_sound");
        Dispatch("play_record_url", uploaded[0][0]);
        Assert.Equal("hi", Speaker.playing);
        Dispatch("stop_play_record");
        Assert.Null(Speaker.playing);
        Dispatch("play_record_url", "file:///missing");
        // Two completions are expected, 1 then 0, with the 0 following the request for a file that
        // does not exist.
        Assert.Equal(new[] { new object[] { 1 }, new object[] { 0 } }, played);
    }

    [Fact]
    public void GmeDownloadsThenPlays()
    {
        Gme();
        List<object[]> uploaded = Listen("record_upload_success");
        Record("hi", 1000, "stop_record_sound");
        Dispatch("play_record_url", uploaded[0][0]);
        Assert.Equal("hi", Speaker.playing);
        // GME playback first downloads the file into gmeVoiceDownload under the voice folder.
        Assert.True(File.Exists(VoiceMgr.Instance.GetVoicePath() + "/gmeVoiceDownload"));
        Dispatch("stop_play_record");
        Assert.Null(Speaker.playing);
    }

    [Fact]
    public void YunVaVolumeNotification()
    {
        YunVa();
        Microphone.level = 40;
        List<object[]> volume = Listen("on_record_volume");
        Dispatch("start_record_sound");
        // YunVa reports the level once, when recording starts.
        Assert.Equal(new object[] { 40 }, Assert.Single(volume));
        Dispatch("cancel_record_sound");
    }

    [Fact]
    public void GmeVolumeIsPolledEvery200msWhileRecording()
    {
        Gme();
        Microphone.level = 30;
        List<object[]> volume = Listen("on_record_volume");
        Dispatch("start_record_sound");
        Wait(400);
        // GME polls every 200 ms, so readings at 0, 200 and 400 ms give three, and none arrive
        // after stop.
        Assert.Equal(new[] { new object[] { 30 }, new object[] { 30 }, new object[] { 30 } }, volume);
        Dispatch("stop_record_sound");
        Wait(400);
        Assert.Equal(3, volume.Count);
    }

    [Fact]
    public void DisposeRemovesItsListeners()
    {
        VoiceMgr.Instance.Dispose();
        foreach (string name in VoiceEvents)
        {
            Assert.Equal(0, Registered(name));
        }
    }

    [Fact]
    public void YunVaFailuresReachTheFailEvents()
    {
        YunVa();
        List<object[]> failed = Listen("record_upload_fail");
        Dispatch("stop_record_sound");
        Dispatch("stop_record_and_parse");
        // Stopping with nothing recorded fails with no file. The plain stop adds a 0 duration,
        // while stop-and-parse sends the message alone.
        Assert.Equal(new[] { new object[] { "no file", 0u }, new object[] { "no file" } }, failed);
    }

    [Fact]
    public void GmeFailures()
    {
        Gme();
        List<object[]> uploaded = Listen("record_upload_success"), failed = Listen("record_upload_fail");
        // A 500 ms recording logs the too-short message and uploads nothing.
        Assert.Contains("录制时长太短", Log(() => Record("hi", 500, "stop_record_sound")));
        Assert.Empty(uploaded);
        Microphone.text = "hi";
        Dispatch("start_record_sound");
        Wait(1000);
        // After an empty buffer is passed to ApplyPTTAuthbuffer, the next upload fails with a null
        // first value and the 1000 ms duration.
        ITMGContext.GetInstance().GetPttCtrl().ApplyPTTAuthbuffer(new byte[0]);
        Dispatch("stop_record_sound");
        Assert.Equal(new object[] { null, 1000u }, Assert.Single(failed));
    }

    [Fact]
    public void GmeInitFailure()
    {
        Assert.Contains("语音Init Failed", Log(() => Gme("app")));
    }
}
