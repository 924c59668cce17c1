// A stand-in for the Windows Media Foundation media session, because Media Foundation can't be
// had here. It plays the topology's WAV source on a presentation clock that runs in real time,
// silently (there is no audio device), and reports what happens through the IMFAsyncCallback
// given to BeginGetEvent, on a worker thread, in the order a session gives: topology status
// Ready, rate changed, started, paused, end of presentation and ended, closed. It offers rate
// support and rate control; there is no video display service.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using MediaFoundation.Misc;

namespace MediaFoundation
{
	sealed class MediaSession : IMFMediaSession, IMFPresentationClock, IMFRateControl, IMFRateSupport, IGetService
	{
		readonly object gate = new object();
		readonly Queue<MediaEvent> events = new Queue<MediaEvent>();
		readonly Stopwatch watch = Stopwatch.StartNew();
		IMFAsyncCallback callback;
		bool closed, shutdown;

		// The clock: while running, time is origin + (watch - started) * rate, up to duration.
		long duration = -1;
		long origin;
		long started;
		bool running;
		float rate = 1;

		internal MediaSession()
		{
			var thread = new Thread(Run);
			thread.IsBackground = true;
			thread.Start();
		}

		long Time()
		{
			if (!running)
				return origin;
			var t = origin + (long)((watch.Elapsed.Ticks - started) * (double)rate);
			return Math.Min(t, duration);
		}

		void Rebase(long time)
		{
			origin = time;
			started = watch.Elapsed.Ticks;
		}

		void Queue(MediaEventType type, ConstPropVariant.VariantType valueType = ConstPropVariant.VariantType.None, object value = null)
		{
			var e = new MediaEvent(type);
			e.Value.Set(valueType, value);
			events.Enqueue(e);
			Monitor.PulseAll(gate);
		}

		HResult Check()
		{
			if (shutdown)
				return HResult.MF_E_SHUTDOWN;
			if (closed)
				return HResult.MF_E_INVALIDREQUEST;
			return HResult.S_OK;
		}

		/// <summary>
		/// Ends the presentation when the clock reaches the duration, and hands each event to the
		/// waiting callback outside the lock; an exception thrown by the callback goes no further,
		/// as a COM caller would only see a failed code.
		/// </summary>
		void Run()
		{
			Monitor.Enter(gate);
			try {
				while (!shutdown) {
					if (running && duration <= Time()) {
						origin = duration;
						running = false;
						Queue(MediaEventType.MEEndOfPresentation);
						Queue(MediaEventType.MESessionEnded);
					}
					if (callback != null && events.Count > 0) {
						var cb = callback;
						var result = new AsyncResult(events.Dequeue());
						callback = null;
						Monitor.Exit(gate);
						try {
							cb.Invoke(result);
						} catch (Exception) {
						} finally {
							Monitor.Enter(gate);
						}
						continue;
					}
					var wait = Timeout.Infinite;
					if (running && 0 < rate)
						wait = (int)Math.Min(int.MaxValue, (long)Math.Ceiling((duration - Time()) / rate / 10000) + 1);
					Monitor.Wait(gate, wait);
				}
			} finally {
				Monitor.Exit(gate);
			}
		}

		public HResult BeginGetEvent(IMFAsyncCallback callback, object state)
		{
			lock (gate) {
				if (shutdown)
					return HResult.MF_E_SHUTDOWN;
				if (this.callback != null)
					return HResult.MF_E_MULTIPLE_BEGIN;
				this.callback = callback;
				Monitor.PulseAll(gate);
				return HResult.S_OK;
			}
		}

		public HResult EndGetEvent(IMFAsyncResult result, out IMFMediaEvent mediaEvent)
		{
			var r = result as AsyncResult;
			mediaEvent = r != null ? r.Event : null;
			return r != null ? HResult.S_OK : HResult.E_INVALIDARG;
		}

		/// <summary>
		/// Takes the duration from the presentation descriptor of a source node whose branch ends
		/// in a renderer, and stops the clock at 0.
		/// </summary>
		public HResult SetTopology(MFSessionSetTopologyFlags flags, IMFTopology topology)
		{
			var t = topology as Topology;
			if (t == null)
				return HResult.E_INVALIDARG;
			long length = -1;
			foreach (var node in t.Nodes) {
				IMFPresentationDescriptor pd;
				IMFMediaSource source;
				if (node.Type != MFTopologyType.SourcestreamNode)
					continue;
				if (node.GetUnknown(MFAttributesClsid.MF_TOPONODE_SOURCE, out source) < 0
					|| node.GetUnknown(MFAttributesClsid.MF_TOPONODE_PRESENTATION_DESCRIPTOR, out pd) < 0
					|| node.Output == null || node.Output.Type != MFTopologyType.OutputNode || !(node.Output.Object is Renderer)
					|| pd.GetUINT64(MFAttributesClsid.MF_PD_DURATION, out length) < 0)
					return HResult.MF_E_TOPO_UNSUPPORTED;
			}
			if (length < 0)
				return HResult.MF_E_TOPO_UNSUPPORTED;
			lock (gate) {
				var hr = Check();
				if (hr < 0)
					return hr;
				duration = length;
				running = false;
				Rebase(0);
				var e = new MediaEvent(MediaEventType.MESessionTopologyStatus);
				e.SetUINT32(MFAttributesClsid.MF_EVENT_TOPOLOGY_STATUS, (int)MFTopoStatus.Ready);
				e.Value.Set(ConstPropVariant.VariantType.Unknown, topology);
				events.Enqueue(e);
				Monitor.PulseAll(gate);
				return HResult.S_OK;
			}
		}

