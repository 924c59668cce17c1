/*
 * Starts Media Foundation for the lifetime of a derived object and offers a static helper that
 * turns a URL or path into a media source. The constructor throws if MFStartup fails, and Dispose,
 * called directly or from the finalizer, calls MFShutdown once, guarded by the disposed flag.
 * CreateMediaSource needs no instance and reports failure through its returned HResult instead of
 * throwing.
 */
using System;
using MediaFoundation;
using MediaFoundation.Misc;

namespace Taldanor
{
    /// <summary>
    /// MediaFile クラスは、メディアファイルからソースを解決するための機能を提供します。
    /// </summary>
    abstract class MediaFile : COMBase, IDisposable
    {
        /// <summary>
        /// Set after the first Dispose, so MFShutdown runs once for the single MFStartup made by
        /// the constructor.
        /// </summary>
        protected bool disposed;
        private const int MF_SDK_VERSION = 0x0002;
        private const int MF_API_VERSION = 0x0070;
        /// <summary>
        /// Puts the SDK version in the high 16 bits and the API version in the low 16 bits: 0x0002
        /// &lt;&lt; 16 | 0x0070 gives 0x00020070.
        /// </summary>
        protected const int MF_VERSION = (MF_SDK_VERSION << 16 | MF_API_VERSION);

        /// <summary>MediaFileクラスのコンストラクタです。</summary>
        protected MediaFile()
        {
            MFError.ThrowExceptionForHR(MFExtern.MFStartup(MF_VERSION, MFStartup.Full));
        }

        /// <summary>MediaFileクラスのデストラクタです。</summary>
        ~MediaFile()
        {
            Dispose(false);
        }

        /// <summary>このクラスで使用されるリソースを解放します。</summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>このクラスで使用されるリソースを解放します。</summary>
        /// <param name="disposing">true:マネージリソース・アンマネージリソースの両方を解放します。false:アンマネージリソースのみが解放されます。</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed) {
                MFExtern.MFShutdown();
                disposed = true;
            }
        }

        /// <summary>URI,ネットワーク,ローカルファイルから、ソースを作成します。</summary>
        public static HResult CreateMediaSource(String sourceURL, out IMFMediaSource mediaSource)
        {
            IMFSourceResolver sourceResolver = null;
            object source = null;
            mediaSource = null;

            HResult hr = MFExtern.MFCreateSourceResolver(out sourceResolver);
            if (!COMBase.Failed(hr)) {
                // URL のソースを作成します。
                MFObjectType obj_type = MFObjectType.Invalid;
                // The flags ask for a media source and let the resolver choose a handler by
                // content, not by file extension or MIME type.
                hr = sourceResolver.CreateObjectFromURL(sourceURL,
                    (MFResolution.MediaSource | MFResolution.ContentDoesNotHaveToMatchExtensionOrMimeType),
                    null,
                    out obj_type,
                    out source);
                if (!COMBase.Failed(hr)) {
                    mediaSource = source as IMFMediaSource;
                    if (mediaSource == null) {
                        hr = HResult.E_NOINTERFACE;
                    }
                }
            }

            COMBase.SafeRelease(sourceResolver);
            // On success the caller owns mediaSource. Otherwise any object the resolver produced,
            // including one that is not an IMFMediaSource, is released here.
            if (mediaSource == null) {
                COMBase.SafeRelease(source);
            }
            return hr;
        }
    }
}
