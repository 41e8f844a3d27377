/*
 * Turns cameras.json into a list of CameraInfo entries, one per camera under "objects", and as a
 * side effect fills static lists of supported SoC methods from the SocControlMethod sections.
 * ParseTable and TryParseResolution turn "W*H" keys into frame-rate tables keyed by
 * CameraResolution. FindCameraByModel picks an entry by a case-insensitive model substring.
 * PeltaLor.ReadCurCameraInfo calls ParseAllCameras once per load, and InitCamera then calls
 * FindCameraByModel on the result. Any exception during parsing is logged and gives null rather
 * than a partial list.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using static PeltaLor.VelreVexNet;
using static PeltaLor.VelreVexNet.NetCamera;

namespace PeltaLor
{
    public class CameraInfoParser
    {
        // 需要硬件版本或软件版本进行限制的控制模式，外层key是"ip"，这个硬件版本一般不会变
        private Dictionary<string, Dictionary<ControlMode, List<HardwareSoftwareRequirement>>> _supportedModesWithVersion;

        // cameras.json 各 SocControlMethod... 段的方法列表（GetSupportedControlModes(string) 按字段名查找）
        public static List<string> SocControlMethodIpc;
        /// <summary>
        /// These static lists are shared by every parser and are overwritten on each
        /// ParseAllCameras call; a section without "supportMethod" leaves its list null.
        /// </summary>
        public static List<string> SocRebootMethodIpc;
        public static List<string> SocRecoverMethodIpc;
        public static List<string> SocControlMethodIpcFocus;
        public static List<string> SocControlMethodIpcColor;
        public static List<string> SocControlMethodIpcRecord;
        public static List<string> SocControlMethodIpcSerial;
        public static List<string> SocControlMethodLinux;
        public static List<string> SocControlMethodKernel;
        public static List<string> SocControlMethodDsp;
        public static List<string> SocControlMethodDspExposure;
        public static List<string> SocControlMethodDspFocus;
        public static List<string> SocControlMethodDspVideo;
        public static List<string> SocControlMethodDspImage;
        public static List<string> SocControlMethodDspOsd;
        public static List<string> SocControlMethodDspWhiteBalance;
        public static List<string> SocControlMethodDspDataCollect;
        public static List<string> SocControlMethodDspZoom;

        public CameraInfoParser()
        {
            
        }

        /// <summary>
        /// 批量解析JSON（对齐Python的_parse_all_cameras）
        /// </summary>
        public List<CameraInfo> ParseAllCameras(string jsonContent)
        {
            // Null or empty text gives null, the same result as a parse failure.
            if (string.IsNullOrEmpty(jsonContent))
                return null;
            // Everything below, the static method lists included, runs inside this try, so an
            // exception midway leaves the lists assigned before it already replaced and returns
            // null.
            try
            {
                // 解析objects段
                var objectsTokens = JObject.Parse(jsonContent)["objects"];
                // Without an "objects" section nothing further is parsed and the static method
                // lists keep their previous values.
                if (objectsTokens == null)
                    return null;

                //通用设置
                var cameraInfoList = new List<CameraInfo>();

                JToken tmptoken = null;

                //ipc的Soc平台控制方法列表
                tmptoken = JObject.Parse(jsonContent)["SocControlMethodIpc"];
                // If the SocControlMethodIpc section itself is missing, tmptoken is null and
                // indexing it throws, which the catch turns into null; every section below is read
                // the same way.
                SocControlMethodIpc = tmptoken["supportMethod"]?.Select(m => m.ToString())?.Where(s => s != null)?.ToList();
                // One version is computed from the IPC method list and stamped on every camera
                // parsed below.
                int version = VelreVexNet.NetCamera.checkVersion(SocControlMethodIpc);

                // The reboot and recover lists come from the same IPC section as the supported
                // methods.
                SocRebootMethodIpc = tmptoken["rebootMethod"]?.Select(m => m.ToString())?.Where(s => s != null)?.ToList();

                SocRecoverMethodIpc = tmptoken["recoverMethod"]?.Select(m => m.ToString())?.Where(s => s != null)?.ToList();

                tmptoken = JObject.Parse(jsonContent)["SocControlMethodIpcFocus"];
                SocControlMethodIpcFocus = tmptoken["supportMethod"]?.Select(m => m.ToString())?.Where(s => s != null)?.ToList();

                tmptoken = JObject.Parse(jsonContent)["SocControlMethodIpcColor"];
                SocControlMethodIpcColor = tmptoken["supportMethod"]?.Select(m => m.ToString())?.Where(s => s != null)?.ToList();

                tmptoken = JObject.Parse(jsonContent)["SocControlMethodIpcRecord"];
                SocControlMethodIpcRecord = tmptoken["supportMethod"]?.Select(m => m.ToString())?.Where(s => s != null)?.ToList();

                tmptoken = JObject.Parse(jsonContent)["SocControlMethodIpcSerial"];
                SocControlMethodIpcSerial = tmptoken["supportMethod"]?.Select(m => m.ToString())?.Where(s => s != null)?.ToList();

                tmptoken = JObject.Parse(jsonContent)["SocControlMethodLinux"];
                SocControlMethodLinux = tmptoken["supportMethod"]?.Select(m => m.ToString())?.Where(s => s != null)?.ToList();

                tmptoken = JObject.Parse(jsonContent)["SocControlMethodKernel"];
                SocControlMethodKernel= tmptoken["supportMethod"]?.Select(m => m.ToString())?.Where(s => s != null)?.ToList();

                tmptoken = JObject.Parse(jsonContent)["SocControlMethodDsp"];
                SocControlMethodDsp = tmptoken["supportMethod"]?.Select(m => m.ToString())?.Where(s => s != null)?.ToList();

                tmptoken = JObject.Parse(jsonContent)["SocControlMethodDspExposure"];
                SocControlMethodDspExposure = tmptoken["supportMethod"]?.Select(m => m.ToString())?.Where(s => s != null)?.ToList();

                tmptoken = JObject.Parse(jsonContent)["SocControlMethodDspFocus"];
                SocControlMethodDspFocus = tmptoken["supportMethod"]?.Select(m => m.ToString())?.Where(s => s != null)?.ToList();

                tmptoken = JObject.Parse(jsonContent)["SocControlMethodDspVideo"];
                SocControlMethodDspVideo = tmptoken["supportMethod"]?.Select(m => m.ToString())?.Where(s => s != null)?.ToList();

                tmptoken = JObject.Parse(jsonContent)["SocControlMethodDspImage"];
                SocControlMethodDspImage = tmptoken["supportMethod"]?.Select(m => m.ToString())?.Where(s => s != null)?.ToList();

                tmptoken = JObject.Parse(jsonContent)["SocControlMethodDspOsd"];
                SocControlMethodDspOsd = tmptoken["supportMethod"]?.Select(m => m.ToString())?.Where(s => s != null)?.ToList();

                tmptoken = JObject.Parse(jsonContent)["SocControlMethodDspWhiteBalance"];
                SocControlMethodDspWhiteBalance = tmptoken["supportMethod"]?.Select(m => m.ToString())?.Where(s => s != null)?.ToList();

                tmptoken = JObject.Parse(jsonContent)["SocControlMethodDspDataCollect"];
                SocControlMethodDspDataCollect = tmptoken["supportMethod"]?.Select(m => m.ToString())?.Where(s => s != null)?.ToList();

                tmptoken = JObject.Parse(jsonContent)["SocControlMethodDspZoom"];
                SocControlMethodDspZoom = tmptoken["supportMethod"]?.Select(m => m.ToString())?.Where(s => s != null)?.ToList();


                // 遍历每个相机配置对象（排除objects层）
                foreach (var camera in objectsTokens)
                {
                    // A fresh CameraInfo is made for each entry under "objects"; it is added even
                    // when none of its children is a JSON object, and then keeps default fields
                    // and null tables.
                    CameraInfo cameraInfo = new CameraInfo();
                    cameraInfo.resolutionConfig = new ResolutionConfig();

                    // Iterating an entry yields its children; only those that are objects are
                    // read, and if an entry has several, later ones overwrite the fields set by
                    // earlier ones.
                    foreach (var category in camera)
                    {
                        if (category == null) continue;
                        if (!(category is JObject jobject)) continue;

                        // The version is set inside the child loop, so an entry with no object
                        // child keeps the default version.
                        cameraInfo.version = cameraInfo.info.version = version;

                        // Model is what FindCameraByModel searches; without a "model" key it is
                        // null and that search skips the entry.
                        cameraInfo.info.Model = jobject["model"]?.ToString();

                        

                        // 解析分辨率-帧率对应关系（D、N、W表）
                        cameraInfo.resolutionConfig.dTable = ParseTable(jobject["d_table"]);
                        // A missing table key leaves that table null; GetMaxFps and
                        // GetAllResolutions treat a null D or N table as no data.
                        cameraInfo.resolutionConfig.nTable = ParseTable(jobject["n_table"]);
                        cameraInfo.resolutionConfig.wTable = ParseTable(jobject["w_table"]);

                        // 解析视频流参数
                        cameraInfo.streamFormats = jobject["video_format"]?.ToObject<StreamFormat[]>();
                        // Json.NET converts each element to the enum, so values must name or
                        // number a StreamFormat or PixFormat member; an unknown value throws and
                        // the whole parse returns null.
                        cameraInfo.pixFormats = jobject["pixel_format"]?.ToObject<List<PixFormat>>();
                        cameraInfo.blackWhiteModes = jobject["blackwhite_mode"]?.ToObject<List<int>>();
                        cameraInfo.powerLineFrequency = jobject["power_line_frequency"]?.ToObject<List<int>>();

                        // A missing key gives a new default CommonAttribute instead of leaving the
                        // field unset.
                        cameraInfo.debugLevel = jobject["debug_level"]?.ToObject<CommonAttribute>() ?? new CommonAttribute();
                        cameraInfo.hue = jobject["hue"]?.ToObject<CommonAttribute>() ?? new CommonAttribute();
                        cameraInfo.contrast = jobject["contrast"]?.ToObject<CommonAttribute>() ?? new CommonAttribute();
                        cameraInfo.sceneMode = jobject["scene_mode"]?.ToObject<CommonAttribute>() ?? new CommonAttribute();
                        cameraInfo.saturation = jobject["saturation"]?.ToObject<CommonAttribute>() ?? new CommonAttribute();
                        cameraInfo.sharpness = jobject["sharpness"]?.ToObject<CommonAttribute>() ?? new CommonAttribute();
                        cameraInfo.denoiseLevel = jobject["denoise_level"]?.ToObject<CommonAttribute>() ?? new CommonAttribute();
                        cameraInfo.highLight = jobject["highlight"]?.ToObject<CommonAttribute>() ?? new CommonAttribute();
                        cameraInfo.gamma = jobject["gamma"]?.ToObject<CommonAttribute>() ?? new CommonAttribute();
                        cameraInfo.drc = jobject["drc"]?.ToObject<CommonAttribute>() ?? new CommonAttribute();
                        cameraInfo.rsh = jobject["rsh"]?.ToObject<CommonAttribute>() ?? new CommonAttribute();
                        cameraInfo.debugLog = jobject["debug_log"]?.ToObject<CommonAttribute>() ?? new CommonAttribute();
                        cameraInfo.iso = jobject["iso"]?.ToObject<CommonAttribute>() ?? new CommonAttribute();

                        // 解析变焦/聚焦
                        cameraInfo.isSupportDzoom = jobject["is_support_dzoom"]?.ToObject<bool>() ?? false;
                        // Flags default to false when absent; a value Json.NET cannot convert to
                        // bool throws and fails the whole parse.
                        cameraInfo.isSupportEzoom = jobject["is_support_ezoom"]?.ToObject<bool>() ?? false;
                        cameraInfo.zoomSpeed = jobject["zoom_speed"]?.ToObject<CommonAttribute>() ?? new CommonAttribute();
                        cameraInfo.Zoom = cameraInfo.zoom = jobject["zoom"]?.ToObject<CommonAttribute>() ?? new CommonAttribute();
                        cameraInfo.Dzoom = cameraInfo.dzoom = jobject["dzoom"]?.ToObject<CommonAttribute>() ?? new CommonAttribute();
                        cameraInfo.focusMode = jobject["focus_mode"]?.ToObject<CommonAttribute>() ?? new CommonAttribute();
                        cameraInfo.focusPos = jobject["focus_pos"]?.ToObject<CommonAttribute>() ?? new CommonAttribute();
                        cameraInfo.focusSpeed = jobject["focus_speed"]?.ToObject<CommonAttribute>() ?? new CommonAttribute();
                        cameraInfo.manualFocus = jobject["manual_focus"]?.ToObject<bool>() ?? false;


                        // 解析RC码率、QP设置
                        cameraInfo.minRate = jobject["min_rate"]?.ToObject<CommonAttribute>() ?? new CommonAttribute();
                        cameraInfo.maxQp = jobject["max_qp"]?.ToObject<CommonAttribute>() ?? new CommonAttribute();
                        cameraInfo.streamMaxRate = jobject["stream_max_bitrate"]?.ToObject<CommonAttribute>() ?? new CommonAttribute();

                        // 补充原业务层字段
                        cameraInfo.IsSupportIsp = jobject["IsSupportIsp"]?.ToObject<int>() ?? 0;
                        // Capability switches are stored as ints, 0 when the key is absent.
                        cameraInfo.IsSupportIris = jobject["IsSupportIris"]?.ToObject<int>() ?? 0;
                        cameraInfo.IsSupportJpegQ = jobject["IsSupportJpegQ"]?.ToObject<int>() ?? 0;
                        cameraInfo.IsSupportNet = jobject["IsSupportNet"]?.ToObject<int>() ?? 0;
                        cameraInfo.IsSupport3DNoise = jobject["IsSupport3DNoise"]?.ToObject<int>() ?? 0;
                        cameraInfo.VideoStandard = jobject["VideoStandard"]?.ToObject<int>() ?? 0;
                        cameraInfo.IsSupportFocusRegion = jobject["IsSupportFocusRegion"]?.ToObject<int>() ?? 0;

                        // 解析白平衡、摄影类型
                        cameraInfo.whiteBalanceMode = jobject["whitebalance_mode"]?.ToObject<List<string>>();
                        cameraInfo.photographyType = jobject["photography_type"]?.ToObject<List<int>>();

                        // 解析支持的控制模式
                        cameraInfo.supportedControlModesLists = jobject["supported_control_modes"]?.ToObject<Dictionary<string, Dictionary<ControlMode, List<HardwareSoftwareRequirement>>>>() ?? new Dictionary<string, Dictionary<ControlMode, List<HardwareSoftwareRequirement>>>();

                        // 解析补光灯配置
                        cameraInfo.ledInfo = jobject["led_info"]?.ToObject<LedInfoV2>();
                        

                        // 解析切换流设置平台性能
                        cameraInfo.socChangeStreamOne = jobject["SocChangeStreamOneSecond"]?.ToObject<int>() ?? 0;

                        // The serial-port option lists stay null when absent, unlike the ranges
                        // above, which get defaults.
                        cameraInfo.CommSpeed = jobject["CommSpeed"]?.ToObject<List<uint>>();

                        cameraInfo.DatabitsList = jobject["Databits"]?.ToObject<List<int>>();

                        cameraInfo.ParityList = jobject["Parity"]?.ToObject<List<string>>();

                        cameraInfo.StopbitsList = jobject["Stopbits"]?.ToObject<List<int>>();

                        cameraInfo.CommProtocol = jobject["CommProtocol"]?.ToObject<List<string>>();

                        cameraInfo.DispMode = jobject["DispMode"]?.ToObject<List<string>>();

                        // display_resolution items are deserialized directly as CameraResolution
                        // objects, not through the "W*H" key parsing used for the tables.
                        cameraInfo.displayResolution = jobject["display_resolution"]?.ToObject<List<CameraResolution>>();

                        cameraInfo.DispDevices = jobject["DispDevices"]?.ToObject<List<string>>();

                        cameraInfo.displayRefreshRate = jobject["display_refresh_rate"]?.ToObject<List<int>>();
                    }

                    // List order follows the JSON, and that order decides which entry
                    // FindCameraByModel returns first.
                    cameraInfoList.Add(cameraInfo);
                }

                // An empty "objects" section gives an empty list, not null.
                return cameraInfoList;
            }
            catch (Exception ex)
            {
                // Message and stack trace go to the log; callers see only null.
                NetCamera.LOG($"JSON解析异常：{ex.Message}\n{ex.StackTrace}");
                return null;
            }
        }



        /// <summary>
        /// 解析分辨率-帧率表（辅助方法）
        /// </summary>
        public Dictionary<CameraResolution, int> ParseTable(JToken jTable)
        {
            // A missing table gives null, while an empty JSON object gives an empty dictionary.
            if (jTable == null) return null;

            // Keys that are not "W*H" are skipped, and each kept key is parsed again for its width
            // and height, so "1920*1080": 30 becomes CameraResolution(1920, 1080) mapped to 30. A
            // value that cannot be converted to int throws, which ParseAllCameras turns into null.
            return jTable.Children<JProperty>()
                .Where(prop => TryParseResolution(prop.Name, out _, out _)) // 过滤非法key
                .ToDictionary(prop => new CameraResolution(TryParseResolution(prop.Name, out int w, out int h) ? w : 0, TryParseResolution(prop.Name, out w, out h) ? h : 0), prop => prop.Value.ToObject<int>());
        }

        /// <summary>
        /// Splits on '*', trims both halves and needs both to parse as int: " 12 * 34 " gives 12
        /// and 34, while "12x34" and "1*2*3" fail. Zero and negative sides pass here, unlike
        /// PeltaLor.ParseResolution.
        /// </summary>
        public static bool TryParseResolution(string resolutionKey, out int width, out int height)
        {
            // Both outputs start at 0; when only the height fails to parse, width keeps its parsed
            // value even though false is returned.
            width = height = 0;

            if (string.IsNullOrWhiteSpace(resolutionKey))
            {
                return false;
            }

            // 分隔符：*
            string[] parts = resolutionKey.Split('*');

            if (parts.Length != 2)
                return false;

            // 必须都是数字
            if (!int.TryParse(parts[0].Trim(), out width))
                return false;

            if (!int.TryParse(parts[1].Trim(), out height))
                return false;

            return true;
        }



        // 根据外层key反射查找CameraInfoParser的静态成员变量
        public List<ControlMode> GetSupportedControlModes(string key)
        {
            // 用反射获取类的静态字段
            var fieldInfo = typeof(CameraInfoParser).GetField(key, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
            // Looks up a public static field of this class by exact, case-sensitive name and
            // returns its value cast with as; an unknown name, or a field not holding a
            // List<ControlMode>, gives null.
            if (fieldInfo != null)
            {
                // 转成控制模式列表返回
                return fieldInfo.GetValue(null) as List<ControlMode>;
            }
            return null;
        }

        /// <summary>
        /// 根据摄像头型号，获取对应的支持的控制模式
        /// </summary>
        public static CameraInfo FindCameraByModel(List<CameraInfo> infos, string modelKeyword)
        {
            // A null list or a blank keyword is logged and gives null before any search.
            if (infos == null || string.IsNullOrWhiteSpace(modelKeyword))
            {
                NetCamera.LOG("输入infos是空的");
                return null;
            }


            foreach (var info in infos)
            {
                // Null entries and entries without a model are passed over.
                if (info?.info.Model == null)
                {
                    continue;
                }

                // Case-insensitive substring match where the first hit in list order wins: keyword
                // "ab" matches a model "XAB-1" as well as "AB".
                if (info.info.Model.IndexOf(modelKeyword, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return info;
                }
            }

            // Reached only when nothing matched; the caller receives null.
            NetCamera.LOG($"未找到摄像头型号 '{modelKeyword}'");
            return null;
        }

       

    }
}
