/*
 * Describes what one camera model supports: lists of formats and modes, min/max ranges held as
 * CommonAttribute, support flags and per-table control-mode requirements, all filled by the parser
 * from the model table. GetSupportedControlModes turns those requirements into a list for the
 * connected hardware. It creates a NetCamera for info.Model and info.version, reads that camera's
 * hardware and software version flags, then walks the "ip", "ez" and "aii" tables in that order. A
 * mode is kept when one of its requirement entries passes, and modes whose name contains "zoom"
 * are further gated by isSupportDzoom and isSupportEzoom. Each mode appears once, in the order it
 * was first admitted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static PeltaLor.VelreVexNet;
using static PeltaLor.VelreVexNet.NetCamera;

namespace PeltaLor
{
    /// <summary>
    /// 二代相机的信息类
    /// </summary>
    public partial class CameraInfo
    {
        /// <summary>
        /// Model comes from JSON and version from the shared method list; the other fields stay at
        /// their defaults.
        /// </summary>
        public NetInfo info;

        /// <summary>
        /// Separate from info.version; GetSupportedControlModes passes info.version to
        /// NetCamera.Create and does not read this field.
        /// </summary>
        public int version;

        /// <summary>
        /// Holds the d and n tables per resolution; GetMaxFps divides d by n, so 300 over 10 gives
        /// 30 fps, and it gives 0 when n is 0 or the resolution is absent.
        /// </summary>
        public ResolutionConfig resolutionConfig;

        //支持的视频流格式（例如：mjpeg、h264）
        public StreamFormat[] streamFormats;

        //支持的视频流像素格式
        public List<PixFormat> pixFormats;

        //支持的黑白模式（0关闭，1打开）
        public List<int> blackWhiteModes;

        //支持的白平衡模式
        public List<string> whiteBalanceMode;

        // 支持的摄影类型
        public List<int> photographyType;

        //支持的电力线频率（50Hz对应1，60Hz对应2）
        public List<int> powerLineFrequency;


        //debuglog信息输出等级
        public CommonAttribute debugLevel;

        //色度范围设置
        public CommonAttribute hue;

        //对比度范围设置
        public CommonAttribute contrast;

        public CommonAttribute sceneMode;

        //饱和度范围设置
        public CommonAttribute saturation;


        //锐度范围设置
        public CommonAttribute sharpness;

        //去噪级别
        public CommonAttribute denoiseLevel;

        //高光补偿
        public CommonAttribute highLight;

        //伽马模式
        public CommonAttribute gamma;

        //动态范围自动调节
        public CommonAttribute drc;

        //ccd相关
        public CommonAttribute rsh;

        //debug日志
        public CommonAttribute debugLog;

        //iso感光度
        public CommonAttribute iso;

        public CommonAttribute minRate;

        public CommonAttribute maxQp;

        public CommonAttribute streamMaxRate;

        //是否支持数字变焦
        public bool isSupportDzoom;

        //是否支持光学变焦
        public bool isSupportEzoom;

        //支持的变焦速度
        public CommonAttribute zoomSpeed;

        //支持的变焦范围
        public CommonAttribute zoom;

        //支持的数码变焦范围
        public CommonAttribute dzoom;

        //支持的变焦模式
        public CommonAttribute focusMode;

        //支持的变焦位置
        public CommonAttribute focusPos;

        //聚焦速度
        public CommonAttribute focusSpeed;

        //是否支持手动聚焦
        public bool manualFocus;


        // 是否支持isp
        public int IsSupportIsp;

        // 是否支持虹膜
        public int IsSupportIris;

        // 是否支持jpegQ设置
        public int IsSupportJpegQ;

        // 是否支持NET设置
        public int IsSupportNet;

        public int IsSupport3DNoise;

        /// <summary>
        /// 视频制式 0 -PAL 1 - NTSC
        /// </summary>
        public int VideoStandard;

        //聚焦框是否支持
        public int IsSupportFocusRegion;


        /// <summary>
        /// // 支持的控制模式（外层key：ip/ez/zoom/aii；内层key：模式名称，value：该模式需要的最低硬件/软件版本）
        /// </summary>
        public Dictionary<string, Dictionary<ControlMode, List<HardwareSoftwareRequirement>>> supportedControlModesLists;//通过string做key更加容易拓展性


        /// <summary>
        /// // 支持的控制模式（外层key：socket/mcu；内层key：模式名称，value：该模式支持的版本）
        /// </summary>
        public Dictionary<string, List<int>> supportedControlModesDict;

        // 补光灯配置
        public LedInfoV2 ledInfo;

        // 切换流的时间
        public int socChangeStreamOne;


        public List<uint> CommSpeed;
        public List<int> DatabitsList;
        public List<String> ParityList;
        public List<int> StopbitsList;
        public List<String> CommProtocol;
        public List<String> DispMode;
        public List<CameraResolution> displayResolution;
        public List<String> DispDevices;
        public List<int> displayRefreshRate;




        /// <summary>
        /// 获取可以支持的控制模式 
        /// </summary>
        public List<ControlMode> GetSupportedControlModes()
        {
            // The list starts empty and is returned unchanged when NetCamera.Create gives null for
            // the model, so callers get an empty list rather than null.
            List<ControlMode> controlModes = new List<ControlMode>();

            NetCamera curNetCamera = VelreVexNet.NetCamera.Create(info.Model, info.version);
            if (curNetCamera == null)
                return controlModes;

            // The version query runs before the two checks; the out flags they set are the only
            // values the requirement entries are compared against.
            curNetCamera.GetNetCameraVersion();
            curNetCamera.CheckHardwareVersion(out int hardwareVersionFlag);
            curNetCamera.CheckSoftwareVersion(out int softwareVersionFlag);


            // Throws KeyNotFoundException if the model JSON lacks "ip", "ez" or "aii".
            foreach (var mode in supportedControlModesLists["ip"])
            {
                // A mode may carry several requirement entries and is added on the first that
                // passes; the Contains checks keep it listed once when later entries or later
                // tables admit it again.
                foreach (var v in mode.Value)
                {
                    // An entry passes when either minimum is met, not both: with hardware flag 2
                    // and software flag 3, an entry of hardware 5, software 0 passes on software.
                    if (v.hardware <= hardwareVersionFlag || v.software <= softwareVersionFlag)
                    {
                        // For zoom modes, digital zoom support lets through everything except
                        // zoom_mode, and only without it does optical support admit non-dzoom
                        // modes.
                        if (mode.Key.ToString().ToLower().Contains("zoom"))
                        {
                            // Worked cases: dzoom_mode is added only when isSupportDzoom is true;
                            // zoom_mode always fails this first test and is added by the second
                            // only when isSupportEzoom is true, whatever isSupportDzoom is; any
                            // other zoom-named mode needs either flag.
                            if (isSupportDzoom && mode.Key != ControlMode.zoom_mode)
                            {
                                if (!controlModes.Contains(mode.Key))
                                {
                                    NetCamera.LOG("add" + mode.Key.ToString());
                                    controlModes.Add(mode.Key);
                                }
                            }
                            else if (isSupportEzoom && mode.Key != ControlMode.dzoom_mode)
                            {
                                if (!controlModes.Contains(mode.Key))
                                {
                                    NetCamera.LOG("add" + mode.Key.ToString());
                                    controlModes.Add(mode.Key);
                                }
                            }
                        }
                        else if (!controlModes.Contains(mode.Key))
                        {
                            NetCamera.LOG("add" + mode.Key.ToString());
                            controlModes.Add(mode.Key);
                        }
                    }
                }

            }

            // The ez table follows ip with the same rule, so modes first admitted here append
            // after those from ip.
            foreach (var mode in supportedControlModesLists["ez"])
            {
                foreach (var v in mode.Value)
                {
                    if (v.hardware <= hardwareVersionFlag || v.software <= softwareVersionFlag)
                    {
                        if (mode.Key.ToString().ToLower().Contains("zoom"))
                        {
                            if (isSupportDzoom && mode.Key != ControlMode.zoom_mode)
                            {
                                if (!controlModes.Contains(mode.Key))
                                {
                                    NetCamera.LOG("add" + mode.Key.ToString());
                                    controlModes.Add(mode.Key);
                                }
                            }
                            else if (isSupportEzoom && mode.Key != ControlMode.dzoom_mode)
                            {
                                if (!controlModes.Contains(mode.Key))
                                {
                                    NetCamera.LOG("add" + mode.Key.ToString());
                                    controlModes.Add(mode.Key);
                                }
                            }
                        }
                        else if (!controlModes.Contains(mode.Key))
                        {
                            NetCamera.LOG("add" + mode.Key.ToString());
                            controlModes.Add(mode.Key);
                        }
                    }

                }

            }

            // The aii loop repeats the other two word for word, so a change to the admission rule
            // has to be made in all three.
            foreach (var mode in supportedControlModesLists["aii"])
            {
                foreach (var v in mode.Value)
                {
                    if (v.hardware <= hardwareVersionFlag || v.software <= softwareVersionFlag)
                    {
                        if (mode.Key.ToString().ToLower().Contains("zoom"))
                        {
                            if (isSupportDzoom && mode.Key != ControlMode.zoom_mode)
                            {
                                if (!controlModes.Contains(mode.Key))
                                {
                                    NetCamera.LOG("add" + mode.Key.ToString());
                                    controlModes.Add(mode.Key);
                                }
                            }
                            else if (isSupportEzoom && mode.Key != ControlMode.dzoom_mode)
                            {
                                if (!controlModes.Contains(mode.Key))
                                {
                                    NetCamera.LOG("add" + mode.Key.ToString());
                                    controlModes.Add(mode.Key);
                                }
                            }
                        }
                        else if (!controlModes.Contains(mode.Key))
                        {
                            NetCamera.LOG("add" + mode.Key.ToString());
                            controlModes.Add(mode.Key);
                        }
                    }

                }

            }

            // The flags are logged once per call, after the walk and after the "add" lines for
            // each admitted mode.
            NetCamera.LOG("hardwareVersionFlag" + hardwareVersionFlag);
            NetCamera.LOG("softwareVersionFlag " + softwareVersionFlag);
           
            // The order follows table order, then each table's key order, which the shipped-model
            // test asserts exactly.
            return controlModes;
        }

    }

   
}