		/// <summary>Starts from the given time in 100 ns units; an empty value resumes where the clock stands.</summary>
		public HResult Start(Guid timeFormat, PropVariant startPosition)
		{
			if (timeFormat != Guid.Empty)
				return HResult.MF_E_UNSUPPORTED_TIME_FORMAT;
			var type = startPosition.GetVariantType();
			if (type != ConstPropVariant.VariantType.None && type != ConstPropVariant.VariantType.Int64)
				return HResult.E_INVALIDARG;
			lock (gate) {
				var hr = Check();
				if (hr < 0)
					return hr;
				if (duration < 0)
					return HResult.MF_E_INVALIDREQUEST;
				var position = type == ConstPropVariant.VariantType.None ? Time() : (long)startPosition.value;
				Rebase(Math.Max(0, Math.Min(position, duration)));
				running = true;
				Queue(MediaEventType.MESessionStarted);
				return HResult.S_OK;
			}
		}

		public HResult Pause()
		{
			lock (gate) {
				var hr = Check();
				if (hr < 0)
					return hr;
				if (duration < 0)
					return HResult.MF_E_INVALIDREQUEST;
				Rebase(Time());
				running = false;
				Queue(MediaEventType.MESessionPaused);
				return HResult.S_OK;
			}
		}

		public HResult Close()
		{
			lock (gate) {
				var hr = Check();
				if (hr < 0)
					return hr;
				Rebase(Time());
				running = false;
				closed = true;
				Queue(MediaEventType.MESessionClosed);
				return HResult.S_OK;
			}
		}

		public HResult Shutdown()
		{
			lock (gate) {
				running = false;
				shutdown = true;
				events.Clear();
				callback = null;
				Monitor.PulseAll(gate);
				return HResult.S_OK;
			}
		}

		public HResult GetClock(out IMFClock clock)
		{
			lock (gate) {
				clock = duration < 0 ? null : this;
				return shutdown ? HResult.MF_E_SHUTDOWN : clock == null ? HResult.MF_E_NO_CLOCK : HResult.S_OK;
			}
		}

		public HResult GetTime(out long time)
		{
			lock (gate) {
				time = Time();
				return shutdown ? HResult.MF_E_SHUTDOWN : HResult.S_OK;
			}
		}

		public HResult IsRateSupported(bool thin, float rate, MfFloat nearestSupportedRate)
		{
			if (thin)
				return HResult.MF_E_THINNING_UNSUPPORTED;
			if (rate < 0)
				return HResult.MF_E_REVERSE_UNSUPPORTED;
			if (nearestSupportedRate != null)
				nearestSupportedRate.Value = rate;
			return HResult.S_OK;
		}

		public HResult SetRate(bool thin, float rate)
		{
			var hr = IsRateSupported(thin, rate, null);
			if (hr < 0)
				return hr;
			lock (gate) {
				hr = Check();
				if (hr < 0)
					return hr;
				Rebase(Time());
				this.rate = rate;
				Queue(MediaEventType.MESessionRateChanged, ConstPropVariant.VariantType.Float, rate);
				return HResult.S_OK;
			}
		}

		public HResult GetService(Guid service, Guid iid, out object o)
		{
			o = null;
			if (service == MFServices.MR_VIDEO_RENDER_SERVICE)
				return HResult.E_NOINTERFACE;
			if (service != MFServices.MF_RATE_CONTROL_SERVICE)
				return HResult.MF_E_UNSUPPORTED_SERVICE;
			if (iid != typeof(IMFRateControl).GUID && iid != typeof(IMFRateSupport).GUID)
				return HResult.E_NOINTERFACE;
			o = this;
			return HResult.S_OK;
		}
	}

	sealed class MediaEvent : Attributes, IMFMediaEvent
	{
		readonly MediaEventType type;
		internal readonly PropVariant Value = new PropVariant();

		internal MediaEvent(MediaEventType type)
		{
			this.type = type;
		}

		public HResult GetType(out MediaEventType type)
		{
			type = this.type;
			return HResult.S_OK;
		}

		public HResult GetStatus(out HResult status)
		{
			status = HResult.S_OK;
			return HResult.S_OK;
		}

		public HResult GetValue(PropVariant value)
		{
			value.Set(Value.type, Value.value);
			return HResult.S_OK;
		}
	}

	sealed class AsyncResult : IMFAsyncResult
	{
		internal readonly MediaEvent Event;

		internal AsyncResult(MediaEvent e)
		{
			Event = e;
		}
	}
}
