/*
 * Wraps a network camera SDK behind one class: static InitNet starts the SDK and discovery and
 * loads the shared camera table from cameras.json beside l_sdk.dll, Scan lists discovered IPs,
 * InitCamera picks the table entry by model, and SetCameraSettings builds the live NetCamera from
 * values staged earlier. Stream setters stage into _cameraTmp until the live camera reports a
 * value, and after that they change the running stream. ReadFrame pulls decoded BGRA frames from
 * decoder kStreamDecID into a reused int buffer. Image, focus, exposure, white balance, flip and
 * network calls forward to _camera, with several getters first refreshing its cached info.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Newtonsoft.Json.Linq;
using static PeltaLor.VelreVexNet;

namespace PeltaLor
{
    /// <summary>
    /// Camera state is per instance, while the parsed table and the login account are static and
    /// shared by every instance.
    /// </summary>
    public class PeltaLor
    {
        /// <summary>
        /// Holds stream settings chosen before SetCameraSettings; only its CameraSettings are used,
        /// and SetCameraSettings copies them into the live camera.
        /// </summary>
        private NetCamera _cameraTmp = new NewNetCamera();
        /// <summary>
        /// Stays in place until SetCameraSettings replaces it with NetCamera.Create; the setters
        /// test its settings for null to decide between staging and applying.
        /// </summary>
        private NetCamera _camera = new NetCamera();
        /// <summary>
        /// Entry matched by model in InitCamera, null when no model matches; frame-rate limits,
        /// supported sizes and stream formats are read from it.
        /// </summary>
        private CameraInfo _cameraInfo = null;

        /// <summary>
        /// Decoder channel polled by ReadFrame; set it with SetStreamDecID before reading frames.
        /// </summary>
        private int kStreamDecID = 100;
        public void SetStreamDecID(int value)
        {
            kStreamDecID = value;
        }

         // 静态变量（相当于Python的类属性）
        private static List<CameraInfo> _cameraInfoAllList; 
        // SetCameraSettings 登录用的账号，取自 cameras.json 的 "login" 段
        private static string _loginUsername;
        private static string _loginPassword;
        /// <summary>
        /// Result of the last Scan; each Scan replaces it, and the indexes from FindDeviceIndexByIp
        /// refer to it.
        /// </summary>
        private List<NetInfo> _infos;

        /// <summary>
        /// Mirror of the decoder's frame descriptor with explicit offsets: time is 8 bytes at
        /// offset 4 and each pointer takes 8 bytes (p_y at 20, pitch_y at 28), so the layout
        /// assumes 8-byte pointers, that is, a 64-bit process.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 4)]
        internal struct l_md_data_t
        {
            [FieldOffset(0)] public int type;            // 同上 enum le_md_type

            [FieldOffset(4)] public long time;        // 采集时间戳，单位微秒

            /// <summary>
            /// 视频的宽高
            /// </summary>
            [FieldOffset(12)] public int w;
            [FieldOffset(16)] public int h;


            /// <summary>
            /// yuv分量的指针和间距
            /// </summary>
            [FieldOffset(20)] public IntPtr p_y;    // 如果是mjpeg，为解析后的Y分量
            [FieldOffset(28)] public int pitch_y;

            [FieldOffset(32)] public IntPtr p_u;    // 如果是mjpeg，为解析后的U分量
            [FieldOffset(40)] public int pitch_u;

            [FieldOffset(44)] public IntPtr p_v;    // 如果是mjpeg，为解析后的V分量
            [FieldOffset(52)] public int pitch_v;


            /// <summary>
            /// 3通道彩色图
            /// </summary>
            [FieldOffset(20)] public IntPtr p_rgb;   // p_y
            /// <summary>
            /// The RGB and BGR views overlap p_y at offset 20 and pitch_888 overlaps pitch_y, so
            /// the same slot is read whatever pixel format the decoder produced.
            /// </summary>
            [FieldOffset(20)] public IntPtr p_bgr;   // p_y
            [FieldOffset(28)] public int pitch_888;  // pitch_y

            /// <summary>
            /// 4通道彩色图
            /// </summary>
            [FieldOffset(20)] public IntPtr p_argb;   // p_y
            /// <summary>
            /// The four 4-channel views also alias offset 20; ReadFrame reads p_bgra, which fits
            /// the BGRA8888 format SetCameraSettings requests.
            /// </summary>
            [FieldOffset(20)] public IntPtr p_abgr;   // p_y
            [FieldOffset(20)] public IntPtr p_rgba;   // p_y
            [FieldOffset(20)] public IntPtr p_bgra;   // p_y
            [FieldOffset(28)] public int pitch_8888;  // pitch_y


            /// <summary>
            /// 在使用 mjpeg 或 h264 解码数据类型时可用
            /// </summary>
            [FieldOffset(56)] public l_buf_t data;

            /// <summary>
            /// Copies the native descriptor into a managed value; the native block stays allocated
            /// and still has to be released with l_sdk_dec_free_md_data.
            /// </summary>
            public static l_md_data_t FromIntPtr(IntPtr ptr)
            {
                return (l_md_data_t)Marshal.PtrToStructure(ptr, typeof(l_md_data_t));
            }

            /// <summary>
            /// Prints every overlapping view, so the 3- and 4-channel pointers repeat p_y and the
            /// two shared pitches repeat pitch_y.
            /// </summary>
            public override string ToString()
            {
                return "l_md_data_t: " +
                          $"\n  type: {type}" +
                       $"\n  time: {time}" +
                       $"\n  w: {w}, h: {h}" +
                       $"\n  p_y: 0x{p_y.ToInt64():X}, pitch_y: {pitch_y}" +
                       $"\n  p_u: 0x{p_u.ToInt64():X}, pitch_u: {pitch_u}" +
                       $"\n  p_v: 0x{p_v.ToInt64():X}, pitch_v: {pitch_v}" +
                       $"\n  p_rgb: 0x{p_rgb.ToInt64():X}, p_bgr: 0x{p_bgr.ToInt64():X}" +
                       $"\n  pitch_888: {pitch_888}" +
                       $"\n  p_argb: 0x{p_argb.ToInt64():X}, p_abgr: 0x{p_abgr.ToInt64():X}, p_rgba: 0x{p_rgba.ToInt64():X}, p_bgra: 0x{p_bgra.ToInt64():X}" +
                       $"\n  pitch_8888: {pitch_8888}" +
                       $"\n  data 64: {data}";
            }
        }

        /// <summary>
        /// Buffer descriptor embedded at offset 56 of l_md_data_t, laid out in order as a pointer
        /// followed by three ints.
        /// </summary>
        internal struct l_buf_t
        {
            public IntPtr p_buf;
            public int buf_len;
            public int start;
            public int end;
        }

        // 初始化网络参数 用于使用 SDK 之前的 SDK 全局资源初始化
        public static void InitNet()
        {
            // The SDK must be initialised before discovery is opened and started; DestroyNet
            // undoes these steps in reverse order.
            VelreVexNet.l_sdk_init("");  //"" 代表查找目录，因为本身就是dll路径，所以可以为空 （l_sdk_init_t init_info）
            VelreVexNet.l_sdk_discover_open("");  //请求发现是否要关闭，置否后不可重开,此过程不开网络所以要强制调用一次搜索一次网络
            VelreVexNet.l_sdk_discover_run(true);
            VelreVexNet.NetCamera.LOG("init over");

            // 获取 l_sdk.dll 所在路径
            string dllDirectory = DllHelper.GetDllDirectory("l_sdk.dll");
            if (string.IsNullOrEmpty(dllDirectory))
            {
                VelreVexNet.NetCamera.LOG("无法获取 l_sdk.dll 的路径，请检查 DLL 是否存在。");
                return;
            }

            // 拼接成当前目录下 cameras.json 的完整路径
            string TestFilePath = Path.Combine(dllDirectory, "cameras.json");
            VelreVexNet.NetCamera.LOG("TestFilePath = " + TestFilePath);

            // Loads the table and login that InitCamera and SetCameraSettings use later; by this
            // point discovery is already running.
            ReadCurCameraInfo(TestFilePath);

            VelreVexNet.NetCamera.LOG("file loading over");

        }


        /// <summary>
        /// Replaces the shared table and login account for all instances; File.ReadAllText throws
        /// if the file is missing, and a parse failure leaves the table null.
        /// </summary>
        internal static void ReadCurCameraInfo(string filePath)
        {
            // Clearing empties the old list in place, so any reference to it sees it empty even if
            // the new parse fails.
            _cameraInfoAllList?.Clear();

            CameraInfoParser parser = new CameraInfoParser();
            string jsonContent = File.ReadAllText(filePath);
            _cameraInfoAllList = parser.ParseAllCameras(jsonContent); // 赋值给静态变量
            // The login section is read only when the camera table parsed; otherwise the previous
            // username and password remain.
            if (_cameraInfoAllList != null)
            {
                var login = JObject.Parse(jsonContent)["login"];
                _loginUsername = login?["username"]?.ToString();
                _loginPassword = login?["passwd"]?.ToString();
            }
        }

        #region scan
        public string[] Scan()
        {
            // The returned array keeps the list's order, so position i here is entry i in _infos.
            _infos = VelreVexNet.NetCamera.SearchAvailableCameras();

            string[] array = new string[_infos.Count]; // 创建与_infos等长的数组

            for (int i = 0; i < _infos.Count; i++)
            {
                array[i] = _infos[i].Ip; // 将每个NetInfo的Ip属性赋值给数组的对应位置
            }

            return array;
        }

        public bool InitCamera(string ip)
        {
            // FindDeviceIndexByIp already returns -1 when the list is null or empty, and a
            // comparison with a null Count is false.
            int index = FindDeviceIndexByIp(ip);
            if (index < 0 || index >= _infos?.Count)
            {
                NetCamera.LOG($"未找到IP为 {ip} 的设备");
                return false;
            }

            var netInfo = _infos[index];
            if (netInfo.Model == null)
            {
                NetCamera.LOG("设备型号信息缺失");
                return false;
            }

            // Every "_IPC" in the discovered model is removed before the case-insensitive
            // substring search, so a device reporting A_IPC matches a table model containing A;
            // with no match _cameraInfo is null and is passed on as null.
            _cameraInfo = CameraInfoParser.FindCameraByModel(_cameraInfoAllList, netInfo.Model.Replace("_IPC", ""));

            _camera.InitCameraInfo(_cameraInfo);
            return true;
        }

        /// <summary>
        /// Stops discovery before closing it and quits the SDK last.
        /// </summary>
        public static void DestroyNet()
        {
            VelreVexNet.l_sdk_discover_run(false);
            VelreVexNet.l_sdk_discover_close();
            VelreVexNet.l_sdk_quit();
        }
        #endregion

        #region StreamSettings
        /// <summary>
        /// Each size appears once, in table order, although the D, N and W tables repeat them.
        /// </summary>
        public string[] GetResolutionList()
        {
            // GetAllResolutions returns the D keys, then the N keys, then the W keys, without
            // repeats; a missing entry or empty tables give an empty array.
            var resolutions = _cameraInfo?.resolutionConfig?.GetAllResolutions();
            if (resolutions == null || !resolutions.Any())
            {
                return Array.Empty<string>();
            }
    
            return  resolutions.Select(r => r.Size).ToArray();
        }

        /// <summary>
        /// Only sizes found in one of the three tables are accepted. While the live camera has no
        /// resolution the size is only staged; after that an unchanged size returns true without a
        /// call, and a new one is written into the live settings object and pushed with
        /// ChangeStreamSettings.
        /// </summary>
        public bool SetResolution(int w, int h)
        {
            bool isSupported = _cameraInfo.resolutionConfig.GetAllResolutions().Any(res => res.Width == w && res.Height == h);

            if (!isSupported)
                return false;

            if (_camera == null || _camera.GetCameraSettings().resolution == null)
            {
                _cameraTmp.GetCameraSettings().resolution = new CameraResolution(w, h);
                return true;
            }

            var settings = _camera.GetCameraSettings();
            if (settings.resolution.Equals(new CameraResolution(w, h)))//如果是相同的就不用再改
            {
                return true;
            }

            settings.resolution = new CameraResolution(w, h);

            return _camera.ChangeStreamSettings(settings);
        }

        /// <summary>
        /// Reports the live camera's resolution, so it returns false while the live settings have
        /// none, even if a size is staged in _cameraTmp.
        /// </summary>
        public bool GetResolution(out int width, out int height)
        {
            width = 0;
            height = 0;

            if (_camera.GetCameraSettings().resolution == null)
                return false;

            width = _camera.GetCameraSettings().resolution.Width;
            height = _camera.GetCameraSettings().resolution.Height;
            return true;
        }

        /// <summary>
        /// maxFps is D divided by N for the given size and 0 when the size is absent; true is
        /// returned whenever _cameraInfo exists, even when maxFps stays 0.
        /// </summary>
        public bool GetMaxFrameRate(out int maxFps, int w, int h)
        {
            maxFps = 0;
            if (_cameraInfo == null)
                return false;

            if(_camera != null || _camera.GetCameraSettings().resolution != null)
                maxFps = _cameraInfo.resolutionConfig.GetMaxFps(new CameraResolution(w ,h));

            return true;
        }


        /// <summary>
        /// Same "W*H" format as CameraInfoParser.TryParseResolution, but zero or negative sides are
        /// rejected: " 640 * 480 " gives true, "0*480" false.
        /// </summary>
        public bool ParseResolution(string resolution, out int width, out int height)
        {
            width = height = 0;

            if (string.IsNullOrWhiteSpace(resolution)) return false;

            string[] parts = resolution.Split('*');
            if (parts.Length != 2) return false;

            if (!int.TryParse(parts[0].Trim(), out width)) return false;
            if (!int.TryParse(parts[1].Trim(), out height)) return false;

            return width > 0 && height > 0;
        }



        /// <summary>
        /// Stages the rate while the live settings have none. Otherwise an equal rate returns
        /// early, then the rate is capped at GetMaxFps for the live resolution and sent; a request
        /// of 60 where D/N gives 30 sends 30. The equality test runs before the cap, so a request
        /// that caps down to the current rate is still sent, and when the live size is missing from
        /// the tables the cap is 0.
        /// </summary>
        public bool SetFrameRate(int fps)
        {
            if (_camera == null || _camera.GetCameraSettings().frameRate == null)
            {
                 _cameraTmp.GetCameraSettings().frameRate = fps;
                return true;
            }

            if (fps == _camera.GetCameraSettings().frameRate)
                return true;

            if (fps > _cameraInfo.resolutionConfig.GetMaxFps(_camera.GetCameraSettings().resolution))
                fps = _cameraInfo.resolutionConfig.GetMaxFps(_camera.GetCameraSettings().resolution);

            var settings = _camera.GetCameraSettings();
            settings.frameRate = fps;

            return _camera.ChangeStreamSettings(settings);
        }

        /// <summary>
        /// Returns the formats the model supports according to cameras.json, not the current
        /// format; true with a null array when the entry lists none.
        /// </summary>
        public bool GetStreamFormat(out StreamFormat[] streamFormat)
        {
            streamFormat = null;

            if (_cameraInfo == null)
                return false;

            if(_cameraInfo.streamFormats != null)
                streamFormat = _cameraInfo.streamFormats; 

            return true;
        }

        /// <summary>
        /// Same stage-or-apply rule as SetResolution, returning early when the format is unchanged.
        /// </summary>
        public bool SetStreamFormat(StreamFormat streamFormat)
        {
            if (_camera == null || _camera.GetCameraSettings().streamFormat == null)
            {
                _cameraTmp.GetCameraSettings().streamFormat = streamFormat;
                return true;
            }


            if (streamFormat == _camera.GetCameraSettings().streamFormat)
                return true;


            var settings = _camera.GetCameraSettings();
            settings.streamFormat = streamFormat;


            return _camera.ChangeStreamSettings(settings);
        }

        /// <summary>
        /// Reads the live bitrate only; false while it is unset.
        /// </summary>
        public bool GetBitrate(out int bitrate)
        {
            bitrate = 0;

            if (_cameraInfo == null || _camera.GetCameraSettings() == null)
                return false;
            
            CameraSettings settings = _camera.GetCameraSettings();
            if (settings.bitrate == null)
                return false;

            bitrate = settings.bitrate.Value;
            return true;
        }

        /// <summary>
        /// The cap is 86000 for MJPEG and 30000 otherwise. While staging, the cap follows the
        /// format already staged in _cameraTmp, so SetStreamFormat must come first for MJPEG to get
        /// the higher limit; staging 50000 with no format stored gives 30000.
        /// </summary>
        public bool SetBitrate(int bitrate)
        {
            if (_camera == null || _camera.GetCameraSettings().bitrate == null)
            {
                if(_cameraTmp.GetCameraSettings().streamFormat == StreamFormat.MJPEG)
                {
                    if (bitrate > 86000)
                        bitrate = 86000;
                }else
                {
                    if (bitrate > 30000)
                        bitrate = 30000;
                }

                _cameraTmp.GetCameraSettings().bitrate = bitrate;
                return true;
            }


            // On the live path an unset format is capped like H264: 100000 becomes 86000 for MJPEG
            // and 30000 for H264.
            if (_camera.GetCameraSettings().streamFormat == StreamFormat.H264 || _camera.GetCameraSettings().streamFormat == null)
                if (bitrate > 30000)
                    bitrate = 30000;

            if (_camera.GetCameraSettings().streamFormat == StreamFormat.MJPEG)
                if (bitrate > 86000)
                    bitrate = 86000;

            var settings = _camera.GetCameraSettings();
            // The comparison uses the capped value, so a request above the cap returns without a
            // call when the current bitrate already equals the cap.
            if (settings.bitrate == bitrate)
            {
                return true;
            }

            settings.bitrate = bitrate;

            return _camera.ChangeStreamSettings(settings);
        }
       #endregion

        #region init

        /// <summary>
        /// Builds the live camera from the staged values: resolution, frame rate and stream format
        /// must all be staged, while a missing bitrate defaults to 86000 with no format cap. Pixel
        /// format BGRA8888, CBR, high quality and key frame interval 90 are fixed. Call InitCamera
        /// first, because the _cameraInfo it chose is handed to the new camera.
        /// </summary>
        public bool SetCameraSettings(string ip)
        {

            // 空值校验：IP 地址为空直接返回 false
            if (string.IsNullOrWhiteSpace(ip))
            {
                VelreVexNet.NetCamera.LOG("IP地址不能为空");
                return false;
            }

            // 根据 IP 找设备索引
            int index = FindDeviceIndexByIp(ip);

            if (index < 0 || index >= _infos?.Count)
            {
                VelreVexNet.NetCamera.LOG($"未找到IP为 {ip} 的设备");
                return false;
            }

            var netInfo = _infos[index];
            if (netInfo.Model == null)
            {
                VelreVexNet.NetCamera.LOG("设备型号信息缺失");
                return false;
            }

            var settings = _cameraTmp.GetCameraSettings();
            
            if (settings.bitrate == null)
                settings.bitrate = 86000;

            if (settings == null || settings.resolution == null || settings.bitrate == null || settings.frameRate == null || settings.streamFormat == null)
                return false;

            var tmp = new CameraSettings
            {
                netInfo = netInfo,
                resolution = settings.resolution,
                streamFormat = settings.streamFormat,
                pixFormat = PixFormat.BGRA8888,
                rcMode = "cbr",
                quality = "high",
                frameRate = settings.frameRate,
                bitrate = settings.bitrate,
                keyFrameInterval = 90
            };
            // netInfo is a struct copied from _infos, so the login from cameras.json is set on
            // this copy only and the discovered list keeps its own values.
            tmp.netInfo.Username = _loginUsername;
            tmp.netInfo.Password = _loginPassword;

            // Replaces any earlier live camera; once its settings report values, the stream
            // setters apply changes instead of staging them.
            _camera = NetCamera.Create(tmp.netInfo.Model , tmp.netInfo.version);
            _camera.InitCameraInfo(_cameraInfo);
            _camera.SetCameraSettings(tmp);
            return true;
        }

        #endregion

        #region SDK
        public bool Login()
        {
            return _camera.Login();
        }

        public bool Logout()
        {
            return _camera.Logout();
        }

        /// <summary>
        /// Among these SDK calls only Open checks for a missing camera.
        /// </summary>
        public bool Open()
        {
            if (_camera == null)
                return false;
            return _camera.Open();
        }

        public bool Close()
        {
            return _camera.Close();
        }

        private const int DefaultWidth = 1920;
        private const int DefaultHeight = 1080;
        /// <summary>
        /// One int per pixel, since each BGRA pixel is 4 bytes, so 1920*1080 ints hold one full-HD
        /// frame.
        /// </summary>
        private const int DefaultBufferSize = DefaultWidth * DefaultHeight;

        private int[] _frameBuffer = new int[DefaultBufferSize];
        /// <summary>
        /// Size the buffer was last allocated for; ReadFrame uses it to tell whether the previous
        /// frame still matches the live resolution.
        /// </summary>
        private int _realW = DefaultWidth;
        private int _realH = DefaultHeight;

        /// <summary>
        /// Polls decoder kStreamDecID for one frame and copies its BGRA pixels into the reused
        /// buffer. The returned array is the same object on every call and the next successful read
        /// overwrites it, so callers that keep a frame must copy it. Every path reads the live
        /// resolution, so the live settings need one.
        /// </summary>
        public bool ReadFrame(out int[] frameData)
        {
            frameData = null; // 初始化返回值（避免未赋值报错）
            IntPtr decode_md_data = IntPtr.Zero;
            l_md_data_t md = new l_md_data_t();

            try
            {
                // 获取解码后的帧数据指针
                int ret = VelreVexNet.l_sdk_dec_get_md_data(kStreamDecID, ref decode_md_data);
                // With no new frame the previous buffer is handed back with false so a caller can
                // redraw it, unless its size no longer matches the live resolution, in which case
                // frameData is null.
                if (ret != 0 || decode_md_data == IntPtr.Zero)
                {
                    if (_frameBuffer != null)
                        frameData = _frameBuffer;

                    if(_realW != _camera.GetCameraSettings().resolution.Width || _realH != _camera.GetCameraSettings().resolution.Height)
                        frameData = null;

                    return false;
                }

                // 反序列化帧元数据
                md = l_md_data_t.FromIntPtr(decode_md_data);

                // A frame of another size than the live resolution is dropped; the pointer is
                // zeroed after freeing so the finally block does not free it a second time.
                if (md.w != _camera.GetCameraSettings().resolution.Width || md.h != _camera.GetCameraSettings().resolution.Height)
                {
                    VelreVexNet.l_sdk_dec_free_md_data(decode_md_data);
                    decode_md_data = IntPtr.Zero;
                    frameData = null;
                    return false;
                }


                // w*h ints, for example 1280*720 = 921600; the buffer is reallocated only when
                // this count changes.
                int totalLength = md.w * md.h;

                // 仅当长度不匹配时重新分配内存（减少GC压力）
                if (_frameBuffer.Length != totalLength)
                {
                    _realW = md.w;
                    _realH = md.h;
                    _frameBuffer = new int[totalLength];
                }

                // 执行数据拷贝（核心步骤）
                Marshal.Copy(md.p_bgra, _frameBuffer, 0, _frameBuffer.Length);
                // The copy above takes w*h*4 bytes from p_bgra in one run without using
                // pitch_8888, so rows must be packed with no padding.
                frameData = _frameBuffer;

                return true;
            }
            catch (Exception ex)
            {
                VelreVexNet.NetCamera.LOG("帧处理异常: " + ex.Message);
                return false;
            }
            finally
            {
                // 无论成功/失败，必须释放原生内存
                if (decode_md_data != IntPtr.Zero)
                {
                    // This also releases the descriptor when Marshal.Copy throws.
                    VelreVexNet.l_sdk_dec_free_md_data(decode_md_data);
                }
            }
        }


        public void GetCameraAllInfo()
        {
            _camera.GetNetCameraAllInfo();
        }

        #endregion

        #region focus

        /// <summary>
        /// Refreshes the cached focus state before reading it; the focus setters below resend the
        /// cached values, so a read first keeps position and speed current.
        /// </summary>
        public bool GetFocusMode(out FocusMode mode)
        {
            _camera.GetFocusInfo();
            mode =  _camera.GetCameraInfo().focus.mode;
            return true;
        }
        public bool GetFocusValue(out int value)
        {
            _camera.GetFocusInfo();
            value = _camera.GetCameraInfo().focus.value.cur;
            return true;
        }

        /// <summary>
        /// Sends the new mode together with the cached position and speed.
        /// </summary>
        public bool SetFocusMode(FocusMode mode)
        {
            return _camera.SetFocus(mode, _camera.GetCameraInfo().focus.value.cur, _camera.GetCameraInfo().focus.speed.cur);
        }

        public bool SetFocusValue(int value)
        {
            return _camera.SetFocus(_camera.GetCameraInfo().focus.mode, value, _camera.GetCameraInfo().focus.speed.cur);
        }

        public bool FocusAdd()
        {
            return _camera.FocusAdd();
        }

        public bool FocusSub()
        {
            return _camera.FocusSub();
        }

        /// <summary>
        /// Reads the cached range without a refresh; call GetFocusMode or GetFocusValue first.
        /// </summary>
        public bool GetFocusRange(out int min, out int max)
        {
            min = _camera.GetCameraInfo().focus.value.min;
            max = _camera.GetCameraInfo().focus.value.max;
            return true;
        }

        #endregion

        #region exposure

        /// <summary>
        /// Refreshes exposure once, then reads mode, bright, time and gain from the cache; the
        /// range getters and the setters below use this cache.
        /// </summary>
        public bool GetExposure(out ExposureMode mode, out int bright, out int shutterTime, out int gain)
        {
            _camera.GetExposureInfo();

            mode = _camera.GetCameraInfo().Exposure.mode;
            bright =  _camera.GetCameraInfo().Exposure.bright.cur; 
            shutterTime = _camera.GetCameraInfo().Exposure.time.cur; 
            gain = _camera.GetCameraInfo().Exposure.gain.cur; 
            return true;
        }

        /// <summary>
        /// Changes only the mode; bright, gain and time are resent from the cache.
        /// </summary>
        public bool setExposureMode(ExposureMode mode)
        {
            return _camera.SetExposure(mode, _camera.GetCameraInfo().Exposure.bright.cur, _camera.GetCameraInfo().Exposure.gain.cur, _camera.GetCameraInfo().Exposure.time.cur);
        }
    
        public bool GetExposureBrightRange(out int min, out int max , out int def)
        {
            min = _camera.GetCameraInfo().Exposure.bright.min;
            max = _camera.GetCameraInfo().Exposure.bright.max;
            def = _camera.GetCameraInfo().Exposure.bright.def;
            return true;
        }


        public bool GetExposureShutterTimeRange(out int min, out int max, out int def)
        {
            min = _camera.GetCameraInfo().Exposure.time.min;
            max = _camera.GetCameraInfo().Exposure.time.max;
            def = _camera.GetCameraInfo().Exposure.time.def;
            return true;
        }

        public bool GetExposureGainRange(out int min, out int max, out int def)
        {
            min = _camera.GetCameraInfo().Exposure.gain.min;
            max = _camera.GetCameraInfo().Exposure.gain.max;
            def = _camera.GetCameraInfo().Exposure.gain.def;
            return true;
        }



        /// <summary>
        /// Bright is refused while the cached mode is ExpManual, and gain and shutter time below
        /// are refused while it is ExpAuto; the mode comes from the cache, so it is only as current
        /// as the last GetExposure.
        /// </summary>
        public bool SetExposureBright(int bright)
        {
            if (_camera.GetCameraInfo().Exposure.mode == ExposureMode.ExpManual)
                return false;

            return _camera.SetExposure(_camera.GetCameraInfo().Exposure.mode, bright, _camera.GetCameraInfo().Exposure.gain.cur, _camera.GetCameraInfo().Exposure.time.cur);
        }

        public bool SetExposureGain(int gain)
        {
            if (_camera.GetCameraInfo().Exposure.mode == ExposureMode.ExpAuto)
                return false;

            return _camera.SetExposure(_camera.GetCameraInfo().Exposure.mode, _camera.GetCameraInfo().Exposure.bright.cur, gain, _camera.GetCameraInfo().Exposure.time.cur);
        }

        public bool SetExposureShutterTime(int shutterTime)
        {
            if (_camera.GetCameraInfo().Exposure.mode == ExposureMode.ExpAuto)
                return false;


            return _camera.SetExposure(_camera.GetCameraInfo().Exposure.mode, _camera.GetCameraInfo().Exposure.bright.cur, _camera.GetCameraInfo().Exposure.gain.cur, shutterTime);
        }
        
        #endregion

        #region whitebalance

        /// <summary>
        /// The mode is written into the cached info first, so SetWbRBG's auto check sees it even
        /// when the device call fails; the cached RGB gains are sent with it.
        /// </summary>
        public bool SetWbMode(WbMode mode)
        {
            _camera.GetCameraInfo().WhiteBalance.mode = mode;
            return _camera.SetWb(mode, _camera.GetCameraInfo().WhiteBalance.red.cur, _camera.GetCameraInfo().WhiteBalance.green.cur, _camera.GetCameraInfo().WhiteBalance.blue.cur);
        }


        /// <summary>
        /// Refused while the cached mode is WBAuto; switch with SetWbMode first.
        /// </summary>
        public bool SetWbRBG(int red, int green, int blue)
        {
            if (_camera.GetCameraInfo().WhiteBalance.mode == WbMode.WBAuto)
                return false;

            return _camera.SetWb(_camera.GetCameraInfo().WhiteBalance.mode, red, green , blue);
        }

        /// <summary>
        /// The only white-balance getter that checks for a missing camera; it refreshes just the
        /// mode.
        /// </summary>
        public bool GetWbMode(out WbMode mode)
        {
            if(_camera == null )
            {
                mode = WbMode.WBAuto;
                return false;
            }
                

            _camera.GetWbMode();
            mode = _camera.GetCameraInfo().WhiteBalance.mode;
            return true;
        }


        public bool GetWbRGB(out int red, out int green, out int blue)
        {
            _camera.GetWbInfo();

            red = _camera.GetCameraInfo().WhiteBalance.red.cur;
            green = _camera.GetCameraInfo().WhiteBalance.green.cur;
            blue = _camera.GetCameraInfo().WhiteBalance.blue.cur;
            return true;
        }


        /// <summary>
        /// Sends manual mode with the cached default gains and returns those defaults through the
        /// out parameters.
        /// </summary>
        public bool SetWbDefault(out int red, out int green, out int blue)
        {

            var tmp = _camera.GetCameraInfo().WhiteBalance;
            tmp.mode = WbMode.WBManual;

            red = tmp.red.def;
            green = tmp.green.def;
            blue = tmp.blue.def;
            return _camera.SetWb(tmp.mode, red, green, blue);
        }

        #endregion

        #region flip/mirror

        /// <summary>
        /// One status call yields both mirror and flip; this getter keeps flip and GetMirror keeps
        /// mirror.
        /// </summary>
        public bool GetFlip(out bool enable)
        {
            _camera.GetFlipMirrorStatus(out var mirror, out var flip);
            enable = flip;
            return true;
        }

        public bool SetFlip(bool enable)
        {
            return _camera.SetFlip(enable);
        }

        public bool GetMirror(out bool enable)
        {
            _camera.GetFlipMirrorStatus(out var mirror, out var flip);
            enable = mirror;
            return true;
        }


        public bool SetMirror(bool enable)
        {
            return _camera.SetMirror(enable);
        }


        #endregion

        #region cac / flicker/ monochrome / defog

        public bool GetCAC(out bool enable)
        {
            _camera.GetCACInfo();
            enable = _camera.GetCameraInfo().Cac;
            return true;
        }

        public bool SetCAC(bool enable)
        {
            return _camera.SetCAC(enable);
        }

        /// <summary>
        /// Flicker state is the cached PowerlineFrequency flag after a refresh.
        /// </summary>
        public bool GetFlick(out bool enable)
        {
            _camera.GetFlickStatus();
            enable = _camera.GetCameraInfo().PowerlineFrequency;
            return true;
        }



        public bool SetFlick(bool enable)
        {
            return _camera.SetFlick(enable);
        }


        /// <summary>
        /// Reads the cached flag without querying the device.
        /// </summary>
        public bool GetMonochrome(out bool enable)
        {
            enable = _camera.GetCameraInfo().Monochrome;
            return true;
        }


        public bool SetMonochrome(bool enable)
        {
            return _camera.SetMonochrome(enable);
        }

        public bool GetDefog(out bool enable)
        {

            _camera.GetDefogStatus();
            enable = _camera.GetCameraInfo().Defog;
            return true;
        }

        public bool SetDefog(bool enable)
        {
            return _camera.SetDefog(enable);
        }

        #endregion

        #region led control

        internal bool GetLed(out int level)
        {
            _camera.GetLedInfo();

            level = 0;
            return false;
        }



        internal bool SetLed(int index, int level)
        {
            return false;
        }

        #endregion

        #region contrast/saturation/hue/sharpendss/gamma/DRC/


        /// <summary>
        /// Each value getter here refreshes first, through GetControlInfo or, for DRC, GetDRCInfo,
        /// while the Range getters read the cache as it is.
        /// </summary>
        public bool GetContrast(out int value)
        {
            _camera.GetControlInfo();

            value = _camera.GetCameraInfo().Contrast.cur;
            return true;
        }

        public bool GetContrastRange( out int min, out int max , out int def)
        {

            min = _camera.GetCameraInfo().Contrast.min;
            max = _camera.GetCameraInfo().Contrast.max;
            def = _camera.GetCameraInfo().Contrast.def;
            return true;
        }

        public bool SetContrast(int value)
        {
            return _camera.SetContrastValue(value);
        }


        public bool GetSaturation(out int value)
        {
            _camera.GetControlInfo();

            value = _camera.GetCameraInfo().Saturation.cur;
            return true;
        }

        public bool GetSaturationRange( out int min, out int max , out int def)
        {
            
            min = _camera.GetCameraInfo().Saturation.min;
            max = _camera.GetCameraInfo().Saturation.max;
            def = _camera.GetCameraInfo().Saturation.def;
            return true;
        }

        public bool SetSaturation(int value)
        {
            return _camera.SetSaturationValue(value);
        }


        public bool GetHue(out int value)
        {
            _camera.GetControlInfo();

            value = _camera.GetCameraInfo().Hue.cur;
            return true;
        }

        public bool GetHueRange(out int min, out int max , out int def)
        {

            min = _camera.GetCameraInfo().Hue.min;
            max = _camera.GetCameraInfo().Hue.max; 
            def = _camera.GetCameraInfo().Hue.def;
            return true;
        }

        public bool SetHue( int value)
        {
            return _camera.SetHueValue(value);
        }

        public bool GetSharpness(out int value)
        {
            _camera.GetControlInfo();

            value = _camera.GetCameraInfo().Sharpness.cur;
            return true;
        }

        public bool GetSharpnessRange(out int min, out int max, out int def)
        {

            min = _camera.GetCameraInfo().Sharpness.min;
            max = _camera.GetCameraInfo().Sharpness.max;
            def = _camera.GetCameraInfo().Sharpness.def;
            return true;
        }

        public bool SetSharpness(int value)
        {
            return _camera.SetSharpnessValue(value);
        }



        public bool GetGamma(out int value)
        {
            _camera.GetControlInfo();

            value = _camera.GetCameraInfo().gamma.cur;
            return true;
        }

        public bool GetGammaRange(out int min, out int max, out int def)
        {
           
            min = _camera.GetCameraInfo().gamma.min;
            max = _camera.GetCameraInfo().gamma.max;
            def = _camera.GetCameraInfo().gamma.def;
            return true;
        }

        public bool SetGamma(int value)
        {
            return _camera.SetGammaValue(value);
        }



        public bool GetDRC(out int value)
        {
            _camera.GetDRCInfo();

            value = _camera.GetCameraInfo().Drc.cur;
            return true;
        }

        public bool GetDRCRange( out int min, out int max, out int def)
        {
            
            min = _camera.GetCameraInfo().Drc.min;
            max = _camera.GetCameraInfo().Drc.max;
            def = _camera.GetCameraInfo().Drc.def;
            return true;
        }

        public bool SetDRC(int value)
        {
            return _camera.SetDRCValue(value);
        }


        /// <summary>
        /// Cached value only; no device query.
        /// </summary>
        public bool GetSceneMode(out int mode)
        {
            mode = _camera.GetCameraInfo().SceneMode;
            return true;
        }

        public bool SetScene(int mode)
        {
            return _camera.SetScene(mode);
        }


        /// <summary>
        /// Resets image settings, then sets gamma separately to its cached default; the out values
        /// are the cached defaults, and true is returned whatever the two calls report.
        /// </summary>
        public bool SetImageDefault(out int hue, out int sharpness,out int saturation,out int contrast, out int gamma)
        {
            _camera.SetImageDefault();
            _camera.SetGammaValue(_camera.GetCameraInfo().gamma.def);

            hue = _camera.GetCameraInfo().Hue.def;
            sharpness = _camera.GetCameraInfo().Sharpness.def;
            saturation = _camera.GetCameraInfo().Saturation.def;
            contrast = _camera.GetCameraInfo().Contrast.def;
            gamma = _camera.GetCameraInfo().gamma.def;
            return true;
        }
        #endregion

        #region Network 

        public bool SetIpv4(
           bool dhcp,           // 对应 char dhcp
           string ip,           // 对应 char *ip
           string gateway,      // 对应 char *gateway
           string netmask,      // 对应 char *netmask
           string dns1,         // 对应 char *dns1
           string dns2,         // 对应 char *dns2
           string mac           // 对应 char *mac
           )
        {
            return _camera.SetIpv4(dhcp, ip, gateway, netmask, dns1, dns2, mac);
        }

        public bool SetWirelessIPv4(
           bool dhcp,           // 对应 char dhcp
           string ip,           // 对应 char *ip
           string gateway,      // 对应 char *gateway
           string netmask,      // 对应 char *netmask
           string dns1,         // 对应 char *dns1
           string dns2,         // 对应 char *dns2
           string mac           // 对应 char *mac
          )
        {
            return _camera.SetWirelessIPv4(dhcp, ip, gateway, netmask, dns1, dns2, mac);
        }

        /// <summary>
        /// 设置wifi
        /// </summary>
        /// <param name="type">wifi类型，“ap” 或者 “sta”</param>
        /// <param name="net">网络状态，“enable” 或者 “disable”</param>
        /// <param name="apSsid">ap热点名称</param>
        /// <param name="apPasswd">AP密码</param>
        /// <param name="staSsid">wifi网络名称</param>
        /// <param name="staPasswd">wifi密码</param>
        /// <param name="enc">加密方式（none表示没有）</param>
        public bool SetWireless(
            string type,    // 对应 char *type
            string net,     // 对应 char *net
            string apSsid,  // 对应 char *apSsid
            string apPasswd, // 对应 char *apPasswd
            string staSsid,  // 对应 char *staSsid
            string staPasswd,// 对应 char *staPasswd
            string enc       // 对应 char *enc
            )
        {
            return _camera.SetWireless(type, net, apSsid, apPasswd, staSsid, staPasswd, enc);
        }

        public bool SetZoom(int eZoom,int dZoom, int speed, ZoomMode mode)
        {
            return _camera.SetZoom(eZoom, dZoom, speed, mode);
        }

        /// <summary>
        /// Refreshes zoom before reading the optical, digital and speed values; false with zeros
        /// when there is no camera.
        /// </summary>
        public bool GetZoom(out int eZoom, out int dZoom, out int speed)
        {
            if(_camera == null)
            {
                eZoom = 0;
                dZoom = 0;
                speed = 0;
                return false;
            }
            
            _camera.GetZoomInfo();
            eZoom = _camera.GetCameraInfo().Zoom.cur;
            dZoom = _camera.GetCameraInfo().Dzoom.cur;
            speed = _camera.GetCameraInfo().ZoomSpeed.cur;
            return true;
        }


        #endregion

        #region  logger
        /// <summary>
        /// 静态方法设置日志开关（无需实例）
        /// </summary>
        /// <param name="enable">是否启用日志（true=启用，false=禁用）</param>
        public static void SetEnableLogger(bool enable)
        {
            // Static setting on NetCamera, so it applies to every instance.
            VelreVexNet.NetCamera.IsLoggingEnabled = enable;
        }


        /// <summary>
        /// 静态方法设置日志路径（无需实例）
        /// </summary>
        /// <param name="filePath">日志包含路径+文件名</param>
        public static void SetLogPath(string filePath)
        {
            VelreVexNet.NetCamera.LogPath = filePath;
        }
        #endregion

        #region private
        /// <summary>
        /// Trims the requested IP, cuts each discovered IP at its first NUL and compares ignoring
        /// case; the first match wins.
        /// </summary>
        private int FindDeviceIndexByIp(string targetIp)
        {
            if (_infos == null || _infos.Count == 0 || string.IsNullOrWhiteSpace(targetIp))
                return -1;

            string safeTargetIp = targetIp.Trim();

            for (int i = 0; i < _infos.Count; i++)
            {
                NetInfo netInfo = _infos[i];
                // 核心：截取Ip到第一个\0
                string currentIp = TrimMarshalString(netInfo.Ip);

                if (currentIp.Equals(safeTargetIp, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// ByValTStr fields come from 64-character buffers, so text after the first NUL is dropped:
        /// "abc\0xyz" becomes "abc", and null stays null.
        /// </summary>
        private static string TrimMarshalString(string input)
        {
            if (input == null) return null;
            // 命中首个\0，截取前面有效内容
            int nullCharIndex = input.IndexOf('\0');
            return nullCharIndex == -1 ? input : input.Substring(0, nullCharIndex);
        }

        #endregion
    }
}
