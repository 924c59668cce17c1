/*
 * Plays one local file into a window by driving a Media Foundation media session through a State
 * machine. OpenURL closes any previous session and creates a new one whose events arrive
 * asynchronously in Invoke. It then builds a topology with one source-to-renderer branch per
 * selected stream and hands it to the session. Invoke re-arms BeginGetEvent after each event
 * except MESessionClosed, which releases the wait in CloseSession, and raises PlayerEvent unless
 * the player is closing. HandleEvent sends events by type to the On handlers, which fetch the
 * clock, rate and video controls once the topology is Ready and move the state. Play, Pause,
 * Position and the video methods act on these shared fields according to the current State.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using MediaFoundation;
using MediaFoundation.EVR;
using MediaFoundation.Misc;

namespace Taldanor
{
    /// <summary>PlayerEvent,StateChangedイベント用のパラメータクラス</summary>
    internal class MediaEventArgs : EventArgs
    {
        private IMFMediaEvent mediaEvent;
        /// <summary>
        /// Each constructor fills only one field. Args built from an event carry the default
        /// State.Closed, since Closed is 0, and args built from a State carry a null event.
        /// </summary>
        private MediaPlayer.State playerState;

        /// <summary>IMFMediaEventを取得します。</summary>
        public IMFMediaEvent MediaEvent
        {
            get { return mediaEvent; }
        }

        /// <summary>MediaPlayer.StateのStateを返します。</summary>
        public MediaPlayer.State PlayerState
        {
            get { return playerState; }
        }

        /// <summary>MediaEventArgsのデフォルトコンストラクタです。</summary>
        private MediaEventArgs() { }

        /// <summary>引数にIMFMediaEventを指定してMediaEventArgsのインスタンスを生成します。</summary>
        /// <param name="mediaEvent">IMFMediaEventオブジェクト</param>
        public MediaEventArgs(IMFMediaEvent mediaEvent)
        {
            this.mediaEvent = mediaEvent;
        }

        /// <summary>引数にMediaPlayer.Stateを指定してMediaEventArgsのインスタンスを生成します。</summary>
        /// <param name="playerState">MediaPlayer.State オブジェクト</param>
        public MediaEventArgs(MediaPlayer.State playerState)
        {
            this.playerState = playerState;
        }
    }

    /// <summary> MF の IMFMediaSession プレーヤ。 </summary>
    internal class MediaPlayer : COMBase, IMFAsyncCallback, IDisposable
    {
        /// <summary>メディアプレーヤの動作状態定義</summary>
        public enum State
        {
            /// <summary>
            /// Closed is 0, so it is both the initial playerState and the default of any unset
            /// State field.
            /// </summary>
            Closed = 0,
            Ready,
            OpenPending,
            Started,
            Paused,
            Ended,
            Seeking,
            Closing
        }

        private bool disposed;
        private const int MF_SDK_VERSION = 0x0002;
        private const int MF_API_VERSION = 0x0070;
        /// <summary>
        /// Same packing as in MediaFile, 0x00020070. Initialize starts Media Foundation with it,
        /// and Dispose balances that call with MFShutdown.
        /// </summary>
        private const int MF_VERSION = (MF_SDK_VERSION << 16 | MF_API_VERSION);

        /// <summary>PlayerEventイベント。</summary>
        public event EventHandler<MediaEventArgs> PlayerEvent;

        /// <summary>StateChangedイベント。</summary>
        public event EventHandler<MediaEventArgs> StateChanged;

        /// <summary>
        /// Rate that Play restores before starting. currentRate also starts at this value.
        /// </summary>
        private float defaultRate = 1f;          // 再生速度

        private IMFMediaSession mediaSession;
        private IMFMediaSource mediaSource;
        private IMFPresentationClock clock;
        private IMFRateControl rateControl;
        private IMFVideoDisplayControl videoDisplayControl;
        private IntPtr wndVideo = IntPtr.Zero;   // ビデオレンダリング用ウィンドウハンドル
        private TimeSpan duration;               // プレーヤが再生するコンテンツの再生時間
        /// <summary>
        /// Last rate reported through MESessionRateChanged. When it is 0, OnSessionStarted pauses
        /// again instead of entering Started, and OnSessionTopologyStatus applies it to each new
        /// topology.
        /// </summary>
        private float currentRate;
        private State playerState;
        /// <summary>
        /// Set by Invoke when MESessionClosed arrives. CloseSession waits on it after asking the
        /// session to close.
        /// </summary>
        private AutoResetEvent closeEvent;       // Close()呼び出し時のイベントを受取るのに使用

        // 早送り中の場合、Seek後に次ポジションから再生再開するためにここへポジションを格納する
        // （OnSessionEndイベント内では早送りからの再開はできなかった）
        private TimeSpan? requestPosition = null;

        // Dispose処理用のクリティカルセクション
        private readonly object critsec = new object();

        /// <summary>ウィンドウハンドルなどを指定して MediaPlayer オブジェクトを作成します。</summary>
        /// <param name="wndVideo">ビデオウィンドウのハンドル</param>
        private MediaPlayer(IntPtr wndVideo)
        {
            this.wndVideo = wndVideo;
            // Because currentRate starts at 1, the first topology runs at normal speed when
            // OnSessionTopologyStatus applies the rate.
            this.currentRate = defaultRate;
        }

        /// <summary>コンテンツの再生時間を取得します。 TimeSpan.MinValue となる場合は、コンテンツの再生時間は不明です。</summary>
        #region public TimeSpan Duration
        public TimeSpan Duration
        {
            // Filled by OpenURL from MF_PD_DURATION, which counts 100-nanosecond units like
            // TimeSpan ticks. For example, 10 seconds is 100,000,000 units.
            get { return this.duration; }
        }
        #endregion

        /// <summary>再生中のコンテンツの再生位置を取得、設定します。</summary>
        #region public TimeSpan Position
        public TimeSpan Position
        {
            get {
                // With no clock the getter returns TimeSpan.Zero instead of throwing.
                long t = 0;
                lock (this.critsec) {
                    // There is no clock until the topology is ready, and none after closing.
                    if (this.clock != null) {
                        // Clock time is in 100-nanosecond units, the same as TimeSpan ticks, so
                        // 15,000,000 becomes 1.5 seconds.
                        MFError.ThrowExceptionForHR(this.clock.GetTime(out t));
                    }
                }

                return TimeSpan.FromTicks(t);
            }
            set {
                lock (this.critsec) {
                    // While a seek is still in progress the new target is only stored.
                    // OnSessionStarted issues it when the current seek completes, so rapid seeks
                    // collapse into the latest value.
                    if (this.playerState == State.Seeking) {
                        this.requestPosition = value;
                    } else {
                        // In Closed state a new position is ignored. Any other state, including
                        // Paused and Ended, starts the session at the requested time.
                        if (this.playerState != State.Closed) {
                            // Create the PropVariant.
                            using (PropVariant var = new PropVariant(value.Ticks)) {
                                MFError.ThrowExceptionForHR(
                                    this.mediaSession.Start(Guid.Empty, var)
                                    );
                            }

                            // The state stays Seeking until MESessionStarted reaches
                            // OnSessionStarted.
                            this.SetPlayerState(State.Seeking);
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>MediaPlayer.Stateの設定をし、StateChangedイベントを呼び出します。</summary>
        #region private void SetPlayerState(State state)
        private void SetPlayerState(State state)
        {
            // StateChanged is raised only on a real change, synchronously on whichever thread
            // calls this, including the thread that calls HandleEvent.
            if (this.playerState != state) {
                // (現在の値と引数の値が異なれば、)
                this.playerState = state;

                if (StateChanged != null) // StateChangedイベントが発生してれば
                    StateChanged(this, new MediaEventArgs(this.playerState)); // StateChangedイベントの呼び出す
            }
        }
        #endregion


        #region private static HResult MediaEventArgs GetEventObject<Q>(IMFMediaEvent mediaEvent, out Q eventObject)
        /// <summary>
        /// Returns the event value as Q when it is a COM object that implements Q. A failed
        /// GetValue is returned unchanged, a value that is not an object gives MF_E_INVALIDTYPE,
        /// and an object of another type gives E_NOINTERFACE. In each failure case eventObject
        /// stays at its default.
        /// </summary>
        private static HResult GetEventObject<Q>(IMFMediaEvent mediaEvent, out Q eventObject)
        {
            eventObject = default(Q);

            HResult hr = HResult.S_OK;
            using (PropVariant var = new PropVariant()) {
                hr = mediaEvent.GetValue(var);
                if (COMBase.Succeeded(hr)) {
                    if (var.GetVariantType() == ConstPropVariant.VariantType.Unknown) {
                        if (var.GetIUnknown() is Q) {
                            eventObject = (Q)var.GetIUnknown();
                            hr = HResult.S_OK;
                        } else {
                            hr = HResult.E_NOINTERFACE;
                        }
                    } else {
                        hr = HResult.MF_E_INVALIDTYPE;
                    }
                }
            }

            return hr;
        }
        #endregion

        /// <summary>ビデオウィンドウのハンドルを引数に指定してmediaPlayerインスタンスを作成します。</summary>
        #region public static MediaPlayer CreateInstance(IntPtr wndVideo)
        /// <summary>MediaPlayer オブジェクトを作成します。</summary>
        /// <param name="wndVideo">セッションに再生するビデオ表示を持たせるウィンドウ ハンドルを指定します。</param>
        /// <returns>MediaPlayer オブジェクト、エラーの場合は null 。</returns>
        public static MediaPlayer CreateInstance(IntPtr wndVideo)
        {
            MediaPlayer mpCtrl = new MediaPlayer(wndVideo);

            if (mpCtrl == null) {
                throw new MFException(HResult.E_OUTOFMEMORY);
            }

            // Initialize starts Media Foundation and creates closeEvent. On failure the partly
            // built player is disposed before the MFException is thrown, so a caller never
            // receives an uninitialized instance.
            HResult hr = mpCtrl.Initialize();
            if (COMBase.Failed(hr)) {
                mpCtrl.Dispose();
                mpCtrl = null;
                throw new MFException(hr);
            }
            return mpCtrl;
        }
        #endregion

        /// <summary>MediaPlayerクラスのデストラクタです。</summary>
        #region ~MediaPlayer()
        ~MediaPlayer()
        {
            // Finalization runs the same teardown as Dispose, including CloseSession.
            this.Dispose(false);
        }
        #endregion


        #region public void Dispose()
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>このクラスで使用されるリソースを解放します。</summary>
        /// <param name="disposing">true:マネージリソース・アンマネージリソースの両方を解放します。false:アンマネージリソースのみが解放されます。</param>
        #region protected virtual void Dispose(bool disposing)
        protected virtual void Dispose(bool disposing)
        {
            // Both disposing values do the same work. The session is closed first, because
            // CloseSession still waits on closeEvent, then MFShutdown balances Initialize, and
            // only then is the wait handle freed.
            if (!this.disposed) {
                this.CloseSession();
                MFExtern.MFShutdown();

                if (closeEvent != null) {
                    closeEvent.Close();
                    closeEvent = null;
                }
                disposed = true;
            }
        }
        #endregion

        #region private HResult Initialize()
        private HResult Initialize()
        {
            // closeEvent is created only when startup succeeds. CloseSession waits on it whenever
            // a session exists.
            HResult hr = MFExtern.MFStartup(MF_VERSION, MFStartup.Full);
            if (COMBase.Succeeded(hr)) {
                this.closeEvent = new AutoResetEvent(false);
            }
            return hr;
        }
        #endregion

        /// <summary>
        /// 既存のセッションシャットダウン→メディアソース/プレゼンテーションの作成→トポロジの作成→セッションに新規トポロジを再作成 をし
        /// 引数のコンテンツの再生時間をdurationフィールドに格納してPlayerState.OpenPendingをステートに格納する
        /// </summary>
        #region public void OpenURL(string sourceURL)
        /// <summary>コンテンツを MediaPlayer オブジェクトにロードします。</summary>
        /// <param name="sourceURL">コンテンツの URI を含む文字列を指定します。</param>
        public void OpenURL(string sourceURL)
        {
            // Only paths that File.Exists accepts get through, so network and other non-file URLs
            // are rejected with FileNotFoundException.
            if (!File.Exists(sourceURL)) {
                throw new FileNotFoundException("file not found", sourceURL);
            }

            IMFPresentationDescriptor			presentationDesc = null;
            IMFTopology							topology = null;

            // CreateSession shuts down any previous session and source, then starts the event loop
            // on a new session, which must exist before SetTopology below.
            try {
                ////セッションシャットダウン
                MFError.ThrowExceptionForHR(
                    this.CreateSession()
                    );

                // メディア ソースを作成
                MFError.ThrowExceptionForHR(MediaFile.CreateMediaSource(sourceURL, out this.mediaSource));

                // メディア ソースを要求するための組織構造を含む
                // IMFPresentationDescriptor を返します。
                MFError.ThrowExceptionForHR(this.mediaSource.CreatePresentationDescriptor(out presentationDesc));


                // メディアセッション用のトポロジを作成
                MFError.ThrowExceptionForHR(
                    CreatePlaybackTopology(
                    mediaSource,
                    presentationDesc,
                    wndVideo,
                    out topology
                    )
                    );

                // メディアセッションにトポロジを設定
                MFError.ThrowExceptionForHR(
                    this.mediaSession.SetTopology(
                    MFSessionSetTopologyFlags.None,
                    topology
                    )
                    );

                //コンテンツの再生時間取得
                long ll;
                MFError.ThrowExceptionForHR(
                    presentationDesc.GetUINT64(MFAttributesClsid.MF_PD_DURATION, out ll)
                    );
                // Duration is in 100-nanosecond units, so 600,000,000 becomes one minute.
                this.duration = TimeSpan.FromTicks(ll);

                // SetTopology returns before the session has resolved the topology. OpenPending
                // lasts until MESessionTopologyStatus reports Ready and OnSessionTopologyStatus
                // fetches the clock and controls.
                this.SetPlayerState(State.OpenPending);
            } finally {
                // The source stays in the mediaSource field, but the descriptor and topology are
                // locals and are released here whether or not a step threw. After a throw, the new
                // session and source remain in their fields until the next CloseSession.
                COMBase.SafeRelease(presentationDesc);
                COMBase.SafeRelease(topology);
            }
        }
        #endregion

        #region public void Close()
        public void Close()
        {
            // Unlike the private CloseSession, a failure here is thrown as an exception.
            MFError.ThrowExceptionForHR(this.CloseSession());
        }
        #endregion

        /// <summary>既存のセッションを閉じ、新しいセッション作成する</summary>
        /// <returns>処理成功ならHResult.S_OK</returns>
        #region private HResult CreateSession()
        private HResult CreateSession()
        {
            ///再生中の既存のセッションがあれば閉じる
            HResult hr = this.CloseSession();
            // A new session is created only if closing the old one reported success. Even on
            // failure, the old fields have been released and the state is Closed.
            if (!COMBase.Failed(hr)) {
                // トポロジを再生する際に使用するセッションを作成
                hr = MFExtern.MFCreateMediaSession(null, out this.mediaSession);
                if (!COMBase.Failed(hr)) {
                    // Starts the event loop: Invoke receives the next event and re-arms the
                    // request.
                    hr = this.mediaSession.BeginGetEvent(this, null);
                    if (!COMBase.Failed(hr)) {
                        // Ready means a session exists but no topology has been set on it.
                        SetPlayerState(State.Ready);
                    }
                }
            }
            return hr;
        }
        #endregion

        /// <summary>つくられたセッションをシャットダウン、メディアソースをシャットダウン……をして、再生クラス変数すべてnullにする</summary>
        #region private HResult CloseSession()
        private HResult CloseSession()
        {
            HResult hr = HResult.S_OK;

            // Released first, so HasVideo becomes false before the session is torn down.
            COMBase.SafeRelease(this.videoDisplayControl);
            this.videoDisplayControl = null;
            if (this.mediaSession != null) {
                // While Closing, Invoke still receives events but does not raise PlayerEvent for
                // them.
                SetPlayerState(State.Closing);

                // 保留中のイベントの後、セッションに Close を要求
                hr = this.mediaSession.Close();
                // A failed Close skips both shutdowns and goes straight to releasing the fields.
                if (COMBase.Failed(hr)) {
                    goto done;
                }

                // PlayerクラスによるクローズイベントレシーブのコードがGet_MediaEventがないと
                // 動かないので、イベントを受けたぞ待ち受け
                closeEvent.WaitOne(1000, true);
            }

            // The wait above returns after at most one second whether or not MESessionClosed
            // arrived. The source is shut down next and then the session, and a failed source
            // shutdown skips the session shutdown.
            if (this.mediaSource != null) {
                hr = this.mediaSource.Shutdown();
                if (COMBase.Failed(hr)) {
                    goto done;
                }
            }

            if (this.mediaSession != null) {
                // Shutdown command は async です... 実際にシャットダウンする
                hr = this.mediaSession.Shutdown();
            }

            // All branches end here. Each session field is released and nulled, and the state ends
            // at Closed even when the returned HResult is a failure.
            done:
            COMBase.SafeRelease(this.mediaSource);
            this.mediaSource = null;

            COMBase.SafeRelease(this.mediaSession);
            this.mediaSession = null;

            COMBase.SafeRelease(this.clock);
            this.clock = null;

            COMBase.SafeRelease(this.rateControl);
            this.rateControl = null;

            SetPlayerState(State.Closed);
            return hr;
        }
        #endregion

        #region public void Play()
        public void Play()
        {
            // mediaSource is set by OpenURL and cleared by CloseSession. Without it Play does
            // nothing.
            if (this.mediaSource == null) {
                return;
            }

            // OnSessionPaused drops the rate to 0, and OnSessionStarted pauses again while the
            // reported rate is 0. Restoring the normal rate here keeps a resumed start from
            // falling straight back into pause.
            if (this.rateControl != null) {
                // Cannot wind backwards - dodging GRAPHSTM.DLL's E_UNSUPPORTED_REVERSE_RATE
                MFError.ThrowExceptionForHR(
                    this.rateControl.SetRate(false, defaultRate)
                    );
            }

            // 一時停止状態か終了状態で再生する事ができる
            switch (playerState) {
                // The state becomes Started only later, when MESessionStarted reaches
                // OnSessionStarted.
                case State.Paused:
                    // 現在地で再生再開する(0秒指定だとエラーになってしまう)
                    using (PropVariant varStart = new PropVariant()) {
                        MFError.ThrowExceptionForHR(
                            this.mediaSession.Start(Guid.Empty, varStart)
                            );
                    }
                    break;
                // After the end of presentation, playback restarts from position 0.
                case State.Ended:
                    // セッション戻す
                    using (PropVariant varStart = new PropVariant(0L)) {
                        MFError.ThrowExceptionForHR(
                            this.mediaSession.Start(Guid.Empty, varStart)
                            );
                    }

                    break;
                // Any other state, such as Started, Seeking or OpenPending, is left as it is.
                default:
                    break;
            }
        }
        #endregion

        #region public void Pause()
        public void Pause()
        {
            if (this.mediaSource == null) {
                return;
            }

            // 再生中の場合のみ停止可とする
            switch (this.playerState) {
                // The state changes to Paused only later, when MESessionPaused reaches
                // OnSessionPaused.
                case State.Started:
                    MFError.ThrowExceptionForHR(this.mediaSession.Pause());
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region public void Repaint()
        public void Repaint()
        {
            // HasVideo is false for audio-only content and until the topology is Ready, and in
            // those cases the call is skipped without error.
            if (HasVideo()) {
                //ビデオ再描画する
                MFError.ThrowExceptionForHR(
                    this.videoDisplayControl.RepaintVideo()
                    );
            }
        }
        #endregion

        #region public void ResizeVideo(Size sz)
        public void ResizeVideo(Size size)
        {
            if (HasVideo()) {
                // The video fills a rectangle of the given size anchored at the window's top-left
                // corner. No source rectangle is passed.
                MFRect rcDest = new MFRect(0, 0, size.Width, size.Height);
                MFError.ThrowExceptionForHR(
                    this.videoDisplayControl.SetVideoPosition(null, rcDest)
                    );
            }
        }
        #endregion

        #region public bool HasVideo()
        /// <summary>
        /// videoDisplayControl is set only in OnSessionTopologyStatus, when the session offers the
        /// video render service, and is cleared by CloseSession.
        /// </summary>
        public bool HasVideo()
        {
            // VideoDisplayControlを取得していることでビデオがあるかどうかの判断
            return this.videoDisplayControl != null;
        }
        #endregion

        #region IMFAsyncCallback members
        HResult IMFAsyncCallback.GetParameters(out MFASync flags, out MFAsyncCallbackQueue queue)
        {
            // Invoke is queued on the standard Media Foundation work queue, and the flag marks the
            // callback as fast to process.
            flags = MFASync.FastIOProcessingCallback;
            queue = MFAsyncCallbackQueue.Standard;
            return HResult.S_OK;
        }

        /// <summary>
        /// Each call completes one BeginGetEvent request and, unless the event is MESessionClosed,
        /// issues the next one. The loop therefore runs until the session closes or re-arming
        /// fails.
        /// </summary>
        HResult IMFAsyncCallback.Invoke(IMFAsyncResult asyncResult)
        {
            MediaEventType meType = MediaEventType.MEUnknown;
            IMFMediaEvent pEvent = null;

            HResult hr = HResult.S_OK;
            hr = mediaSession.EndGetEvent(asyncResult, out pEvent);

            // Session closed ならクローズイベント発行、そうでないなら持続的にIMFMediaSession.BeginGetEventさせる
            if (COMBase.Succeeded(hr)) {
                hr = pEvent.GetType(out meType);
                if (COMBase.Succeeded(hr)) {
                    if (meType == MediaEventType.MESessionClosed) {
                        // MESessionClosed ends the loop: no further BeginGetEvent is issued, and
                        // the wait in CloseSession is released.
                        closeEvent.Set();
                    } else {
                        hr = mediaSession.BeginGetEvent(this, null);
                        if (COMBase.Failed(hr)) {
                            goto done;
                        }
                    }

                    // Events are raised on this callback thread. On success the event object is
                    // passed to the handlers and not released here.
                    if (this.playerState != State.Closing) {
                        if (PlayerEvent != null) // PlayerEventイベントが存在し
                            PlayerEvent(this, new MediaEventArgs(pEvent)); // 呼び出しを受け取るインスタンスなどをPlayerEvent型delegateに設定
                    }
                }
            }
            done:
            if (COMBase.Failed(hr)) {
                COMBase.SafeRelease(pEvent);
            }

            // S_OK is returned even when the event could not be read or the loop could not be
            // re-armed. The event is released only on those failures.
            return HResult.S_OK;
        }
        #endregion

        /// <summary>イベント種類(meType)によって処理わけ →トポロジなどつくる、セッション開始、セッション一時停止、エンド・オブ・プレゼンテーション……</summary>
        #region public void HandleEvent(IMFMediaEvent mediaEvent)
        public void HandleEvent(IMFMediaEvent mediaEvent)
        {
            if (mediaEvent == null) {
                throw new MFException(HResult.E_POINTER);
            }

            HResult result = HResult.S_OK;

            // This reads the outcome the event itself reports, which is separate from whether the
            // read succeeded.
            MFError.ThrowExceptionForHR(mediaEvent.GetStatus(out result));

            // Events carrying MF_E_TOPO_CODEC_NOT_FOUND are skipped without being dispatched; any
            // other failed status is thrown.
            if (result != HResult.MF_E_TOPO_CODEC_NOT_FOUND) {
                MFError.ThrowExceptionForHR(result);
                MediaEventType meType = MediaEventType.MEUnknown;
                MFError.ThrowExceptionForHR(mediaEvent.GetType(out meType));

                // (*メモ)いくつかのケースは処理なし

                switch (meType) {
                    // These event types are accepted without any state change.
                    case MediaEventType.MESessionStopped: // bypassed
                    case MediaEventType.MESessionClosed: // bypassed
                    case MediaEventType.MESessionEnded: // bypassed
                    case MediaEventType.MESessionScrubSampleComplete: // bypassed
                    case MediaEventType.MESessionCapabilitiesChanged: // bypassed
                    case MediaEventType.MESessionNotifyPresentationTime: // bypassed
                        break;

                    // Only the Ready status leads to work, and at that point the clock and
                    // controls become available.
                    case MediaEventType.MESessionTopologyStatus:
                        MFError.ThrowExceptionForHR(this.OnSessionTopologyStatus(mediaEvent));
                        break;

                    // End of presentation moves the state to Ended, from which Play restarts at 0.
                    case MediaEventType.MEEndOfPresentation:
                        MFError.ThrowExceptionForHR(this.OnEndOfPresentation(mediaEvent));
                        break;

                    case MediaEventType.MENewPresentation:
                        MFError.ThrowExceptionForHR(this.OnNewPresentation(mediaEvent));
                        break;

                    case MediaEventType.MESessionStarted:
                        MFError.ThrowExceptionForHR(this.OnSessionStarted(mediaEvent));
                        break;

                    case MediaEventType.MESessionPaused:
                        MFError.ThrowExceptionForHR(this.OnSessionPaused(mediaEvent));
                        break;

                    // Rate changes update currentRate, which OnSessionStarted and OnSessionPaused
                    // check.
                    case MediaEventType.MESessionRateChanged:
                        MFError.ThrowExceptionForHR(OnSessionRateChanged(mediaEvent));
                        break;

                    default:
                        break;
                }
            }
        }
        #endregion

        #region private HResult OnSessionTopologyStatus(IMFMediaEvent mediaEvent)
        private HResult OnSessionTopologyStatus(IMFMediaEvent mediaEvent)
        {
            IMFClock objClock = null;
            object objSessionRate = null;
            object objSessionRateCtrl = null;
            object objVideoDisplayCtrl = null;

            int status;
            HResult hr = mediaEvent.GetUINT32(MFAttributesClsid.MF_EVENT_TOPOLOGY_STATUS, out status);
            // Only the Ready status does any work. Other statuses return without changing
            // anything.
            if (COMBase.Succeeded(hr) && ((MFTopoStatus)status == MFTopoStatus.Ready)) {
                // Any clock from an earlier topology is dropped before the new one is fetched.
                COMBase.SafeRelease(this.clock);
                this.clock = null;

                hr = this.mediaSession.GetClock(out objClock);
                if (!COMBase.Failed(hr)) {
                    this.clock = objClock as IMFPresentationClock;
                    if (this.clock == null) {
                        hr = HResult.E_NOINTERFACE;
                    } else {

                        // Rateコントロール取得
                        // audioレンジを通過する際に早送りや巻戻しが確実に行えるか調べる
                        // （rate>0:早送り / rate<0:早戻し）

                        COMBase.SafeRelease(this.rateControl);
                        this.rateControl = null;

                        // Support for rate 0 without thinning is queried first. The rate control
                        // is fetched only if that query succeeds; otherwise rateControl stays null
                        // and both Play and OnSessionPaused skip rate changes.
                        hr = MFExtern.MFGetService(
                            this.mediaSession,
                            MFServices.MF_RATE_CONTROL_SERVICE,
                            typeof(IMFRateSupport).GUID,
                            out objSessionRate
                            );
                        if (!COMBase.Failed(hr)) {
                            IMFRateSupport rateSupport = objSessionRate as IMFRateSupport;
                            // A jump from here, or from the rate control cast below, skips the
                            // video lookup and returns E_NOINTERFACE.
                            if (rateSupport == null) {
                                hr = HResult.E_NOINTERFACE;
                                goto done;
                            }

                            float			fRate = 0;
                            MfFloat			nearestRate = new MfFloat();
                            hr = rateSupport.IsRateSupported(false, fRate, nearestRate);

                            if (!COMBase.Failed(hr)) {
                                hr = MFExtern.MFGetService(
                                    this.mediaSession,
                                    MFServices.MF_RATE_CONTROL_SERVICE,
                                    typeof(IMFRateControl).GUID,
                                    out objSessionRateCtrl
                                    );
                                if (!COMBase.Failed(hr)) {
                                    this.rateControl = objSessionRateCtrl as IMFRateControl;
                                    if (this.rateControl == null) {
                                        hr = HResult.E_NOINTERFACE;
                                        goto done;
                                    }

                                    // Applies the last reported rate to the new topology. For a
                                    // fresh player that rate is 1. A failure here throws out of
                                    // this HResult-returning method.
                                    hr = this.rateControl.SetRate(false, currentRate);
                                    MFError.ThrowExceptionForHR(hr);
                                }
                            }
                        }

                        // hr is overwritten by the video lookup below. A failed rate query, or a
                        // failed lookup of the rate services, therefore does not reach the caller.
                        COMBase.SafeRelease(this.videoDisplayControl);
                        this.videoDisplayControl = null;

                        // (ビデオも再生可能な時のみ)
                        // メディアプレイヤーでビデオを再生させるのに使用する
                        // IMFVideoDisplayControl インタフェイスのインスタンスを作成
                        // メソッドを通して取得します。
                        hr = MFExtern.MFGetService(
                            this.mediaSession,
                            MFServices.MR_VIDEO_RENDER_SERVICE,
                            typeof(IMFVideoDisplayControl).GUID,
                            out objVideoDisplayCtrl
                            );
                        // E_NOINTERFACE from the lookup means the session has no video renderer,
                        // as with audio-only content, and is turned into success. Any other
                        // failure is returned.
                        if (!COMBase.Failed(hr)) {
                            this.videoDisplayControl = objVideoDisplayCtrl as IMFVideoDisplayControl;
                            if (this.videoDisplayControl == null) {
                                hr = HResult.E_NOINTERFACE;
                            }
                        } else if (hr == HResult.E_NOINTERFACE) {
                            // ビデオデータが無ければ無視する
                            hr = HResult.S_OK;
                        } else {
                            COMBase.Failed(hr);
                        }
                    }
                }
            }
            // Temporaries are released only when their field did not keep them. objSessionRate is
            // released in every case, because only the local cast used it.
            done:
            if (this.clock == null) {
                COMBase.SafeRelease(objClock);
            }
            COMBase.SafeRelease(objSessionRate);
            if (this.rateControl == null) {
                COMBase.SafeRelease(objSessionRateCtrl);
            }
            if (this.videoDisplayControl == null) {
                COMBase.SafeRelease(objVideoDisplayCtrl);
            }

            return hr;
        }
        #endregion

        /// <summary>ステートを終了させる → PlayerState.Ended</summary>
        /// <param name="mediaEvent"></param>
        #region private HResult OnEndOfPresentation(IMFMediaEvent mediaEvent)
        private HResult OnEndOfPresentation(IMFMediaEvent mediaEvent)
        {
            SetPlayerState(State.Ended);
            return HResult.S_OK;
        }
        #endregion

        /// <summary>セッションにトポロジを設定し、新しく設置したセッション用のトポロジの準備 → プレーヤステート OPENPENDING へ設定</summary>
        /// <param name="mediaEvent">取得したMediaFoundation.IMFMediaEventインスタンス</param>
        #region private HResult OnNewPresentation(IMFMediaEvent mediaEvent)
        private HResult OnNewPresentation(IMFMediaEvent mediaEvent)
        {
            IMFPresentationDescriptor	presentationDesc = null;
            IMFTopology					topology = null;

            // The new presentation descriptor is carried in the event value. GetEventObject
            // rejects an event whose value is not one.
            HResult hr = GetEventObject(mediaEvent, out presentationDesc);
            if (!COMBase.Failed(hr)) {
                // The topology is rebuilt on the current mediaSource and window, as in OpenURL,
                // and the state returns to OpenPending until the session reports Ready.
                hr = CreatePlaybackTopology(mediaSource, presentationDesc, wndVideo, out topology);
                if (!COMBase.Failed(hr)) {
                    hr = this.mediaSession.SetTopology(MFSessionSetTopologyFlags.None, topology);
                    if (!COMBase.Failed(hr)) {
                        SetPlayerState(State.OpenPending);
                    }
                }
            }
            // Both local references are released whether or not the steps succeeded.
            COMBase.SafeRelease(topology);
            COMBase.SafeRelease(presentationDesc);

            return hr;
        }
        #endregion

        /// <summary>RequestPositionかチェックして<br />「整数指定されていれば再生開始」、「速度0指定で一時停止」 →二つとも中途半端な値の場合は「プレーヤステートを再生中にする」</summary>
        /// <param name="mediaEvent">取得したMediaFoundation.IMFMediaEventインスタンス</param>
        /// <returns>処理成功であればHResultS_OK</returns>
        #region private HResult OnSessionStarted(IMFMediaEvent mediaEvent)
        private HResult OnSessionStarted(IMFMediaEvent mediaEvent)
        {
            HResult hr = HResult.S_OK;

            // 再生時指定ポジションがから再生開始なら...(return clock.time/プレイヤ側が指定してたらnull)
            if (requestPosition != null) {
                // A seek requested while Seeking is issued now and the state stays Seeking. Each
                // started event repeats this until no request is waiting.
                TimeSpan position = requestPosition.Value;
                using (PropVariant varStart = new PropVariant(position.Ticks)) {
                    hr = mediaSession.Start(Guid.Empty, varStart);
                }
                requestPosition = null;
                SetPlayerState(State.Seeking);
            // 再生時＆プレーヤでのみ一時停止
            } else if (currentRate == 0) {
                // currentRate is 0 after OnSessionPaused has run. A start that follows a pause,
                // such as a seek made while Paused, therefore puts the session back into pause
                // instead of reporting Started.
                hr = mediaSession.Pause();
            // それ以外で再生したとき
            } else {
                // Any other started event, including the end of an ordinary seek, moves the state
                // to Started.
                SetPlayerState(State.Started);
            }
            return hr;
        }
        #endregion

        #region private HResult OnSessionPaused(IMFMediaEvent mediaEvent)
        private HResult OnSessionPaused(IMFMediaEvent mediaEvent)
        {
            HResult hr = HResult.S_OK;
            // Rate 0 is requested only when a rate control exists and the rate is not already 0.
            // The MESessionRateChanged that follows then sets currentRate to 0.
            if ((rateControl != null) && (currentRate != 0)) {
                hr = rateControl.SetRate(false, 0);
            }
            // The state changes even if SetRate failed. That failure is only returned.
            SetPlayerState(State.Paused);
            return hr;
        }
        #endregion

        #region private HResult OnSessionRateChanged(IMFMediaEvent mediaEvent)
        private HResult OnSessionRateChanged(IMFMediaEvent mediaEvent)
        {
            HResult hr = HResult.S_OK;
            using (PropVariant varData = new PropVariant()) {
                hr = mediaEvent.GetValue(varData);
                if (COMBase.Succeeded(hr)) {
                    // The event value holds the new rate as a float, such as 1 for normal speed or
                    // 0 after pausing.
                    currentRate = varData.GetFloat();
                }
            }
            return hr;
        }
        #endregion

        #region private static HResult CreatePlaybackTopology(...)
        private static HResult CreatePlaybackTopology(
            IMFMediaSource mediaSource,
            IMFPresentationDescriptor pd,
            IntPtr videoWnd,
            out IMFTopology topology
            )
        {
            IMFTopology t = null;
            topology = null;

            // Builds a partial topology with one branch per stream descriptor. The session inserts
            // any decoders between source and renderer when it resolves the topology.
            HResult hr = MFExtern.MFCreateTopology(out t);
            if (!COMBase.Failed(hr)) {
                int nSourceStreams = 0;
                hr = pd.GetStreamDescriptorCount(out nSourceStreams);
                if (!COMBase.Failed(hr)) {
                    // A failing branch stops the loop and the partly built topology is released. A
                    // descriptor with zero streams yields an empty topology and S_OK.
                    for (int i = 0; i < nSourceStreams; i++) {
                        hr = AddBranchToPartialTopology(t, mediaSource, pd, i, videoWnd);
                        if (COMBase.Failed(hr)) {
                            goto done;
                        }
                    }
                    // topology is assigned only after all branches succeeded, which the cleanup
                    // below relies on.
                    topology = t;
                }
            }
            done:
            if (topology == null) {
                COMBase.SafeRelease(t);
            }
            return hr;
        }
        #endregion

        #region private static HResult AddBranchToPartialTopology(...)
        private static HResult AddBranchToPartialTopology(
            IMFTopology topology,
            IMFMediaSource mediaSource,
            IMFPresentationDescriptor pd,
            int streamIndex,
            IntPtr videoWnd
            )
        {
            IMFStreamDescriptor sourceSD = null;
            IMFActivate mediaSinkActivate = null;
            IMFTopologyNode sourceNode = null;
            IMFTopologyNode outputNode = null;

            bool fSelected = false;

            // fSelected tells whether the presentation plays this stream. Unselected streams are
            // skipped and still count as success.
            HResult hr = pd.GetStreamDescriptorByIndex(streamIndex, out fSelected, out sourceSD);
            if (!COMBase.Failed(hr)) {
                if (fSelected) {
                    // The renderer is chosen from the stream's major type. A selected stream that
                    // is neither audio nor video fails with E_FAIL and so stops the whole
                    // topology.
                    hr = CreateMediaSinkActivate(sourceSD, videoWnd, out mediaSinkActivate);
                    if (!COMBase.Failed(hr)) {
                        hr = AddSourceNode(topology, mediaSource, pd, sourceSD, out sourceNode);
                        if (!COMBase.Failed(hr)) {
                            // The output node addresses stream sink 0 of the renderer.
                            hr = AddOutputNode(topology, mediaSinkActivate, 0, out outputNode);
                            if (!COMBase.Failed(hr)) {
                                // Source output 0 feeds input 0 of the renderer node.
                                hr = sourceNode.ConnectOutput(0, outputNode, 0);
                            }
                        }
                    }
                }
            }
            // The topology keeps the nodes added to it, so these local references are released on
            // success and failure alike.
            COMBase.SafeRelease(sourceSD);
            COMBase.SafeRelease(mediaSinkActivate);
            COMBase.SafeRelease(sourceNode);
            COMBase.SafeRelease(outputNode);
            return hr;
        }
        #endregion

        #region private static HResult CreateMediaSinkActivate(...)
        private static HResult CreateMediaSinkActivate(
            IMFStreamDescriptor sourceSD,
            IntPtr videoClippingWindow,
            out IMFActivate activate
            )
        {
            IMFMediaTypeHandler handler = null;
            IMFActivate t = null;
            activate = null;

            HResult hr = sourceSD.GetMediaTypeHandler(out handler);
            if (!COMBase.Failed(hr)) {
                Guid guid;
                hr = handler.GetMajorType(out guid);
                if (!COMBase.Failed(hr)) {
                    // Audio maps to the audio renderer. Video maps to the video renderer, which
                    // draws into videoClippingWindow.
                    if (guid == MFMediaType.Audio) {
                        hr = MFExtern.MFCreateAudioRendererActivate(out t);
                    } else if (guid == MFMediaType.Video) {
                        hr = MFExtern.MFCreateVideoRendererActivate(videoClippingWindow, out t);
                    } else {
                        hr = HResult.E_FAIL;
                    }
                    if (!COMBase.Failed(hr)) {
                        activate = t;
                    }
                }
            }
            COMBase.SafeRelease(handler);
            // On failure any activation object already created is released, and activate stays
            // null.
            if (activate == null) {
                COMBase.SafeRelease(t);
            }
            return hr;
        }
        #endregion

        #region private static HResult AddSourceNode(...)
        private static HResult AddSourceNode(
            IMFTopology topology,
            IMFMediaSource mediaSource,
            IMFPresentationDescriptor pd,
            IMFStreamDescriptor sd,
            out IMFTopologyNode sourceNode
            )
        {
            IMFTopologyNode t = null;
            sourceNode = null;

            // A source stream node needs the source, the presentation descriptor and the stream
            // descriptor set as attributes before it is added.
            HResult hr = MFExtern.MFCreateTopologyNode(MFTopologyType.SourcestreamNode, out t);
            if (!COMBase.Failed(hr)) {
                hr = t.SetUnknown(MFAttributesClsid.MF_TOPONODE_SOURCE, mediaSource);
                if (!COMBase.Failed(hr)) {
                    hr = t.SetUnknown(MFAttributesClsid.MF_TOPONODE_PRESENTATION_DESCRIPTOR, pd);
                    if (!COMBase.Failed(hr)) {
                        hr = t.SetUnknown(MFAttributesClsid.MF_TOPONODE_STREAM_DESCRIPTOR, sd);
                        if (!COMBase.Failed(hr)) {
                            hr = topology.AddNode(t);
                            if (!COMBase.Failed(hr)) {
                                sourceNode = t;
                            }
                        }
                    }
                }
            }

            // The node is returned only after AddNode succeeded; otherwise it is released.
            if (sourceNode == null) {
                COMBase.SafeRelease(t);
            }
            return hr;
        }
        #endregion

        #region private static HResult AddOutputNode(...)
        private static HResult AddOutputNode(
            IMFTopology topology,
            IMFActivate mediaSinkActivate,
            int streamSinkId,
            out IMFTopologyNode outputNode
            )
        {
            IMFTopologyNode t = null;
            outputNode = null;

            HResult hr = MFExtern.MFCreateTopologyNode(MFTopologyType.OutputNode, out t);
            if (!COMBase.Failed(hr)) {
                // The node holds the activation object, not a created sink; the sink is activated
                // from it later.
                hr = t.SetObject(mediaSinkActivate);
                if (!COMBase.Failed(hr)) {
                    hr = t.SetUINT32(MFAttributesClsid.MF_TOPONODE_STREAMID, streamSinkId);
                    if (!COMBase.Failed(hr)) {
                        // Setting NOSHUTDOWN_ON_REMOVE to 0 leaves the session free to shut the
                        // sink down when the node is removed.
                        hr = t.SetUINT32(MFAttributesClsid.MF_TOPONODE_NOSHUTDOWN_ON_REMOVE, 0);
                        if (!COMBase.Failed(hr)) {
                            hr = topology.AddNode(t);
                            if (!COMBase.Failed(hr)) {
                                outputNode = t;
                            }
                        }
                    }
                }
            }

            // Released unless it was handed back to the caller.
            if (outputNode == null) {
                COMBase.SafeRelease(t);
            }
            return hr;
        }
        #endregion
    }
}
