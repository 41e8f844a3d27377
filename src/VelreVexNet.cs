/*
 * Wraps the native camera library l_sdk.dll for networked cameras. Static P/Invoke entry points
 * start and stop the library and its device discovery. The nested NetCamera class turns camera
 * operations into JSON command strings, sends them through l_sdk_request and parses the JSON
 * replies with Newtonsoft.Json. A session runs InitNet, SearchAvailableCameras, Create for the
 * found model, SetCameraSettings, Login (which stores the session id that GetRequest and
 * SetRequest pass), Open, and finally Close and DestroyNet. NetCamera keeps a CameraInfo cache
 * that getters fill from replies and most setters update before sending. LOG writes optional
 * diagnostics, and DllHelper finds the loaded library's folder for the default log file.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using static System.Net.Mime.MediaTypeNames;
using System.Data.Common;
using System.Text.RegularExpressions;
using System.IO;
using System.Linq;

namespace PeltaLor
{
    /// <summary>
    /// Groups the raw l_sdk imports with the NetCamera wrapper and DllHelper, so NetCamera and LOG
    /// can refer to VelreVexDll and the imports without qualification.
    /// </summary>
    class VelreVexNet
    {
        /// <summary>
        /// Every import below uses the C calling convention, in which the caller cleans up the
        /// arguments. This setting has to match how the native functions are exported, because a
        /// mismatch misreads the stack on 32-bit processes.
        /// </summary>
        private const System.Runtime.InteropServices.CallingConvention cc = System.Runtime.InteropServices.CallingConvention.Cdecl;

        /// <summary>
        /// This library name is shared by every import and by LOG. LOG passes it to DllHelper,
        /// which can only find the module after some import has caused the runtime to load it.
        /// </summary>
        private const string VelreVexDll = "l_sdk.dll";

        /// <summary>
        /// There is no CharSet, so string arguments are marshaled as ANSI char*. ExactSpelling
        /// stops the runtime from looking for A or W suffixed names. InitNet passes an empty config
        /// here and to l_sdk_discover_open.
        /// </summary>
        [DllImport(VelreVexDll, CallingConvention = cc, ExactSpelling = true)]
        public static extern void l_sdk_init(string config);

        /// <summary>
        /// Prepares device discovery. InitNet calls it after l_sdk_init and before
        /// l_sdk_discover_run.
        /// </summary>
        [DllImport(VelreVexDll, CallingConvention = cc, ExactSpelling = true)]
        public static extern void l_sdk_discover_open(string config);

        /// <summary>
        /// The managed bool goes out as a 4-byte Win32 BOOL, the default for P/Invoke. InitNet
        /// passes true to start discovery and DestroyNet passes false to stop it.
        /// </summary>
        [DllImport(VelreVexDll, CallingConvention = cc, ExactSpelling = true)]
        public static extern void l_sdk_discover_run(bool start);

        /// <summary>
        /// DestroyNet calls this only after discovery has been stopped with
        /// l_sdk_discover_run(false).
        /// </summary>
        [DllImport(VelreVexDll, CallingConvention = cc, ExactSpelling = true)]
        public static extern void l_sdk_discover_close();

        /// <summary>
        /// This is the last call of DestroyNet. It undoes l_sdk_init.
        /// </summary>
        [DllImport(VelreVexDll, CallingConvention = cc, ExactSpelling = true)]
        public static extern void l_sdk_quit();

        /// <summary>
        /// Hands back, through the out pointer, a native ANSI JSON text describing the discovered
        /// devices, or zero. SearchAvailableCameras copies the text and then releases the buffer
        /// with l_sdk_free.
        /// </summary>
        [DllImport(VelreVexDll, CallingConvention = cc, ExactSpelling = true)]
        public static extern void l_sdk_discover_get_devs(out System.IntPtr devices);

        /// <summary>
        /// Releases a buffer that the library handed out. The code here calls it only after
        /// Marshal.PtrToStringAnsi has copied the text into a managed string, because the pointer
        /// must not be read after this call.
        /// </summary>
        [DllImport(VelreVexDll, CallingConvention = cc, ExactSpelling = true)]
        public static extern void l_sdk_free(System.IntPtr memory);

        /// <summary>
        /// Sends one JSON command on session id. It returns an int result and, through the out
        /// pointer, a reply buffer whose JSON holds an object named after the request's cmd with a
        /// code field. Upgrade and GetUpgradeStatusJson pass id 0 and put ip and port in the
        /// request itself.
        /// </summary>
        [DllImport(VelreVexDll, CallingConvention = cc, ExactSpelling = true)]
        public static extern int l_sdk_request(int id, string request, out System.IntPtr response);

        /// <summary>
        /// Logs in with a JSON config holding ip, port and credentials. The new session id is
        /// written through the out parameter, and zero means success.
        /// </summary>
        [DllImport(VelreVexDll, CallingConvention = cc, ExactSpelling = true)]
        public static extern int l_sdk_login(out int id, string config);

        /// <summary>
        /// Ends the session that l_sdk_login created. Logout treats only a return of 0 as success.
        /// </summary>
        [DllImport(VelreVexDll, CallingConvention = cc, ExactSpelling = true)]
        public static extern int l_sdk_logout(int id);

        /// <summary>
        /// Creates decoder decId from a JSON option object holding md_fmt and pix_fmt. The caller
        /// picks the id, and this code uses kStreamDecID.
        /// </summary>
        [DllImport(VelreVexDll, CallingConvention = cc, ExactSpelling = true)]
        public static extern int l_sdk_dec_open(int decId, string config);

        /// <summary>
        /// Destroys decoder decId. Close, Open and ChangeStreamSettings call it after
        /// l_sdk_dec_unbind, or alone when binding failed.
        /// </summary>
        [DllImport(VelreVexDll, CallingConvention = cc, ExactSpelling = true)]
        public static extern int l_sdk_dec_close(int decId);

        /// <summary>
        /// Attaches decoder decId to the stream with channel chnn and index idx on session id. The
        /// last argument is passed as 0 here.
        /// </summary>
        [DllImport(VelreVexDll, CallingConvention = cc, ExactSpelling = true)]
        public static extern int l_sdk_dec_bind(int decId, int id, int chnn, int idx, int reserved);

        /// <summary>
        /// Detaches decoder decId from its stream. It is called before l_sdk_dec_close in every
        /// teardown path.
        /// </summary>
        [DllImport(VelreVexDll, CallingConvention = cc, ExactSpelling = true)]
        public static extern int l_sdk_dec_unbind(int decId);

        /// <summary>
        /// Fills frameData with a pointer to decoded frame data from decoder decId. That buffer is
        /// returned with l_sdk_dec_free_md_data.
        /// </summary>
        [DllImport(VelreVexDll, CallingConvention = cc, ExactSpelling = true)]
        public static extern int l_sdk_dec_get_md_data(int decId, ref System.IntPtr frameData);

        /// <summary>
        /// Releases a frame buffer obtained from l_sdk_dec_get_md_data.
        /// </summary>
        [DllImport(VelreVexDll, CallingConvention = cc, ExactSpelling = true)]
        public static extern void l_sdk_dec_free_md_data(System.IntPtr frameData);

        /// <summary>
        /// Holds one camera session: the session id from Login, the channel and stream index that
        /// most commands carry, the CameraSettings used for login and streaming, and the CameraInfo
        /// cache. Most setters write the cache before sending, so the cache keeps the new value
        /// even when the request fails. Getters overwrite the cache only from fields they could
        /// parse.
        /// </summary>
        public class NetCamera
        {
            /// <summary>
            /// This flag is static, so one switch governs LOG for every camera instance. When it is
            /// false, LOG returns at once.
            /// </summary>
            public static bool IsLoggingEnabled { get; set; } = false;

            /// <summary>
            /// When this is empty, LOG writes log_labview.txt in the folder that the loaded
            /// l_sdk.dll came from.
            /// </summary>
            public static string LogPath { get; set; } = string.Empty;

            // stream decoder id, any value is ok, but should unique
            private int kStreamDecID = 100;

            // camera settings
            private CameraSettings m_cameraSettings = new CameraSettings();

            // camera info
            protected CameraInfo m_cameraInfo = new CameraInfo();

            /// <summary>
            /// Holds the session id that l_sdk_login wrote, and GetRequest and SetRequest send it
            /// with every command. Before Login it holds the int default 0.
            /// </summary>
            protected int m_id;

            /// <summary>
            /// Sent as chnn in nearly every command and used by l_sdk_dec_bind. NetCamera itself
            /// never assigns it, so in this class it keeps the int default 0.
            /// </summary>
            protected int m_chnn; //preview http stream channel

            /// <summary>
            /// Sent as idx by the stream commands and by several queries, and passed to
            /// l_sdk_dec_bind. Like m_chnn, NetCamera never assigns it.
            /// </summary>
            protected int m_idx; //preview http stream index

            /// <summary>
            /// Returns the cache that the getters fill and the setters resend from.
            /// GetNetCameraAllInfo returns the same field after refreshing it.
            /// </summary>
            public CameraInfo GetCameraInfo()
            {
                return m_cameraInfo;
            }

            /// <summary>
            /// Replaces the cache in one step. Later setters build their commands from these
            /// values, including ranges such as Zoom.max, until a getter refreshes them.
            /// </summary>
            public void InitCameraInfo(CameraInfo info)
            {
                m_cameraInfo = info;
            }

            /// <summary>
            /// Open, Close and ChangeStreamSettings all address the decoder by the value held at
            /// the time of the call. Set the id before Open and keep it unchanged until Close, so
            /// that teardown reaches the same decoder.
            /// </summary>
            public void SetStreamDecID(int value)
            {
                kStreamDecID = value;
            }

            //创建相机
            public static NetCamera Create(string cameraModel, int version)
            {
                // Chooses the class from the discovered model and a version from
                // VersionFromSoftwareVer. For example, C313_IPC at version 175 gets NetCamera, the
                // same model at 180 gets NewNetCamera, and any model not listed, including an
                // empty string, also gets NewNetCamera.
                if(cameraModel == "M112_IPC" || cameraModel == "M114_IPC" || cameraModel == "M202_IPC")
                {
                    return new NetCamera();
                }else if(cameraModel == "F801W_IPC")
                {
                    // F801W_IPC gets its own class whatever the version.
                    return new F801WNetCamera();
                }else if( (cameraModel == "C312_IPC" || cameraModel == "C313_IPC" || cameraModel == "C314_IPC"
                             || cameraModel == "L313_IPC" || cameraModel == "L314_IPC") && version < 180)
                {
                    // These five models get the base class only below version 180. For example,
                    // sw_ver V1.7.9 gives 179 and selects NetCamera.
                    return new NetCamera();
                }else if (cameraModel == "L116_IPC" && version < 170)
                {
                    // L116_IPC uses a lower threshold of 170 than the C31x and L31x group.
                    return new NetCamera();
                }
                else
                {
                    // This is the fallback for newer firmware and for any unrecognized model.
                    return new NewNetCamera();
                }
            }




            /// <summary>
            /// Returns the settings that Login, Open, Upgrade and the version checks read.
            /// </summary>
            public CameraSettings GetCameraSettings() => m_cameraSettings;

            /// <summary>
            /// Must be called before Login, which reads netInfo. Open later reads resolution.Size
            /// and the .Value of frameRate, bitrate and keyFrameInterval, and .Value throws if any
            /// of those is null.
            /// </summary>
            public void SetCameraSettings(CameraSettings settings) => m_cameraSettings = settings;

            /// <summary>
            /// The order is required: the library is initialized, then discovery is opened, then
            /// discovery is started. SearchAvailableCameras only sees devices after this has run.
            /// </summary>
            public static void InitNet()
            {
                l_sdk_init("");
                l_sdk_discover_open("");
                l_sdk_discover_run(true);
            }

            /// <summary>
            /// Tears down in the reverse order of InitNet: discovery is stopped, then closed, then
            /// the library quits.
            /// </summary>
            public static void DestroyNet()
            {
                l_sdk_discover_run(false);
                l_sdk_discover_close();
                l_sdk_quit();
            }

            /// <summary>
            /// Reads the device list that the running discovery has gathered. An empty result, "{}"
            /// or text shorter than 10 characters gives an empty list. Entries whose fields are
            /// missing or badly typed are logged and skipped.
            /// </summary>
            public static List<NetInfo> SearchAvailableCameras()
            {
                List<NetInfo> netInfoList = new List<NetInfo>();
                l_sdk_discover_get_devs(out var result);
                // A zero pointer means the library had nothing to hand back, so there is nothing
                // to free either.
                if (result == System.IntPtr.Zero)
                    return netInfoList;
                // The text is copied before l_sdk_free, since the native buffer is gone after the
                // free.
                string str = Marshal.PtrToStringAnsi(result);
                l_sdk_free(result);
                JArray jarray = null;
                LOG("res length() = " + str.Length);

                // Any other text must parse as a JSON array. JArray.Parse sits outside the
                // per-item try, so text that is not an array throws to the caller.
                if (string.IsNullOrEmpty(str) || str.Equals("{}") || str.Length < 10)
                    return netInfoList;
                jarray = JArray.Parse(str);
                foreach (var item in jarray)
                {
                    // The try block is per item, so one malformed device does not drop the others
                    // from the list.
                    try
                    {
                        // ip is read from the top level of the entry. model, sw_ver, hw_ver and
                        // port are read under discover, and port is converted to int.
                        NetInfo info = new NetInfo
                        {
                            Ip = item["ip"].ToString(),
                            Model = item["discover"]["model"].ToString(),
                            SoftwareVersion = item["discover"]["sw_ver"].ToString(),
                            HardwareVersion = item["discover"]["hw_ver"].ToString(),
                            Port = item["discover"]["port"].ToObject<int>()
                        };

                        // Turns sw_ver into the number that Create compares. For example, V1.8.0
                        // becomes 180.
                        info.version = VersionFromSoftwareVer(info.SoftwareVersion);
                        netInfoList.Add(info);
                    }
                    catch (Exception ex)
                    {
                        LOG("json throw an error:" + ex.Message);
                        continue;
                    }

                }

                return netInfoList;
            }

            /// <summary>
            /// Sends a query and returns the whole reply object only when reply[cmd].code is 0. It
            /// returns null when the library gives no reply or the code is nonzero. The int that
            /// l_sdk_request returns is not checked here, only the code in the reply.
            /// </summary>
            private JObject GetRequest(JObject requestJson)
            {
                var requestStr = requestJson.ToString(Newtonsoft.Json.Formatting.None);
                // Every query goes out on the session id from Login.
                l_sdk_request(m_id, requestStr, out var resultPtr);
                if (resultPtr == IntPtr.Zero)
                {
                    LOG("Get request failed resultStr");
                    return null;
                }
                var resultJson = Marshal.PtrToStringAnsi(resultPtr);
                l_sdk_free(resultPtr);

                // Text that is not JSON, or a reply without the cmd key, makes this line or the
                // next one throw. The exception passes to the caller.
                var jObject = JObject.Parse(resultJson);
                // The reply is keyed by the request's cmd name. For example, cmd img_drc is
                // checked at reply["img_drc"]["code"].
                var code = jObject[requestJson["cmd"].ToString()]["code"].ToObject<int>();
                if (code != 0)
                {
                    LOG("Get request failed code != 0");
                    return null;
                }

                return jObject;
            }

            /// <summary>
            /// Sends a command and reports success only when both l_sdk_request returned 0 and the
            /// reply's code is 0. This is stricter than GetRequest, which ignores the return value.
            /// </summary>
            private bool SetRequest(JObject requestJson)
            {
                var requestStr = requestJson.ToString(Newtonsoft.Json.Formatting.None);
                var ret = l_sdk_request(m_id, requestStr, out var resultPtr);
                if (resultPtr == IntPtr.Zero)
                {
                    LOG("Set request failed");
                    return false;
                }
                // The return value is logged before parsing, so it is recorded even if parsing
                // throws.
                LOG("ret ptr = " + ret);
                var resultJson = Marshal.PtrToStringAnsi(resultPtr);
                l_sdk_free(resultPtr);

                var jObject = JObject.Parse(resultJson);
                var code = jObject[requestJson["cmd"].ToString()]["code"].ToObject<int>();
                LOG("code ptr = " + code);
                LOG("resJson ptr = " + jObject.ToString());
                // Both checks must pass. For example, ret 0 with code 3 gives false, and so does
                // ret -1 with code 0.
                return ret == 0 && code == 0;
            }


            /// <summary>
            /// Sends ip, port and credentials from m_cameraSettings.netInfo in one JSON object,
            /// with the credentials nested under login. Every command that uses m_id depends on
            /// this call succeeding first.
            /// </summary>
            public bool Login()
            {
                JObject param = new JObject
                {
                    ["ip"] = m_cameraSettings.netInfo.Ip,
                    ["port"] = m_cameraSettings.netInfo.Port,
                    ["cmd"] = "login",
                    ["login"] = new JObject
                    {
                        ["username"] = m_cameraSettings.netInfo.Username,
                        ["passwd"] = m_cameraSettings.netInfo.Password
                    }

                };
                // Only a return of 0 counts as success. The out parameter writes m_id during the
                // call.
                if (l_sdk_login(out m_id, param.ToString(Newtonsoft.Json.Formatting.None)) != 0)
                    return false;
                LOG(string.Format("login success! id={0}", m_id));
                return true;
            }

            public bool Logout()
            {
                // Uses the id from Login. Close calls this after the stream and decoder have been
                // torn down.
                return l_sdk_logout(m_id) == 0;
            }

            /// <summary>
            /// Creates and binds decoder kStreamDecID to the session's stream, pushes the stream
            /// settings and asks the camera to start the stream. It needs a successful Login first,
            /// because the bind and every request use m_id.
            /// </summary>
            public bool Open()
            {

                // md_fmt is set only for MJPEG or H264; set_stream then gets "h264", as in
                // ChangeStreamSettings. pix_fmt falls back to BGRA8888 when unset or
                // unrecognised. YUV420P is sent as the separate-plane variant.
                var opt = new JObject();
                if (m_cameraSettings.streamFormat != null)
                {
                    switch(m_cameraSettings.streamFormat)
                    {
                        case StreamFormat.MJPEG:
                            opt["md_fmt"] = "MJPEG";
                            break;
                        case StreamFormat.H264:
                            opt["md_fmt"] = "H264";
                            break;
                    }
                
                }

                if (m_cameraSettings.pixFormat != null)
                {
                    switch(m_cameraSettings.pixFormat)
                    {
                        case PixFormat.YUV420P:
                            opt["pix_fmt"] = "YUV420P_SEPARATE";
                            break;
                        case PixFormat.RGB888:
                            opt["pix_fmt"] = "RGB888";
                            break;
                        case PixFormat.RGBA8888:
                            opt["pix_fmt"] = "RGBA8888";
                            break;
                        case PixFormat.BGR888:
                            opt["pix_fmt"] = "BGR888";
                            break;
                        case PixFormat.BGRA8888:
                            opt["pix_fmt"] = "BGRA8888";
                            break;
                        case PixFormat.ABGR8888:
                            opt["pix_fmt"] = "ABGR8888";
                            break;
                        case PixFormat.ARGB8888:
                            opt["pix_fmt"] = "ARGB8888";
                            break;
                        default:
                            opt["pix_fmt"] = "BGRA8888";
                            break;
                    }
                }
                else
                {
                    opt["pix_fmt"] = "BGRA8888";
                }


                // The options are serialized without indentation. A nonzero result means no
                // decoder exists yet, so there is nothing to undo.
                var result = l_sdk_dec_open(kStreamDecID, opt.ToString(Newtonsoft.Json.Formatting.None));
                if (result != 0) {
                    LOG("Create decoder failed!" + result);
                    return false;
                }

                // Binding needs m_id from Login plus m_chnn and m_idx. The trailing 0 fills the
                // reserved slot.
                result = l_sdk_dec_bind(kStreamDecID, m_id, m_chnn, m_idx, 0);
                if (result != 0)
                {
                    // Binding failed, so only the close is needed. Nothing is bound that would
                    // need unbinding.
                    l_sdk_dec_close(kStreamDecID);
                    LOG("Bind decoder failed!");
                    return false;
                }

                // Caps the bitrate for any format other than MJPEG, including a null format. For
                // example, H264 at 40000 is written back as 30000, while MJPEG keeps 40000. A null
                // bitrate compares false, so it is left alone, and .Value then throws below.
                if (m_cameraSettings.streamFormat != StreamFormat.MJPEG && m_cameraSettings.bitrate > 30000)
                    m_cameraSettings.bitrate = 30000;

                // The md_fmt chosen above is lowercased, so MJPEG is sent as mjpeg. Without md_fmt
                // the stream is set to h264. set_stream goes out after the decoder is bound and
                // before open_stream.
                SetStream(opt["md_fmt"]?.ToString().ToLower() ?? "h264",
                          m_cameraSettings.rcMode,
                          m_cameraSettings.resolution.Size,
                          m_cameraSettings.quality,
                          m_cameraSettings.frameRate.Value,
                          m_cameraSettings.bitrate.Value,
                          m_cameraSettings.keyFrameInterval.Value);

                // Open's result depends only on the open_stream request. A failed set_stream is
                // not reported here. When open_stream fails, the decoder is unbound and closed,
                // as when binding fails.
                if (!RequestStream())
                {
                    l_sdk_dec_unbind(kStreamDecID);
                    l_sdk_dec_close(kStreamDecID);
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Undoes Open and Login in reverse order: close_stream, then unbind, then close the
            /// decoder, then log out. Failures along the way are not checked, so the result is true
            /// in every case.
            /// </summary>
            public bool Close()
            {
                CloseStream();
                l_sdk_dec_unbind(kStreamDecID);
                l_sdk_dec_close(kStreamDecID);
                Logout();
                return true;
            }

            /// <summary>
            /// Adopts settings as the current settings and pushes them with set_stream. The decoder
            /// is torn down and rebuilt only when streamFormat differs from the previous settings.
            /// </summary>
            public bool ChangeStreamSettings(CameraSettings settings)
            {
                // The comparison has to happen before the next line replaces m_cameraSettings,
                // otherwise it would compare settings with itself.
                bool isStreamFormatChanged = m_cameraSettings.streamFormat != settings.streamFormat;
                m_cameraSettings = settings;

                JObject opt = new JObject();
                // A null or unlisted format leaves md_fmt at h264 and adds no md_fmt option to
                // opt. This matches Open's fallback.
                string md_fmt = "h264";
                if (settings.streamFormat == StreamFormat.MJPEG)
                {
                    opt["md_fmt"] = "MJPEG";
                    md_fmt = "mjpeg";
                }
                else if (settings.streamFormat == StreamFormat.H264)
                {
                    opt["md_fmt"] = "H264";
                    md_fmt = "h264";
                }

                // The old decoder is released before set_stream and rebuilt after it with the new
                // md_fmt.
                if (isStreamFormatChanged)
                {
                    LOG("Stream format changed!");
                    l_sdk_dec_unbind(kStreamDecID);
                    l_sdk_dec_close(kStreamDecID);
                }

                // Applies the same 30000 cap as Open. For example, an H264 bitrate of 50000 is
                // sent as 30000.
                if (settings.streamFormat != StreamFormat.MJPEG && settings.bitrate > 30000)
                {
                    settings.bitrate = 30000;
                }

                // set_stream is sent whether or not the format changed. Its result starts the
                // combined result.
                bool result = SetStream(md_fmt,
                          settings.rcMode,
                          settings.resolution.Size,
                          settings.quality,
                          settings.frameRate.Value,
                          settings.bitrate.Value,
                          settings.keyFrameInterval.Value);

                LOG("change streaming");

                // Unlike Open, there is no fallback here. A null or unlisted pixFormat sends no
                // pix_fmt, and the decoder's own default applies.
                if (isStreamFormatChanged)
                {
                    if (settings.pixFormat != null)
                    {
                        switch(settings.pixFormat)
                        {
                            case PixFormat.YUV420P:
                                opt["pix_fmt"] = "YUV420P_SEPARATE";
                                break;
                            case PixFormat.RGB888:
                                opt["pix_fmt"] = "RGB888";
                                break;
                            case PixFormat.RGBA8888:
                                opt["pix_fmt"] = "RGBA8888";
                                break;
                            case PixFormat.BGR888:
                                opt["pix_fmt"] = "BGR888";
                                break;
                            case PixFormat.BGRA8888:
                                opt["pix_fmt"] = "BGRA8888";
                                break;
                            case PixFormat.ABGR8888:
                                opt["pix_fmt"] = "ABGR8888";
                                break;
                            case PixFormat.ARGB8888:
                                opt["pix_fmt"] = "ARGB8888";
                                break;
                        }
                    }

                    // The result is false when set_stream, reopening or rebinding fails.
                    result &= l_sdk_dec_open(kStreamDecID, opt.ToString(Newtonsoft.Json.Formatting.None)) == 0;
                    // Rebinding uses the same session, channel and index that Open used.
                    result &= l_sdk_dec_bind(kStreamDecID, m_id, m_chnn, m_idx, 0) == 0;
                }

                return result;
            }

            /// <summary>
            /// Refreshes the cache with one query per area and returns it. Range queries come first
            /// so that def, min and max are set before the current values are read. Each step logs
            /// or skips its own failure, so a dead connection returns the cache mostly unchanged.
            /// </summary>
            public virtual CameraInfo GetNetCameraAllInfo()
            {

                GetSupportFuncInfo();
                GetRangeInfo();
                getStreamInfo();
                GetControlInfo();
                GetFocusRegionInfo();
                GetExposureInfo();
                GetWbInfo();
                // Called for the cache update only. The out values are discarded.
                GetFlipMirrorStatus(out var _, out var _);
                GetGammaValue(out var _);
                GetDefogStatus();
                GetFlickStatus();
                // Must run before the enWireless check below, because this call is what sets
                // enWireless from the system reply.
                GetSystemBaseInfo();
                GetIpv4Info();
                // Wireless details are queried only when the system reply reported wifi, or when
                // an earlier value of enWireless is still set.
                if (m_cameraInfo.ipInfo.enWireless)
                {
                    GetWirelessIpv4Info();
                    GetWirelessInfo();
                }
                GetCACInfo();
                GetDRCInfo();
                GetSceneInfo();

                return m_cameraInfo;
            }

            /// <summary>
            /// Only logs the stream reply. Nothing from it is stored in the cache.
            /// </summary>
            private void getStreamInfo()
            {
                var json = getStreamInfoJson();

                if (json == null) return;
                LOG("getStreamInfo, " + json);
            }

            /// <summary>
            /// Caches the mode, value and speed, then resends every image value through Control
            /// with the new focus. Speed is cached but Control does not send it.
            /// </summary>
            public virtual bool SetFocus(FocusMode mode, int value, int speed)
            {
                m_cameraInfo.focus.mode = mode;
                // For these three models the cached focus value is forced to 0, whatever was
                // passed, and that 0 is what Control sends.
                if (m_cameraSettings.netInfo.Model == "M202_IPC"
                    || m_cameraSettings.netInfo.Model == "M114_IPC"
                    || m_cameraSettings.netInfo.Model == "M112_IPC")
                {
                    m_cameraInfo.focus.value.cur = 0;
                }
                else
                {
                    m_cameraInfo.focus.value.cur = value;
                }

                m_cameraInfo.focus.speed.cur = speed;

                int netMode = ConvertNetFocusMode(mode);
                // Zoom and Dzoom are sent as their sum in ezoom_value. For example, Zoom 10 and
                // Dzoom 3 send 13.
                return Control(m_cameraInfo.Exposure.bright.cur, m_cameraInfo.Contrast.cur, m_cameraInfo.Saturation.cur, m_cameraInfo.Hue.cur, netMode, m_cameraInfo.focus.value.cur, m_cameraInfo.Zoom.cur + m_cameraInfo.Dzoom.cur, m_cameraInfo.Sharpness.cur);
            }

            /// <summary>
            /// Caches the region and sends set_img_roi with the enable flag, the position and the
            /// mode as given. The values are not clamped to the X and Y ranges from
            /// GetFocusRegionRangeInfo.
            /// </summary>
            public virtual bool SetFocusRegion(bool enable, int x, int y, int mode)
            {
                m_cameraInfo.focus.region.enable = enable;
                m_cameraInfo.focus.region.X.cur = x;
                m_cameraInfo.focus.region.Y.cur = y;
                m_cameraInfo.focus.region.mode = mode;

                JObject param = new JObject
                {
                    ["cmd"] = "set_img_roi",
                    ["set_img_roi"] = new JObject
                    {
                        ["chnn"] = m_chnn,
                        ["roi"] = enable,
                        ["roi_x"] = x,
                        ["roi_y"] = y,
                        ["roi_mode"] = mode
                    }
                };
                return SetRequest(param);
            }

            /// <summary>
            /// Works only in manual focus, and otherwise returns false without sending anything. It
            /// sends focus_value 1 while leaving focus.value.cur unchanged. FocusSub sends -1 in
            /// the same way.
            /// </summary>
            public bool FocusAdd()
            {
                if (m_cameraInfo.focus.mode != FocusMode.FocusManual) return false;
                return Control(m_cameraInfo.Exposure.bright.cur, m_cameraInfo.Contrast.cur, m_cameraInfo.Saturation.cur, m_cameraInfo.Hue.cur, ConvertNetFocusMode(m_cameraInfo.focus.mode), 1, m_cameraInfo.Zoom.cur + m_cameraInfo.Dzoom.cur, m_cameraInfo.Sharpness.cur);
            }

            public bool FocusSub()
            {
                if (m_cameraInfo.focus.mode != FocusMode.FocusManual) return false;
                return Control(m_cameraInfo.Exposure.bright.cur, m_cameraInfo.Contrast.cur, m_cameraInfo.Saturation.cur, m_cameraInfo.Hue.cur, ConvertNetFocusMode(m_cameraInfo.focus.mode), -1, m_cameraInfo.Zoom.cur + m_cameraInfo.Dzoom.cur, m_cameraInfo.Sharpness.cur);
            }

            /// <summary>
            /// Caches all four values, then makes two requests. The result of set_img_meexposure is
            /// ignored, and the method's result comes from Control, which carries the compensation
            /// as bright.
            /// </summary>
            public virtual bool SetExposure(ExposureMode mode, int compensation, int gain, int shutterTime)
            {
                m_cameraInfo.Exposure.mode = mode;
                m_cameraInfo.Exposure.bright.cur = compensation;
                m_cameraInfo.Exposure.gain.cur = gain;
                m_cameraInfo.Exposure.time.cur = shutterTime;

                // Mode, gain and shutter time go through the separate set_img_meexposure command.
                // Brightness goes with the other image values in set_image.
                SetMEExposure(m_cameraInfo.Exposure.mode, m_cameraInfo.Exposure.gain.cur, m_cameraInfo.Exposure.time.cur);

                return Control(m_cameraInfo.Exposure.bright.cur, m_cameraInfo.Contrast.cur, m_cameraInfo.Saturation.cur, m_cameraInfo.Hue.cur, ConvertNetFocusMode(m_cameraInfo.focus.mode), m_cameraInfo.focus.value.cur, m_cameraInfo.Zoom.cur + m_cameraInfo.Dzoom.cur, m_cameraInfo.Sharpness.cur);
            }

            /// <summary>
            /// Caches the three gains and sends set_img_awb. The mode is converted to manual or
            /// auto, with unknown modes sent as auto. WhiteBalance.mode itself is not updated here.
            /// </summary>
            public virtual bool SetWb(WbMode mode, int red, int green, int blue)
            {
                string mode_str = ConvertNetWhiteBalanceMode(mode);

                m_cameraInfo.WhiteBalance.red.cur = red;
                m_cameraInfo.WhiteBalance.green.cur = green;
                m_cameraInfo.WhiteBalance.blue.cur = blue;

                // A single green value is sent as both gb and gr.
                JObject param = new JObject
                {
                    ["cmd"] = "set_img_awb",
                    ["set_img_awb"] = new JObject
                    {
                        ["chnn"] = m_chnn,
                        ["awb"] = mode_str,
                        ["b"] = m_cameraInfo.WhiteBalance.blue.cur,
                        ["gb"] = m_cameraInfo.WhiteBalance.green.cur,
                        ["gr"] = m_cameraInfo.WhiteBalance.green.cur,
                        ["r"] = m_cameraInfo.WhiteBalance.red.cur
                    }
                };

                return SetRequest(param);
            }

            public virtual bool SetZoom(int ezoomValue, int dzoomValue, int speed, ZoomMode mode = ZoomMode.ZoomAbsolute)
            {
                // when ezoomValue > Zoom.max, we will use dzoom, so limit dzoom.
                if (ezoomValue > m_cameraInfo.Zoom.max) ezoomValue = m_cameraInfo.Zoom.max;
                // Only upper bounds are applied. Values below the minimum pass through unchanged.
                if (dzoomValue > m_cameraInfo.Dzoom.max) dzoomValue = m_cameraInfo.Dzoom.max;
                m_cameraInfo.Zoom.cur = ezoomValue;
                // Digital zoom is kept only when the lens zoom is at its maximum. With Zoom.max 10
                // and Dzoom.max 20, (10, 5) sends 15, (8, 5) sends 8, and (12, 99) sends 30.
                m_cameraInfo.Dzoom.cur = ezoomValue == m_cameraInfo.Zoom.max ? dzoomValue : 0;
                // Cached only. Control has no speed field.
                m_cameraInfo.ZoomSpeed.cur = speed;

                return Control(m_cameraInfo.Exposure.bright.cur, m_cameraInfo.Contrast.cur, m_cameraInfo.Saturation.cur, m_cameraInfo.Hue.cur, ConvertNetFocusMode(m_cameraInfo.focus.mode), m_cameraInfo.focus.value.cur, m_cameraInfo.Zoom.cur + m_cameraInfo.Dzoom.cur, m_cameraInfo.Sharpness.cur);
            }

            /// <summary>
            /// Zoom comes back as part of get_image, so this refreshes every image value, including
            /// the split into Zoom and Dzoom.
            /// </summary>
            public virtual void GetZoomInfo()
            {
                GetControlInfo();
            }

            /// <summary>
            /// Sends both flags from the cache, so changing flip does not reset mirror. SetMirror
            /// works the same way.
            /// </summary>
            public virtual bool SetFlip(bool enable)
            {
                m_cameraInfo.Flip = enable;
                return SetFlipMirror(m_cameraInfo.Flip, m_cameraInfo.Mirror);
            }

            public virtual bool SetMirror(bool enable)
            {

                m_cameraInfo.Mirror = enable;
                return SetFlipMirror(m_cameraInfo.Flip, m_cameraInfo.Mirror);
            }

            /// <summary>
            /// Caches the flag and sends set_img_cac on the session channel.
            /// </summary>
            public virtual bool SetCAC(bool enable)
            {
                m_cameraInfo.Cac = enable;
                JObject param = new JObject{
                    ["cmd"] = "set_img_cac",
                    ["set_img_cac"] = new JObject {
                        ["chnn"] = m_chnn,
                        ["cac"] = m_cameraInfo.Cac
                    }
                };

                return SetRequest(param);
            }

            /// <summary>
            /// The bool is cached in PowerlineFrequency and sent as flick. GetFlickStatus reads it
            /// back from img_flick_hz.
            /// </summary>
            public virtual bool SetFlick(bool enable)
            {
                m_cameraInfo.PowerlineFrequency = enable;
                JObject param = new JObject{
                    ["cmd"] = "set_img_flick_hz",
                    ["set_img_flick_hz"] = new JObject{
                        ["chnn"] = m_chnn,
                        ["flick"] = m_cameraInfo.PowerlineFrequency,
                    },
                };
                return SetRequest(param);
            }

            public virtual bool SetMonochrome(bool enable)
            {
                m_cameraInfo.Monochrome = enable; // mark: group color state
                // Monochrome is sent as saturation 0 without touching Saturation.cur. Turning
                // monochrome off therefore restores the stored saturation. While monochrome is on,
                // Control sends saturation 0 for every other setter too.
                var saturation = enable ? 0 : m_cameraInfo.Saturation.cur;

                return Control(m_cameraInfo.Exposure.bright.cur, m_cameraInfo.Contrast.cur, saturation, m_cameraInfo.Hue.cur, ConvertNetFocusMode(m_cameraInfo.focus.mode), m_cameraInfo.focus.value.cur, m_cameraInfo.Zoom.cur + m_cameraInfo.Dzoom.cur, m_cameraInfo.Sharpness.cur);
            }

            /// <summary>
            /// Caches the flag and sends it as demist with set_motor_demist.
            /// </summary>
            public virtual bool SetDefog(bool enable)
            {
                m_cameraInfo.Defog = enable;
                JObject param = new JObject
                {
                    ["cmd"] = "set_motor_demist",
                    ["set_motor_demist"] = new JObject
                    {
                        ["chnn"] = m_chnn,
                        ["demist"] = m_cameraInfo.Defog
                    }
                };

                return SetRequest(param);
            }

            /// <summary>
            /// The base class has no LED control, so it logs and returns false.
            /// </summary>
            public virtual bool SetLed(int index, int level)
            {
                LOG("Led not support!");
                return false;
            }

            /// <summary>
            /// Contrast, saturation, hue and sharpness each cache one value and then resend all
            /// eight image values through Control. A failure in one of them still leaves the cached
            /// value changed.
            /// </summary>
            public virtual bool SetContrastValue(int value)
            {
                m_cameraInfo.Contrast.cur = value;
                return Control(m_cameraInfo.Exposure.bright.cur, m_cameraInfo.Contrast.cur, m_cameraInfo.Saturation.cur, m_cameraInfo.Hue.cur, ConvertNetFocusMode(m_cameraInfo.focus.mode), m_cameraInfo.focus.value.cur, m_cameraInfo.Zoom.cur + m_cameraInfo.Dzoom.cur, m_cameraInfo.Sharpness.cur);
            }
            public virtual bool SetSaturationValue(int value)
            {
                m_cameraInfo.Saturation.cur = value;
                return Control(m_cameraInfo.Exposure.bright.cur, m_cameraInfo.Contrast.cur, m_cameraInfo.Saturation.cur, m_cameraInfo.Hue.cur, ConvertNetFocusMode(m_cameraInfo.focus.mode), m_cameraInfo.focus.value.cur, m_cameraInfo.Zoom.cur + m_cameraInfo.Dzoom.cur, m_cameraInfo.Sharpness.cur);
            }

            public virtual bool SetHueValue(int value)
            {
                m_cameraInfo.Hue.cur = value;
                return Control(m_cameraInfo.Exposure.bright.cur, m_cameraInfo.Contrast.cur, m_cameraInfo.Saturation.cur, m_cameraInfo.Hue.cur, ConvertNetFocusMode(m_cameraInfo.focus.mode), m_cameraInfo.focus.value.cur, m_cameraInfo.Zoom.cur + m_cameraInfo.Dzoom.cur, m_cameraInfo.Sharpness.cur);

            }

            public virtual bool SetSharpnessValue(int value)
            {
                m_cameraInfo.Sharpness.cur = value;
                return Control(m_cameraInfo.Exposure.bright.cur, m_cameraInfo.Contrast.cur, m_cameraInfo.Saturation.cur, m_cameraInfo.Hue.cur, ConvertNetFocusMode(m_cameraInfo.focus.mode), m_cameraInfo.focus.value.cur, m_cameraInfo.Zoom.cur + m_cameraInfo.Dzoom.cur, m_cameraInfo.Sharpness.cur);
            }

            /// <summary>
            /// Caches the level and sends set_img_hdr_gamma. The value is not checked against the
            /// gamma range.
            /// </summary>
            public virtual bool SetGammaValue(int value)
            {
                m_cameraInfo.gamma.cur = value;
                JObject param = new JObject
                {
                    ["cmd"] = "set_img_hdr_gamma",
                    ["set_img_hdr_gamma"] = new JObject
                    {
                        ["chnn"] = m_chnn,
                        ["level"] = m_cameraInfo.gamma.cur
                    }
                };

                return SetRequest(param);
            }

            /// <summary>
            /// Caches the level and sends set_img_drc. GetDRCRangeInfo fills the range it should
            /// fall within.
            /// </summary>
            public virtual bool SetDRCValue(int value)
            {
                m_cameraInfo.Drc.cur = value;
                JObject param = new JObject{
                    ["cmd"] = "set_img_drc",
                    ["set_img_drc"] = new JObject{
                        ["chnn"] = m_chnn,
                        ["drc"] = m_cameraInfo.Drc.cur
                    }
                };
                return SetRequest(param);
            }

            /// <summary>
            /// Restores defaults only for contrast, saturation, hue and sharpness. Brightness,
            /// focus and zoom keep their current values. The cached .cur values follow the
            /// defaults, so a later setter resends them.
            /// </summary>
            public virtual bool SetImageDefault()
            {
                // The focus mode is converted before the defaults are applied, so the current mode
                // is kept in the request.
                var focusMode = ConvertNetFocusMode(m_cameraInfo.focus.mode);
                m_cameraInfo.Contrast.cur = m_cameraInfo.Contrast.def;
                m_cameraInfo.Saturation.cur = m_cameraInfo.Saturation.def;
                m_cameraInfo.Hue.cur = m_cameraInfo.Hue.def;
                m_cameraInfo.Sharpness.cur = m_cameraInfo.Sharpness.def;
                return Control(m_cameraInfo.Exposure.bright.cur, m_cameraInfo.Contrast.def, m_cameraInfo.Saturation.def, m_cameraInfo.Hue.def, focusMode,
                                m_cameraInfo.focus.value.cur, m_cameraInfo.Zoom.cur + m_cameraInfo.Dzoom.cur, m_cameraInfo.Sharpness.def);
            }

            /// <summary>
            /// The scene mode is an int passed through unchanged. GetSceneInfo reads it back from
            /// img_mode.
            /// </summary>
            public virtual bool SetScene(int mode)
            {
                m_cameraInfo.SceneMode = mode;
                JObject param = new JObject
                {
                    ["cmd"] = "set_img_mode",
                    ["set_img_mode"] = new JObject
                    {
                        ["chnn"] = m_chnn,
                        ["mode"] = m_cameraInfo.SceneMode
                    }
                };

                return SetRequest(param);
            }

            /// <summary>
            /// The base class has no colour-temperature control, so it prints a note to the console
            /// and returns false.
            /// </summary>
            public virtual bool SetWbTemperature(int temperature)
            {
                Console.WriteLine("Current camera does not support setting wb temperature");
                return false;
            }

            /// <summary>
            /// Stops the stream that RequestStream opened on the same channel and index. Close
            /// sends it before unbinding the decoder.
            /// </summary>
            public bool CloseStream()
            {
                JObject param = new JObject
                {
                    ["cmd"] = "close_stream",
                    ["close_stream"] = new JObject
                    {
                        ["chnn"] = m_chnn,
                        ["idx"] = m_idx,
                    }
                };
                return SetRequest(param);
            }

            /// <summary>
            /// Every argument goes out as given under set_ipv4, with no validation. The cache is
            /// not updated, so GetIpv4Info is needed to see the result.
            /// </summary>
            public bool SetIpv4(bool dhcp, string ip, string gateway, string netmask, string dns1, string dns2, string mac)
            {
                JObject param = new JObject
                {
                    ["cmd"] = "set_ipv4",
                    ["set_ipv4"] = new JObject
                    {
                        ["chnn"] = m_chnn,
                        ["dhcp"] = dhcp,
                        ["ip"] = ip,
                        ["gateway"] = gateway,
                        ["netmask"] = netmask,
                        ["dns1"] = dns1,
                        ["dns2"] = dns2,
                        ["mac"] = mac
                    }
                };

                return SetRequest(param);
            }

            /// <summary>
            /// Same layout as SetIpv4, but sent as set_wireless_ipv4 for the wireless interface.
            /// </summary>
            public bool SetWirelessIPv4(bool dhcp, string ip, string gateway, string netmask, string dns1, string dns2, string mac)
            {
                JObject param = new JObject
                {
                    ["cmd"] = "set_wireless_ipv4",
                    ["set_wireless_ipv4"] = new JObject
                    {
                        ["chnn"] = m_chnn,
                        ["dhcp"] = dhcp,
                        ["ip"] = ip,
                        ["gateway"] = gateway,
                        ["netmask"] = netmask,
                        ["dns1"] = dns1,
                        ["dns2"] = dns2,
                        ["mac"] = mac
                    }
                };

                return SetRequest(param);
            }

            public bool SetWireless(string type, string net, string apSsid, string apPasswd, string staSsid, string staPasswd, string enc)
            {
                // The comparison ignores case, so ap and Ap also select the AP pair. Any other
                // type uses the STA pair, and a null type throws here.
                bool isAp = type.Equals("AP", StringComparison.OrdinalIgnoreCase);
                string ssid = isAp ? apSsid : staSsid;
                string passwd = isAp ? apPasswd : staPasswd;
                // The active pair is sent as ssid and passwd, and both full pairs are sent as
                // well.
                JObject param = new JObject
                {
                    ["cmd"] = "set_wireless",
                    ["set_wireless"] = new JObject
                    {
                        ["chnn"] = m_chnn,
                        ["type"] = type,
                        ["net"] = net,
                        ["ssid"] = ssid,
                        ["passwd"] = passwd,
                        ["ap_ssid"] = apSsid,
                        ["ap_passwd"] = apPasswd,
                        ["sta_ssid"] = staSsid,
                        ["sta_passwd"] = staPasswd,
                        ["enc"] = enc
                    }
                };

                return SetRequest(param);
            }

            /// <summary>
            /// Starts a firmware upgrade from a file path without using the session. Id 0 is passed
            /// and ip, port and credentials travel in the request instead. GetUpgradeStatus queries
            /// status_upgrade with the same ip and port.
            /// </summary>
            public bool Upgrade(string upgradeFilePath)
            {
                JObject param = new JObject
                {
                    ["cmd"] = "upgrade",
                    ["ip"] = m_cameraSettings.netInfo.Ip,
                    ["port"] = m_cameraSettings.netInfo.Port,
                    ["path"] = upgradeFilePath,
                    ["upgrade"] = new JObject
                    {
                        ["username"] = m_cameraSettings.netInfo.Username,
                        ["passwd"] = m_cameraSettings.netInfo.Password
                    }
                };

                var requestStr = param.ToString(Newtonsoft.Json.Formatting.None);
                // Like SetRequest, success needs both a zero return and a zero code in the reply.
                var ret = l_sdk_request(0, requestStr, out var resultPtr);
                if (resultPtr == IntPtr.Zero)
                    return false;

                var resultJson = Marshal.PtrToStringAnsi(resultPtr);
                l_sdk_free(resultPtr);

                var jObject = JObject.Parse(resultJson);
                var code = jObject[param["cmd"].ToString()]["code"].ToObject<int>();
                return ret == 0 && code == 0;

            }

            /// <summary>
            /// Builds the single set_image command that carries eight image values at once. Every
            /// caller passes the cached values for the fields it is not changing.
            /// </summary>
            private bool Control(int bright, int contrast, int saturation, int hue, int focusMode, int focusValue, int zoomValue, int sharpness)
            {
                JObject param = new JObject
                {
                    ["cmd"] = "set_image",
                    ["set_image"] = new JObject
                    {
                        ["chnn"] = m_chnn,
                        ["bright"] = bright,
                        ["contrast"] = contrast,
                        ["saturation"] = m_cameraInfo.Monochrome ? 0 : saturation,
                        ["hue"] = hue,
                        ["focus_mode"] = focusMode,
                        ["focus_value"] = focusValue,
                        ["ezoom_value"] = zoomValue,
                        ["sharpness"] = sharpness
                    }
                };

                return SetRequest(param);
            }

            /// <summary>
            /// Sends the encoding parameters as given. Open and ChangeStreamSettings pass lowercase
            /// mjpeg or h264 as the format and apply the bitrate cap first.
            /// </summary>
            private bool SetStream(string streamFormat, string rcMode, string resolution, string quality, int frameRate, int bitrate, int keyFrameInterval)
            {
                JObject param = new JObject
                {
                    ["cmd"] = "set_stream",
                    ["set_stream"] = new JObject
                    {
                        ["chnn"] = m_chnn,
                        ["idx"] = m_idx,
                        ["fmt"] = streamFormat,
                        ["rc_mode"] = rcMode,
                        ["wh"] = resolution,
                        ["quality"] = quality,
                        ["frame_rate"] = frameRate,
                        ["bitrate"] = bitrate,
                        ["i_interval"] = keyFrameInterval
                    }
                };
                LOG("setStream: " + param.ToString(Newtonsoft.Json.Formatting.None));
                return SetRequest(param);
            }

            /// <summary>
            /// Starts the stream on m_chnn and m_idx. Open treats a failure here as fatal and
            /// unbinds and closes the decoder.
            /// </summary>
            private bool RequestStream()
            {
                JObject param = new JObject
                {
                    ["cmd"] = "open_stream",
                    ["open_stream"] = new JObject
                    {
                        ["chnn"] = m_chnn,
                        ["idx"] = m_idx
                    }
                };
                return SetRequest(param);
            }

            /// <summary>
            /// An unknown exposure mode is sent as expo_type -1.
            /// </summary>
            private bool SetMEExposure(ExposureMode mode, int gain, int shutterTime)
            {
                int netMode = ConvertNetExposureMode(mode);
                JObject param = new JObject
                {
                    ["cmd"] = "set_img_meexposure",
                    ["set_img_meexposure"] = new JObject
                    {
                        ["chnn"] = m_chnn,
                        ["expo_type"] = netMode,
                        ["shuttertime"] = shutterTime,
                        ["a_gain"] = gain,
                    }
                };
                return SetRequest(param);
            }

            /// <summary>
            /// Note the argument order flip, mirror. GetFlipMirrorStatus returns its out values in
            /// the order mirror, flip.
            /// </summary>
            public bool SetFlipMirror(bool flip, bool mirror)
            {
                JObject param = new JObject
                {
                    ["cmd"] = "set_img_mirror_flip",
                    ["set_img_mirror_flip"] = new JObject
                    {
                        ["chnn"] = m_chnn,
                        ["flip"] = flip,
                        ["mirror"] = mirror
                    }
                };
                return SetRequest(param);
            }

            /// <summary>
            /// Fills def, min and max for image, focus region, manual exposure, white balance,
            /// gamma and DRC. Zoom ranges are not among them.
            /// </summary>
            public virtual void GetRangeInfo()
            {
                GetControlRangeInfo();
                GetFocusRegionRangeInfo();
                GetMExposureRangeInfo();
                GetWbRangeInfo();
                GetGammaRangeInfo();
                GetDRCRangeInfo();
            }

            /// <summary>
            /// Refreshes every value carried by set_image from a get_image reply. An exception
            /// partway leaves the fields read so far updated.
            /// </summary>
            public void GetControlInfo()
            {
                var jObject = GetControlInfoJson();
                if (jObject == null) return;

                try
                {
                    int focusMode = jObject["get_image"]["focus_mode"].ToObject<int>();
                    m_cameraInfo.focus.mode = ConvertFromNetFocusMode(focusMode);
                    m_cameraInfo.focus.value.cur = jObject["get_image"]["focus_value"].ToObject<int>();
                    m_cameraInfo.Exposure.bright.cur = jObject["get_image"]["bright"].ToObject<int>();
                    m_cameraInfo.Contrast.cur = jObject["get_image"]["contrast"].ToObject<int>();
                    m_cameraInfo.Saturation.cur = jObject["get_image"]["saturation"].ToObject<int>();

                    // Monochrome is inferred, not read. A camera at saturation 0 is treated as
                    // monochrome, and because Saturation.cur is then also 0, turning monochrome
                    // off still sends saturation 0.
                    m_cameraInfo.Monochrome = m_cameraInfo.Saturation.cur == 0;

                    m_cameraInfo.Hue.cur = jObject["get_image"]["hue"].ToObject<int>();
                    m_cameraInfo.Sharpness.cur = jObject["get_image"]["sharpness"].ToObject<int>();
                    m_cameraInfo.Zoom.cur = jObject["get_image"]["ezoom_value"].ToObject<int>();
                    // Reverses the sum that SetZoom sends. Example: Zoom.max 10 and ezoom_value 13
                    // give Zoom 10 and Dzoom 3. Zoom.max is never set by the range queries shown
                    // here, so this split is only as good as the max already held in m_cameraInfo.
                    // When the value is at or below max, Dzoom is 0.
                    if (m_cameraInfo.Zoom.cur > m_cameraInfo.Zoom.max)
                    {
                        m_cameraInfo.Dzoom.cur = m_cameraInfo.Zoom.cur - m_cameraInfo.Zoom.max;
                        m_cameraInfo.Zoom.cur = m_cameraInfo.Zoom.max;
                    }
                    else
                    {
                        m_cameraInfo.Dzoom.cur = 0;
                    }
                }
                catch (Exception ex)
                {
                    LOG("json throw an error:" + ex.Message);
                    return;
                }
            }

            /// <summary>
            /// Parses the wireless reply into ipInfo. Two layouts are accepted: separate ap_ and
            /// sta_ fields, or a single ssid and passwd pair that is copied into the slots for the
            /// active type.
            /// </summary>
            public virtual void GetWirelessInfo()
            {

                JObject jObject = GetWirelessInfoJson();
                if (jObject == null) return;
                
                try
                {
                    var wirelessJson = jObject["wireless"];
                    if (wirelessJson == null)
                        throw new Exception("Wireless data is missing in JSON.");
                    
                    // A missing type leaves wirelessType null, which the next check treats as STA.
                    m_cameraInfo.ipInfo.wirelessType = wirelessJson.Value<string>("type");

                    m_cameraInfo.ipInfo.wirelessNet = wirelessJson.Value<string>("net");

                    // This comparison is exact and case-sensitive, unlike the one in SetWireless.
                    // A reply type of ap is handled as STA here.
                    bool isAp = (m_cameraInfo.ipInfo.wirelessType == "AP");

                    // The presence of ap_ssid selects the layout with both pairs. The active ssid
                    // and passwd are then taken from the pair that matches the type.
                    if (wirelessJson["ap_ssid"] != null)
                    {
                        m_cameraInfo.ipInfo.wirelessApSsid = wirelessJson.Value<string>("ap_ssid");
                        m_cameraInfo.ipInfo.wirelessApPasswd = wirelessJson.Value<string>("ap_passwd");
                        m_cameraInfo.ipInfo.wirelessStaSsid = wirelessJson.Value<string>("sta_ssid");
                        m_cameraInfo.ipInfo.wirelessStaPasswd = wirelessJson.Value<string>("sta_passwd");

                        if (isAp)
                        {
                            m_cameraInfo.ipInfo.wirelessSsid = m_cameraInfo.ipInfo.wirelessApSsid;
                            m_cameraInfo.ipInfo.wirelessPasswd = m_cameraInfo.ipInfo.wirelessApPasswd;
                        }
                        else
                        {
                            m_cameraInfo.ipInfo.wirelessSsid = m_cameraInfo.ipInfo.wirelessStaSsid;
                            m_cameraInfo.ipInfo.wirelessPasswd = m_cameraInfo.ipInfo.wirelessStaPasswd;
                        }
                    }
                    else
                    {
                        // In the single-pair layout, only the slots for the active type are
                        // filled. The other type's fields keep their earlier values.
                        m_cameraInfo.ipInfo.wirelessSsid = wirelessJson.Value<string>("ssid");
                        m_cameraInfo.ipInfo.wirelessPasswd = wirelessJson.Value<string>("passwd");

                        if (isAp)
                        {
                            m_cameraInfo.ipInfo.wirelessApSsid = m_cameraInfo.ipInfo.wirelessSsid;
                            m_cameraInfo.ipInfo.wirelessApPasswd = m_cameraInfo.ipInfo.wirelessPasswd;
                        }
                        else
                        {
                            m_cameraInfo.ipInfo.wirelessStaSsid = m_cameraInfo.ipInfo.wirelessSsid;
                            m_cameraInfo.ipInfo.wirelessStaPasswd = m_cameraInfo.ipInfo.wirelessPasswd;
                        }
                    }

                    // Encryption is logged but not stored in the cache.
                    string enc = wirelessJson.Value<string>("enc");
                    LOG("Wireless Encryption: " + enc);
                }
                catch (Exception ex)
                {
                    // This writes to the error stream whether or not logging is enabled, and the
                    // reply is then not logged.
                    Console.Error.WriteLine("GetWirelessInfo failed, JSON error: " + ex.Message);
                    return;
                }

                // Logs a copy of the reply with the three password fields removed, leaving the
                // cached reply fields untouched.
                var logJson = (JObject)jObject.DeepClone();
                if (logJson["wireless"] is JObject logWireless)
                {
                    logWireless.Remove("passwd");
                    logWireless.Remove("ap_passwd");
                    logWireless.Remove("sta_passwd");
                }
                LOG("getWirelessInfo: " + logJson.ToString());
            }

            /// <summary>
            /// Copies the wireless IPv4 fields into ipInfo. Missing fields become null, and a
            /// missing dhcp becomes false.
            /// </summary>
            public virtual void GetWirelessIpv4Info()
            {
                JObject jObject = GetWirelessIpv4InfoJson();
                if (jObject == null) return;

                try
                {
                    var wirelessIpv4Json = jObject["wireless_ipv4"];
                    if (wirelessIpv4Json == null)
                        throw new Exception("Wireless IPv4 data is missing in JSON.");

                    m_cameraInfo.ipInfo.wirelessDhcp = wirelessIpv4Json["dhcp"]?.ToObject<bool>() ?? false;

                    m_cameraInfo.ipInfo.wirelessIp = wirelessIpv4Json["ip"]?.ToString();

                    m_cameraInfo.ipInfo.wirelessGateway = wirelessIpv4Json["gateway"]?.ToString();

                    m_cameraInfo.ipInfo.wirelessNetmask = wirelessIpv4Json["netmask"]?.ToString();

                    m_cameraInfo.ipInfo.wirelessDns1 = wirelessIpv4Json["dns1"]?.ToString();

                    m_cameraInfo.ipInfo.wirelessDns2 = wirelessIpv4Json["dns2"]?.ToString();

                    m_cameraInfo.ipInfo.wirelessMac = wirelessIpv4Json["mac"]?.ToString();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("GetWirelessIpv4Info failed, JSON error: " + ex.Message);
                    return;
                }

                LOG("GetWirelessIpv4Info: " + jObject.ToString());
            }

            /// <summary>
            /// Reads only the focus mode and value from get_image. There is no null check or try
            /// here, so a failed query ends in an exception at the caller instead of a logged
            /// return.
            /// </summary>
            internal virtual void GetFocusInfo()
            {
                JObject jObject = GetControlInfoJson();

                int focusMode = jObject["get_image"]["focus_mode"].ToObject<int>();
                m_cameraInfo.focus.mode = ConvertFromNetFocusMode(focusMode);
                m_cameraInfo.focus.value.cur = jObject["get_image"]["focus_value"].ToObject<int>();
            }

            /// <summary>
            /// Each call sends a fresh get_image and updates both the focus mode and the focus
            /// value. Failures throw as in GetFocusInfo.
            /// </summary>
            public int GetFocusValue()
            {
                JObject jObject = GetControlInfoJson();

                int focusMode = jObject["get_image"]["focus_mode"].ToObject<int>();
                m_cameraInfo.focus.mode = ConvertFromNetFocusMode(focusMode);
                m_cameraInfo.focus.value.cur = jObject["get_image"]["focus_value"].ToObject<int>();
                return m_cameraInfo.focus.value.cur;
            }

            /// <summary>
            /// Same query as GetFocusValue, but returns the mode. Callers that need both values can
            /// use GetFocusInfo and read the cache instead of making two requests.
            /// </summary>
            public FocusMode GetFocusMode()
            {
                JObject jObject = GetControlInfoJson();

                int focusMode = jObject["get_image"]["focus_mode"].ToObject<int>();
                m_cameraInfo.focus.mode = ConvertFromNetFocusMode(focusMode);
                m_cameraInfo.focus.value.cur = jObject["get_image"]["focus_value"].ToObject<int>();
                return m_cameraInfo.focus.mode;
            }

            /// <summary>
            /// Needs two queries. Brightness comes from get_image and mode, shutter time and gain
            /// from img_meexposure. If either query fails, nothing is updated.
            /// </summary>
            public virtual void GetExposureInfo()
            {
                var jObject = GetExposureInfoJson();
                if (jObject == null) return;
                var controlJObject = GetControlInfoJson();
                if (controlJObject == null) return;

                try
                {
                    m_cameraInfo.Exposure.bright.cur = controlJObject["get_image"]["bright"].ToObject<int>();
                    var exposureMode = jObject["img_meexposure"]["expo_type"].ToObject<int>();
                    m_cameraInfo.Exposure.mode = ConvertFromNetExposureMode(exposureMode);
                    m_cameraInfo.Exposure.time.cur = jObject["img_meexposure"]["shuttertime"].ToObject<int>();
                    m_cameraInfo.Exposure.gain.cur = jObject["img_meexposure"]["a_gain"].ToObject<int>();
                }
                catch (Exception ex)
                {
                    LOG("json throw an error:" + ex.Message);
                    return;
                }
            }

            /// <summary>
            /// Reads the awb string and maps it, so any value other than manual becomes auto.
            /// </summary>
            public virtual void GetWbMode()
            {
                JObject jObject = GetWbModeJson();
                if (jObject == null) return;

                try
                {
                    var awbMode = jObject["img_awb"]["awb"].ToString();
                    m_cameraInfo.WhiteBalance.mode = ConvertFromNetWhiteBalanceMode(awbMode);
                }
                catch (Exception ex)
                {
                    LOG("json throw an error:" + ex.Message);
                    return;
                }
            }

            /// <summary>
            /// The mode query runs first and stands on its own, so the mode can update even when
            /// the gains query fails.
            /// </summary>
            public virtual void GetWbInfo()
            {
                GetWbMode();

                JObject jObject = GetWbInfoJson();
                if (jObject == null) return;

                try
                {
                    // The cached green gain is read from gb here, while GetWbRangeInfo takes
                    // green's default and range from gr.
                    m_cameraInfo.WhiteBalance.red.cur = jObject["info_img_awb"]["r"].ToObject<int>();
                    m_cameraInfo.WhiteBalance.green.cur = jObject["info_img_awb"]["gb"].ToObject<int>();
                    m_cameraInfo.WhiteBalance.blue.cur = jObject["info_img_awb"]["b"].ToObject<int>();
                }
                catch (Exception ex)
                {
                    LOG("json throw an error:" + ex.Message);
                    return;
                }
            }

            /// <summary>
            /// Both outs are false on any failure, and the cache then keeps its previous values. On
            /// success the cache and the outs hold the same values.
            /// </summary>
            public void GetFlipMirrorStatus(out bool mirror, out bool flip)
            {
                var jObject = GetFlipMirrorStatusJson();
                if (jObject == null)
                {
                    mirror = false;
                    flip = false;
                    return;
                }

                try
                {
                    m_cameraInfo.Mirror = jObject["img_mirror_flip"]["mirror"].ToObject<bool>();
                    m_cameraInfo.Flip = jObject["img_mirror_flip"]["flip"].ToObject<bool>();
                    mirror = m_cameraInfo.Mirror;
                    flip = m_cameraInfo.Flip;
                }
                catch (System.Exception ex)
                {
                    LOG("json throw an error:" + ex.Message);
                    mirror = false;
                    flip = false;
                    return;
                }
            }

            /// <summary>
            /// Failures are logged and leave PowerlineFrequency unchanged.
            /// </summary>
            public void GetFlickStatus()
            {
                var jObject = GetFlickStatusJson();
                if (jObject == null) return;

                try
                {
                    m_cameraInfo.PowerlineFrequency = jObject["img_flick_hz"]["flick"].ToObject<bool>();
                }
                catch (System.Exception ex)
                {
                    LOG("json throw an error:" + ex.Message);
                }
            }

            /// <summary>
            /// gammaVal is zeroed first, so callers see 0 whenever the result is false.
            /// </summary>
            public bool GetGammaValue(out int gammaVal)
            {
                JObject jObject = GetGammaValueJson();
                gammaVal = 0;
                if (jObject == null)
                {
                    return false;
                }

                try
                {
                    m_cameraInfo.gamma.cur = jObject["img_hdr_gamma"]["level"].ToObject<int>();
                    gammaVal = m_cameraInfo.gamma.cur;
                    return true;
                }
                catch (Exception ex)
                {
                    LOG("json throw an error:" + ex.Message);
                    return false;
                }
            }

            /// <summary>
            /// Reads demist from motor_demist into Defog. Failures leave Defog unchanged.
            /// </summary>
            public virtual void GetDefogStatus()
            {
                JObject jObject = GetDefogStatusJson();
                if (jObject == null) return;
                try
                {
                    m_cameraInfo.Defog = jObject["motor_demist"]["demist"].ToObject<bool>();
                }
                catch (System.Exception ex)
                {
                    LOG("json throw an error:" + ex.Message);
                }
            }

            public void GetDRCInfo()
            {
                JObject jObject = GetDRCInfoJson();
                if (jObject == null) return;
                try
                {
                    // The explicit cast throws if drc is missing or not a number. The catch logs
                    // that and leaves Drc.cur unchanged.
                    m_cameraInfo.Drc.cur = (int)jObject["img_drc"]["drc"];
                }
                catch (System.Exception ex)
                {
                    LOG("getDRCInfo failed, throw an error: " + ex.Message);
                }
            }

            /// <summary>
            /// Sends chnn and idx, although the range query in GetDRCRangeInfoJson sends chnn only.
            /// </summary>
            public JObject GetDRCInfoJson()
            {
                JObject param = new JObject{
                            ["cmd"] = "img_drc",
                            ["img_drc"] = new JObject{
                                ["chnn"] = m_chnn,
                                ["idx"] =  m_idx
                            }
                        };
                return GetRequest(param);
            }

            /// <summary>
            /// Reads cac as a bool. A null reply returns early, and a bad field is logged.
            /// </summary>
            public void GetCACInfo()
            {
                JObject jObject = GetCACInfoJson();

                if (jObject == null) return;
                try
                {
                    m_cameraInfo.Cac = (bool)jObject["img_cac"]["cac"];
                }
                catch (System.Exception ex)
                {
                    LOG("getCACInfo failed, throw an error: " + ex.Message);
                }
            }

            public JObject GetCACInfoJson()
            {
                JObject param = new JObject{
                            ["cmd"] = "img_cac",
                            ["img_cac"] = new JObject{
                                ["chnn"] = m_chnn,
                                ["idx"] =  m_idx
                            }
                        };
                return GetRequest(param);
            }

            /// <summary>
            /// Reads the scene mode into SceneMode. A missing or non-numeric mode is logged and the
            /// old value is kept.
            /// </summary>
            public virtual void GetSceneInfo()
            {

                var jObject = GetSceneInfoJson();
                if (jObject == null) return;
                try
                {
                    m_cameraInfo.SceneMode = (int)jObject["img_mode"]["mode"];
                }
                catch (System.Exception ex)
                {
                    LOG("getSceneInfo failed, throw an error: " + ex.Message);
                }
            }

            public JObject GetSceneInfoJson()
            {
                JObject param = new JObject{
                            ["cmd"] = "img_mode",
                            ["img_mode"] = new JObject{
                                ["chnn"] = m_chnn,
                                ["idx"] =  m_idx
                            }
                        };

                return GetRequest(param);
            }

            /// <summary>
            /// Fills dhcp, ip, gateway, netmask and the two DNS servers. No MAC address is read
            /// here, unlike GetWirelessIpv4Info.
            /// </summary>
            public virtual void GetIpv4Info()
            {
                JObject jObject = GetIpv4InfoJson();

                if (jObject == null) return;

                try
                {
                    var ipv4Json = jObject["ipv4"];
                    if (ipv4Json == null)
                        throw new Exception("IPv4 data is missing in JSON.");

                    // A missing dhcp counts as false. The other fields become null when they are
                    // absent.
                    m_cameraInfo.ipInfo.dhcp = ipv4Json["dhcp"]?.ToObject<bool>() ?? false;

                    m_cameraInfo.ipInfo.ip = ipv4Json["ip"]?.ToString();

                    m_cameraInfo.ipInfo.gateway = ipv4Json["gateway"]?.ToString();

                    m_cameraInfo.ipInfo.netmask = ipv4Json["netmask"]?.ToString();

                    m_cameraInfo.ipInfo.dns1 = ipv4Json["dns1"]?.ToString();

                    m_cameraInfo.ipInfo.dns2 = ipv4Json["dns2"]?.ToString();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("GetIpv4Info failed, JSON error: " + ex.Message);
                    return;
                }

                LOG("GetIpv4Info: " + jObject.ToString());
            }

            /// <summary>
            /// Reads defaults and ranges for brightness, hue, contrast, saturation, sharpness and
            /// focus value. A null reply has no separate check: the first lookup throws, and the
            /// catch turns that into a logged false.
            /// </summary>
            public bool GetControlRangeInfo()
            {
                try
                {
                    var jObject = GetControlRangeInfoJson();

                    // Defaults sit directly under default_image and ranges under
                    // default_image.range. For example, brightness comes from default_image.bright
                    // and default_image.range.bright.min and max.
                    m_cameraInfo.Exposure.bright.def = jObject["default_image"]["bright"].Value<int>();
                    m_cameraInfo.Exposure.bright.min = jObject["default_image"]["range"]["bright"]["min"].Value<int>();
                    m_cameraInfo.Exposure.bright.max = jObject["default_image"]["range"]["bright"]["max"].Value<int>();

                    m_cameraInfo.Hue.def = jObject["default_image"]["hue"].Value<int>();
                    m_cameraInfo.Hue.min = jObject["default_image"]["range"]["hue"]["min"].Value<int>();
                    m_cameraInfo.Hue.max = jObject["default_image"]["range"]["hue"]["max"].Value<int>();

                    m_cameraInfo.Contrast.def = jObject["default_image"]["contrast"].Value<int>();
                    m_cameraInfo.Contrast.min = jObject["default_image"]["range"]["contrast"]["min"].Value<int>();
                    m_cameraInfo.Contrast.max = jObject["default_image"]["range"]["contrast"]["max"].Value<int>();

                    m_cameraInfo.Saturation.def = jObject["default_image"]["saturation"].Value<int>();
                    m_cameraInfo.Saturation.min = jObject["default_image"]["range"]["saturation"]["min"].Value<int>();
                    m_cameraInfo.Saturation.max = jObject["default_image"]["range"]["saturation"]["max"].Value<int>();

                    m_cameraInfo.Sharpness.def = jObject["default_image"]["sharpness"].Value<int>();
                    m_cameraInfo.Sharpness.min = jObject["default_image"]["range"]["sharpness"]["min"].Value<int>();
                    m_cameraInfo.Sharpness.max = jObject["default_image"]["range"]["sharpness"]["max"].Value<int>();

                    m_cameraInfo.focus.value.def = jObject["default_image"]["focus_value"].Value<int>();
                    m_cameraInfo.focus.value.min = jObject["default_image"]["range"]["focus_value"]["min"].Value<int>();
                    m_cameraInfo.focus.value.max = jObject["default_image"]["range"]["focus_value"]["max"].Value<int>();
                }
                catch (Exception ex)
                {
                    LOG("getControlRangeInfo failed, " + ex.Message);
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Sends only chnn. The reply feeds GetControlRangeInfo.
            /// </summary>
            private JObject GetControlRangeInfoJson()
            {
                JObject param = new JObject { ["cmd"] = "default_image", ["default_image"] = new JObject { ["chnn"] = m_chnn } };
                return GetRequest(param);

            }

            /// <summary>
            /// A null reply or a missing field throws inside the try, is logged, and leaves the
            /// fields read so far set.
            /// </summary>
            public void GetFocusRegionRangeInfo()
            {
                var jObject = GetFocusRegionRangeInfoJson();

                try
                {
                    m_cameraInfo.focus.region.X.def = jObject["default_img_roi"]["roi_x"].Value<int>();
                    m_cameraInfo.focus.region.X.min = jObject["default_img_roi"]["range"]["roi_x"]["min"].Value<int>();
                    m_cameraInfo.focus.region.X.max = jObject["default_img_roi"]["range"]["roi_x"]["max"].Value<int>();
                    m_cameraInfo.focus.region.Y.def = jObject["default_img_roi"]["roi_y"].Value<int>();
                    m_cameraInfo.focus.region.Y.min = jObject["default_img_roi"]["range"]["roi_y"]["min"].Value<int>();
                    m_cameraInfo.focus.region.Y.max = jObject["default_img_roi"]["range"]["roi_y"]["max"].Value<int>();
                }
                catch (Exception ex)
                {
                    LOG("GetFocusRegionRangeInfo failed, " + ex.Message);
                }
            }

            public JObject GetFocusRegionRangeInfoJson()
            {
                JObject param = new JObject { ["cmd"] = "default_img_roi", ["default_img_roi"] = new JObject { ["chnn"] = m_chnn } };
                return GetRequest(param);
            }

            /// <summary>
            /// Fills the defaults and ranges for gain and shutter time from default_img_meexposure.
            /// SetExposure does not clamp against them.
            /// </summary>
            public void GetMExposureRangeInfo()
            {
                var jObject = GetMExposureRangeInfoJson();

                try
                {
                    m_cameraInfo.Exposure.gain.def = jObject["default_img_meexposure"]["a_gain"].Value<int>();
                    m_cameraInfo.Exposure.gain.min = jObject["default_img_meexposure"]["range"]["a_gain"]["min"].Value<int>();
                    m_cameraInfo.Exposure.gain.max = jObject["default_img_meexposure"]["range"]["a_gain"]["max"].Value<int>();
                    m_cameraInfo.Exposure.time.def = jObject["default_img_meexposure"]["shuttertime"].Value<int>();
                    m_cameraInfo.Exposure.time.min = jObject["default_img_meexposure"]["range"]["shuttertime"]["min"].Value<int>();
                    m_cameraInfo.Exposure.time.max = jObject["default_img_meexposure"]["range"]["shuttertime"]["max"].Value<int>();
                }
                catch (Exception ex)
                {
                    LOG("getMExposureRangeInfo failed: " + ex.Message);
                }
            }

            public JObject GetMExposureRangeInfoJson()
            {
                JObject param = new JObject { ["cmd"] = "default_img_meexposure", ["default_img_meexposure"] = new JObject { ["chnn"] = m_chnn } };
                return GetRequest(param);
            }

            /// <summary>
            /// Green's default and range are taken from gr, while SetWb sends one value as both gb
            /// and gr.
            /// </summary>
            public void GetWbRangeInfo()
            {
                var jObject = GetWbRangeInfoJson();

                try
                {
                    m_cameraInfo.WhiteBalance.red.def = jObject["default_img_awb"]["r"].Value<int>();
                    m_cameraInfo.WhiteBalance.red.min = jObject["default_img_awb"]["range"]["r"]["min"].Value<int>();
                    m_cameraInfo.WhiteBalance.red.max = jObject["default_img_awb"]["range"]["r"]["max"].Value<int>();

                    m_cameraInfo.WhiteBalance.green.def = jObject["default_img_awb"]["gr"].Value<int>();
                    m_cameraInfo.WhiteBalance.green.min = jObject["default_img_awb"]["range"]["gr"]["min"].Value<int>();
                    m_cameraInfo.WhiteBalance.green.max = jObject["default_img_awb"]["range"]["gr"]["max"].Value<int>();

                    m_cameraInfo.WhiteBalance.blue.def = jObject["default_img_awb"]["b"].Value<int>();
                    m_cameraInfo.WhiteBalance.blue.min = jObject["default_img_awb"]["range"]["b"]["min"].Value<int>();
                    m_cameraInfo.WhiteBalance.blue.max = jObject["default_img_awb"]["range"]["b"]["max"].Value<int>();
                }
                catch (Exception ex)
                {
                    LOG("getWbRangeInfo failed: " + ex.Message);
                }
            }

            public JObject GetWbRangeInfoJson()
            {
                JObject param = new JObject { ["cmd"] = "default_img_awb", ["default_img_awb"] = new JObject { ["chnn"] = m_chnn } };
                return GetRequest(param);
            }

            /// <summary>
            /// Uses explicit casts like GetDRCRangeInfo. A missing field throws and is logged.
            /// </summary>
            public void GetGammaRangeInfo()
            {
                var jObject = GetGammaRangeInfoJson();

                try
                {
                    m_cameraInfo.gamma.def = (int)jObject["default_img_hdr_gamma"]["level"];
                    m_cameraInfo.gamma.min = (int)jObject["default_img_hdr_gamma"]["range"]["level"]["min"];
                    m_cameraInfo.gamma.max = (int)jObject["default_img_hdr_gamma"]["range"]["level"]["max"];
                }
                catch (Exception ex)
                {
                    LOG("getGammaRangeInfoJson failed, " + ex.Message);
                }
            }

            public JObject GetGammaRangeInfoJson()
            {
                JObject param = new JObject { ["cmd"] = "default_img_hdr_gamma", ["default_img_hdr_gamma"] = new JObject { ["chnn"] = m_chnn } };
                return GetRequest(param);
            }

            public void GetDRCRangeInfo()
            {
                var jObject = GetDRCRangeInfoJson();

                try
                {
                    m_cameraInfo.Drc.def = (int)jObject["default_img_drc"]["drc"];
                    m_cameraInfo.Drc.min = (int)jObject["default_img_drc"]["range"]["drc"]["min"];
                    m_cameraInfo.Drc.max = (int)jObject["default_img_drc"]["range"]["drc"]["max"];
                }
                catch (Exception ex)
                {
                    LOG("getDRCRangeInfoJson failed, " + ex.Message);
                }
            }

            public JObject GetDRCRangeInfoJson()
            {
                JObject param = new JObject { ["cmd"] = "default_img_drc", ["default_img_drc"] = new JObject { ["chnn"] = m_chnn } };

                return GetRequest(param);
            }

            /// <summary>
            /// Returns the raw colour-temperature range reply, or null. NetCamera itself does not
            /// parse it.
            /// </summary>
            public JObject GetWbTemperatureRangeInfoJson()
            {
                JObject param = new JObject { ["cmd"] = "default_img_color_temp", ["default_img_color_temp"] = new JObject { ["chnn"] = m_chnn } };

                return GetRequest(param);
            }

            /// <summary>
            /// Returns the raw current colour-temperature reply, with chnn and idx, or null.
            /// </summary>
            public JObject GetWbTemperatureInfoJson()
            {
                JObject param = new JObject { ["cmd"] = "img_color_temp", ["img_color_temp"] = new JObject { ["chnn"] = m_chnn, ["idx"] = m_idx } };

                return GetRequest(param);
            }

            /// <summary>
            /// Feeds getStreamInfo, which only logs the reply.
            /// </summary>
            public JObject getStreamInfoJson()
            {
                JObject param = new JObject { ["cmd"] = "stream", ["stream"] = new JObject { ["chnn"] = m_chnn, ["idx"] = m_idx } };

                return GetRequest(param);
            }

            /// <summary>
            /// Reads model, model_suffix and wifi from the system reply. modelSuffix and enWireless
            /// are changed only when their keys are present, so an older value survives a reply
            /// that lacks them.
            /// </summary>
            public void GetSystemBaseInfo()
            {
                var jObject = GetSystemBaseJson();
                if (jObject == null) return;

                try
                {
                    var systemJson = jObject["system"];
                    if (systemJson == null)
                        throw new Exception("System data is missing in JSON.");

                    m_cameraInfo.model = systemJson["model"]?.ToString();

                    if (systemJson["model_suffix"] != null)
                    {
                        m_cameraInfo.modelSuffix = systemJson["model_suffix"]?.ToString();
                    }

                    if (systemJson["wifi"] != null)
                    {
                        // GetNetCameraAllInfo checks this flag to decide whether to query the
                        // wireless settings.
                        m_cameraInfo.ipInfo.enWireless = systemJson["wifi"]?.ToObject<bool>() ?? false;
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("GetSystemBaseInfo failed, JSON error: " + ex.Message);
                    return;
                }

                LOG("GetSystemBaseInfo: " + jObject.ToString());
            }

            /// <summary>
            /// Outs start as empty and 0.0 and stay that way on failure. On success, status is the
            /// raw string and percentage is a double, as the reply gives them.
            /// </summary>
            public bool GetUpgradeStatus(out string status, out double percentage)
            {
                status = string.Empty;
                percentage = 0.0;
                JObject jObject = GetUpgradeStatusJson();
                if (jObject == null) return false;
                try
                {
                    status = jObject["status_upgrade"]["status"].ToString();
                    percentage = jObject["status_upgrade"]["percentage"].ToObject<double>();
                    return true;
                }
                catch (System.Exception ex)
                {
                    LOG("json throw an error:" + ex.Message);
                    return false;
                }
            }

            /// <summary>
            /// The reply is only logged, and null shows as an empty string. No feature flags are
            /// cached.
            /// </summary>
            public void GetSupportFuncInfo()
            {
                JObject param = new JObject
                {
                    ["cmd"] = "support",
                };
                JObject jObject = GetRequest(param);
                LOG("getSupportFuncInfo, " + jObject?.ToString());
            }

            /// <summary>
            /// Returns the raw get_stream reply, or null. Nothing in NetCamera parses it.
            /// </summary>
            public JObject GetStreamJson()
            {
                JObject param = new JObject { { "cmd", "get_stream" }, { "get_stream", new JObject { { "chnn", m_chnn }, { "idx", m_idx } } } };
                return GetRequest(param);

            }

            // video enhance
            public virtual bool SetSharpnessEnhancement(bool enable)
            {
                // The base class has no sharpness enhancement, so it prints a note and returns
                // false.
                Console.WriteLine("Current camera does not support setting sharpness enhancement");
                return false;
            }

            public virtual bool SetContrastEnhancementValue(int value)
            {
                // The base class has no contrast enhancement, so it prints a note and returns
                // false.
                Console.WriteLine("Current camera does not support setting contrast enhancement");
                return false;
            }

            //---------------------------以下是帮助函数------------------------------//

            //----从方法的命名可以看出，它们是用来在不同系统之间进行数据格式转换的----//
            

            public static int ConvertNetFocusMode(FocusMode mode)
            {
                // The wire codes are 0 for auto, 1 for manual and 2 for once. Any other mode
                // becomes -1, and Control sends that as focus_mode.
                switch (mode)
                {
                    case FocusMode.FocusAuto:
                        return 0;
                    case FocusMode.FocusManual:
                        return 1;
                    case FocusMode.FocusOnce:
                        return 2;
                    default:
                        return -1;
                }
            }

            public static int ConvertNetExposureMode(ExposureMode mode)
            {
                // The wire codes are 0 for auto and 1 for manual, and any other mode gives -1.
                switch (mode)
                {
                    case ExposureMode.ExpAuto: return 0;
                    case ExposureMode.ExpManual: return 1;
                    default: break;
                }
                return -1;
            }

            public string ConvertNetWhiteBalanceMode(WbMode mode)
            {
                // Any mode that is not WBManual is sent as auto.
                switch (mode)
                {
                    case WbMode.WBManual: return "manual";
                    case WbMode.WBAuto: return "auto";
                    default: break;
                }

                return "auto";
            }

            /// <summary>
            /// A numeric variant of the same mapping: 1 for manual, 0 for auto, -1 for anything
            /// else.
            /// </summary>
            public static int ConvertNetWhiteBalanceMode2(WbMode mode)
            {
                switch (mode)
                {
                    case WbMode.WBManual: return 1;
                    case WbMode.WBAuto: return 0;
                    default: break;
                }
                return -1;
            }

            /// <summary>
            /// Joins the digit runs as successive decimal places. V1.8.0 gives 180 and V1.7.5 gives
            /// 175, but V1.10.2 gives 202, because a run of two digits is added rather than
            /// shifted.
            /// </summary>
            public static int VersionFromSoftwareVer(string softwareVer)
            {
                int ver = 0;

                // extract digits from software version.
                MatchCollection matches = Regex.Matches(softwareVer, @"\d+");

                foreach (Match match in matches)
                {
                    // int.Parse throws OverflowException for a run longer than int can hold.
                    ver = ver * 10 + int.Parse(match.Value);
                }

                return ver;
            }

            /// <summary>
            /// 根据 cameras.json 中 IPC 的方法列表判断命令集：列出二代命令 set_image_value 的按 V1.8.0 计，
            /// 否则按一代命令集（set_image...）的 V1.6.0 计；列表为空返回 0。
            /// </summary>
            public static int checkVersion(List<string> methods)
            {
                if (methods == null || methods.Count == 0)
                    return 0;

                // Produces 180 or 160. With Create, that means 160 selects NetCamera for the C31x
                // and L31x group and for L116_IPC, while 180 selects NewNetCamera.
                return VersionFromSoftwareVer(methods.Contains("set_image_value") ? "V1.8.0" : "V1.6.0");
            }

            /// <summary>
            /// 通过 "system" 请求读取硬件和软件版本，保存在 netInfo 中；请求失败时保留原值。
            /// </summary>
            public void GetNetCameraVersion()
            {
                var jObject = GetSystemBaseJson();
                if (jObject == null) return;

                // Each version falls back to its current value when the key is missing. The same
                // system query also feeds GetSystemBaseInfo.
                m_cameraSettings.netInfo.HardwareVersion = jObject["system"]?["hw_ver"]?.ToString() ?? m_cameraSettings.netInfo.HardwareVersion;
                m_cameraSettings.netInfo.SoftwareVersion = jObject["system"]?["sw_ver"]?.ToString() ?? m_cameraSettings.netInfo.SoftwareVersion;
            }

            /// <summary>
            /// 硬件版本标志 0~4（见 HardwareSoftwareRequirement），取版本号的第一个数字，未知时为 0（通用）。
            /// </summary>
            public void CheckHardwareVersion(out int hardwareVersionFlag)
            {
                // Takes the first digit run of HardwareVersion. For example, H3.2 gives 3, while
                // 5.0 gives 0 because 5 is above the limit of 4.
                hardwareVersionFlag = LeadingVersionNumber(m_cameraSettings.netInfo.HardwareVersion, 4);
            }

            /// <summary>
            /// 软件版本标志 0~3（见 HardwareSoftwareRequirement），规则同 CheckHardwareVersion。
            /// </summary>
            public void CheckSoftwareVersion(out int softwareVersionFlag)
            {
                // Same rule with a limit of 3. For example, V2.1 gives 2 and V4.0 gives 0.
                softwareVersionFlag = LeadingVersionNumber(m_cameraSettings.netInfo.SoftwareVersion, 3);
            }

            /// <summary>
            /// A null or digit-free version gives 0, as does any leading number above maxFlag. A
            /// run too long for int makes int.Parse throw.
            /// </summary>
            private static int LeadingVersionNumber(string version, int maxFlag)
            {
                Match match = Regex.Match(version ?? "", @"\d+");
                return match.Success && int.Parse(match.Value) <= maxFlag ? int.Parse(match.Value) : 0;
            }

            /// <summary>
            /// Unknown codes map to auto. A -1 sent from an unknown mode therefore reads back as
            /// FocusAuto.
            /// </summary>
            public FocusMode ConvertFromNetFocusMode(int mode)
            {
                switch (mode)
                {
                    case 0:
                        return FocusMode.FocusAuto;
                    case 1:
                        return FocusMode.FocusManual;
                    case 2:
                        return FocusMode.FocusOnce;
                    default:
                        return FocusMode.FocusAuto;
                }
            }

            /// <summary>
            /// Unknown codes map to ExpAuto.
            /// </summary>
            public ExposureMode ConvertFromNetExposureMode(int mode)
            {
                switch (mode)
                {
                    case 0:
                        return ExposureMode.ExpAuto;
                    case 1:
                        return ExposureMode.ExpManual;
                    default:
                        break;
                }

                return ExposureMode.ExpAuto;
            }

            /// <summary>
            /// Matches exact lowercase strings. Anything else, including null and Manual, becomes
            /// WBAuto.
            /// </summary>
            public WbMode ConvertFromNetWhiteBalanceMode(string mode)
            {
                switch (mode)
                {
                    case "manual":
                        return WbMode.WBManual;
                    case "auto":
                        return WbMode.WBAuto;
                    default:
                        break;
                }

                return WbMode.WBAuto;
            }

            /// <summary>
            /// The reverse of ConvertNetWhiteBalanceMode2, with unknown codes mapping to auto.
            /// </summary>
            public WbMode ConvertFromNetWhiteBalanceMode(int mode)
            {
                switch (mode)
                {
                    case 0:
                        return WbMode.WBAuto;
                    case 1:
                        return WbMode.WBManual;
                    default:
                        break;
                }
                return WbMode.WBAuto;
            }

            /// <summary>
            /// Reads enable, mode and the X and Y position from img_roi. The explicit casts throw
            /// on missing fields, and those errors are logged.
            /// </summary>
            public void GetFocusRegionInfo()
            {
                var jObject = GetFocusRegionInfoJson();
                if (jObject == null) return;

                try
                {
                    m_cameraInfo.focus.region.enable = (bool)jObject["img_roi"]["roi"];
                    m_cameraInfo.focus.region.mode = (int)jObject["img_roi"]["roi_mode"];
                    m_cameraInfo.focus.region.X.cur = (int)jObject["img_roi"]["roi_x"];
                    m_cameraInfo.focus.region.Y.cur = (int)jObject["img_roi"]["roi_y"];
                }
                catch (Exception ex)
                {
                    LOG("JSON parsing error: " + ex.Message);
                }
            }

            /// <summary>
            /// This single get_image query backs GetControlInfo, GetExposureInfo and the focus
            /// getters.
            /// </summary>
            public JObject GetControlInfoJson()
            {
                JObject param = new JObject { ["cmd"] = "get_image", ["get_image"] = new JObject { { "chnn", m_chnn }, { "idx", m_idx } } };
                return GetRequest(param);
            }

            /// <summary>
            /// Uses the image command name instead of get_image. It returns the raw reply, or null.
            /// </summary>
            public JObject GetOldControlInfoJson()
            {
                JObject param = new JObject { ["cmd"] = "image", ["image"] = new JObject { ["chnn"] = m_chnn, ["idx"] = m_idx } };
                return GetRequest(param);
            }

            /// <summary>
            /// Sends no chnn, unlike most queries.
            /// </summary>
            public virtual JObject GetWirelessInfoJson()
            {
                JObject param = new JObject
                {
                    ["cmd"] = "wireless"
                };
                return GetRequest(param);
            }

            /// <summary>
            /// Like GetWirelessInfoJson, this sends only the cmd.
            /// </summary>
            public virtual JObject GetWirelessIpv4InfoJson()
            {
                JObject param = new JObject
                {
                    ["cmd"] = "wireless_ipv4"
                };
                return GetRequest(param);
            }

            /// <summary>
            /// Sends chnn only. The reply is read under img_meexposure.
            /// </summary>
            public JObject GetExposureInfoJson()
            {
                JObject param = new JObject { ["cmd"] = "img_meexposure", ["img_meexposure"] = new JObject { ["chnn"] = m_chnn } };
                return GetRequest(param);
            }

            public JObject GetWbModeJson()
            {
                JObject param = new JObject { ["cmd"] = "img_awb", ["img_awb"] = new JObject { ["chnn"] = m_chnn } };
                return GetRequest(param);
            }

            /// <summary>
            /// Returns the current white-balance gains under info_img_awb. GetWbInfo reads r, gb
            /// and b from it.
            /// </summary>
            private JObject GetWbInfoJson()
            {
                JObject param = new JObject { ["cmd"] = "info_img_awb", ["info_img_awb"] = new JObject { ["chnn"] = m_chnn } };
                return GetRequest(param);
            }

            /// <summary>
            /// Sends chnn only, and the reply comes back under img_mirror_flip.
            /// </summary>
            private JObject GetFlipMirrorStatusJson()
            {
                JObject param = new JObject
                {
                    ["cmd"] = "img_mirror_flip",
                    ["img_mirror_flip"] = new JObject
                    {
                        ["chnn"] = m_chnn
                    }
                };
                return GetRequest(param);
            }

            private JObject GetFlickStatusJson()
            {
                JObject param = new JObject
                {
                    ["cmd"] = "img_flick_hz",
                    ["img_flick_hz"] = new JObject { ["chnn"] = m_chnn }
                };
                return GetRequest(param);
            }

            /// <summary>
            /// Unlike the gamma range query, this sends idx as well as chnn.
            /// </summary>
            private JObject GetGammaValueJson()
            {
                JObject param = new JObject
                {
                    ["cmd"] = "img_hdr_gamma",
                    ["img_hdr_gamma"] = new JObject
                    {
                        ["chnn"] = m_chnn,
                        ["idx"] = m_idx
                    }
                };
                return GetRequest(param);
            }

            public virtual JObject GetDefogStatusJson()
            {
                JObject param = new JObject
                {
                    ["cmd"] = "motor_demist",
                    ["motor_demist"] = new JObject
                    {
                        ["chnn"] = m_chnn
                    }
                };
                return GetRequest(param);
            }
            /// <summary>
            /// Sends no chnn. The reply is read under ipv4.
            /// </summary>
            public virtual JObject GetIpv4InfoJson()
            {
                JObject param = new JObject
                {
                    ["cmd"] = "ipv4",
                };
                return GetRequest(param);
            }

            /// <summary>
            /// Shared by GetSystemBaseInfo and GetNetCameraVersion.
            /// </summary>
            public JObject GetSystemBaseJson()
            {
                JObject param = new JObject
                {
                    ["cmd"] = "system",
                };
                return GetRequest(param);
            }

            /// <summary>
            /// Bypasses GetRequest because it uses id 0 and addresses the camera by ip and port, as
            /// Upgrade does. Unlike GetRequest, it also treats a nonzero return from l_sdk_request
            /// as failure.
            /// </summary>
            public JObject GetUpgradeStatusJson()
            {
                JObject param = new JObject { ["cmd"] = "status_upgrade", ["ip"] = m_cameraSettings.netInfo.Ip, ["port"] = m_cameraSettings.netInfo.Port };

                var requestStr = param.ToString(Newtonsoft.Json.Formatting.None);
                var resultPtr = IntPtr.Zero;
                var ret = l_sdk_request(0, requestStr, out resultPtr);
                if (ret != 0 || resultPtr == IntPtr.Zero)
                {
                    LOG("getUpgradeStatusJson failed");
                    return null;
                }


                string resultStr = Marshal.PtrToStringAnsi(resultPtr);
                l_sdk_free(resultPtr);
                JObject jObject = null;
                // Starts at -1, so an empty reply string falls through to the failure branch
                // below.
                int code = -1;
                if (!string.IsNullOrEmpty(resultStr))
                {
                    // 解析JSON结果
                    try
                    {
                        jObject = JObject.Parse(resultStr);
                        string cmd = param["cmd"].ToString();
                        code = (int)jObject[cmd]["code"];
                    }
                    catch (Exception ex)
                    {
                        LOG("JSON parsing error: " + ex.Message);
                        return null;
                    }
                }

                // Only code 0 returns the reply. Parse errors have already returned null above.
                if (code != 0)
                {
                    LOG("getUpgradeStatusJson failed");
                    return null;
                }
                return jObject;
            }

            /// <summary>
            /// Returns the raw img_roi reply, or null.
            /// </summary>
            public JObject GetFocusRegionInfoJson()
            {
                JObject param = new JObject { ["cmd"] = "img_roi", ["img_roi"] = new JObject { { "chnn", m_chnn }, { "idx", m_idx } } };
                return GetRequest(param);
            }

            /// <summary>
            /// Sends only the cmd and returns the raw reply, or null. GetNtpJson works the same
            /// way.
            /// </summary>
            public JObject GetNameJson()
            {
                JObject param = new JObject { ["cmd"] = "name" };
                return GetRequest(param);
            }

            public JObject GetNtpJson()
            {
                JObject param = new JObject { ["cmd"] = "ntp" };
                return GetRequest(param);
            }


            /// <summary>
            /// The default_ prefixed queries return factory defaults as raw replies and are not
            /// parsed here.
            /// </summary>
            public JObject GetDefaultStreamJson()
            {
                JObject param = new JObject { ["cmd"] = "default_stream", ["default_stream"] = new JObject { { "chnn", m_chnn }, { "idx", m_idx } } };
                return GetRequest(param);
            }

            public JObject GetDefaultIpv4Json()
            {
                JObject param = new JObject { ["cmd"] = "default_ipv4", ["default_ipv4"] = new JObject { { "chnn", m_chnn }, { "idx", m_idx } } };
                return GetRequest(param);
            }

            public JObject GetDefaultWirelessJson()
            {
                JObject param = new JObject
                {
                    ["cmd"] = "default_wireless",
                    ["default_wireless"] = new JObject
                    {
                        ["chnn"] = m_chnn,
                        ["idx"] = m_idx
                    }
                };
                return GetRequest(param);
            }

            public JObject GetDefaultWirelessIpv4Json()
            {
                JObject param = new JObject
                {
                    ["cmd"] = "default_wireless_ipv4",
                    ["default_wireless_ipv4"] = new JObject
                    {
                        ["chnn"] = m_chnn,
                        ["idx"] = m_idx,
                    }
                };
                return GetRequest(param);
            }

            public JObject GetDefaultNameJson()
            {
                JObject param = new JObject { ["cmd"] = "default_name" };
                return GetRequest(param);
            }

            public JObject GetDefaultNtpJson()
            {
                JObject param = new JObject { ["cmd"] = "default_ntp" };
                return GetRequest(param);
            }

            /// <summary>
            /// The base class reports no LEDs: it sets partNumber to 0 and returns false.
            /// </summary>
            public virtual bool GetLedInfo()
            {
                m_cameraInfo.Led.partNumber = 0;
                return false;
            }

            /// <summary>
            /// Does nothing unless IsLoggingEnabled is set. Lines are appended to LogPath when it is
            /// set, else to log_labview.txt in the folder the loaded l_sdk.dll came from, with a
            /// local timestamp. A write failure falls back to the console.
            /// </summary>
            public static void LOG(string s)
            {
                // The flag is checked first, so a disabled log does no file or module lookups.
                if (!VelreVexNet.NetCamera.IsLoggingEnabled) return;

                string logFilePath = LogPath;
                if (string.IsNullOrEmpty(logFilePath))
                {
                    // Asks the system where the loaded l_sdk.dll lives, so the log sits beside the
                    // library rather than in the working directory.
                    string dllDirectory = DllHelper.GetDllDirectory(VelreVexDll);

                    if (!Directory.Exists(dllDirectory))
                    {
                        Directory.CreateDirectory(dllDirectory);
                    }

                    logFilePath = Path.Combine(dllDirectory, "log_labview.txt");
                }

                try
                {
                    // Each line is a local timestamp in yyyy-MM-dd HH:mm:ss form, then a dash and
                    // the message, ended with \n. AppendAllText creates the file if it is missing.
                    File.AppendAllText(logFilePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} - {s}\n");
                }
                catch (Exception ex)
                {
                    // If the write fails, both the error and the message go to the console, so the
                    // message is not lost.
                    Console.WriteLine("日志写入失败: " + ex.Message);
                    Console.WriteLine(s);
                }
            }
        }
        /// <summary>
        /// Finds the folder of a module already loaded into this process, using kernel32.
        /// </summary>
        internal static class DllHelper
        {
            /// <summary>
            /// CharSet.Auto selects the wide-character GetModuleHandleW and GetModuleFileNameW on
            /// modern Windows. GetModuleHandle does not load the module; it only finds one that is
            /// already loaded.
            /// </summary>
            [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
            private static extern IntPtr GetModuleHandle(string lpModuleName);

            [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
            private static extern int GetModuleFileName(IntPtr hModule, System.Text.StringBuilder lpFilename, int nSize);

            public static string GetDllDirectory(string dllName)
            {

                // Returns null when the module is not loaded. LOG calls this only after some l_sdk
                // import has run.
                IntPtr hModule = GetModuleHandle(dllName);
                if (hModule == IntPtr.Zero)
                {
                    return null;
                }


                // The buffer holds at most 1024 characters. A return value of 0 means the call
                // failed.
                System.Text.StringBuilder buffer = new System.Text.StringBuilder(1024);
                int length = GetModuleFileName(hModule, buffer, buffer.Capacity);
                if (length == 0)
                {
                    return null;
                }


                // Only the number of characters written is kept. Path.GetDirectoryName then
                // removes the file name and keeps the folder.
                string fullPath = buffer.ToString();

                // 提取目录路径
                return Path.GetDirectoryName(fullPath);
            }
        }
    }

}
