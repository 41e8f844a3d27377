/*
 * Value types shared by the parser and the camera wrapper: enums for stream, pixel, focus,
 * exposure, white-balance and zoom choices, and structs that pair a mode with CommonAttribute
 * ranges. ParseAllCameras reads several of these straight from cameras.json through Json.NET,
 * among them StreamFormat and PixFormat lists and the LedInfoV2 entry.
 */
using System.Collections.Generic;

namespace PeltaLor
{
    public enum StreamFormat { MJPEG, H264 }
    public enum PixFormat
    {
        YUV420P,
        RGB888,
        BGR888,
        ARGB8888,
        ABGR8888,
        RGBA8888,
        /// <summary>
        /// SetCameraSettings requests this format and ReadFrame copies it, so one 4-byte pixel
        /// fills one int of the frame buffer.
        /// </summary>
        BGRA8888
    }

    public enum FocusMode
    {
        FocusAuto,
        FocusManual,
        FocusOnce,
    }

    public enum ExposureMode
    {
        ExpAuto,
        ExpManual
    }

    public enum WbMode
    {
        WBAuto,
        WBManual
    }

    public enum ZoomMode
    {
        /// <summary>
        /// No member has the value 0, so default(ZoomMode) is not a named mode.
        /// </summary>
        ZoomAbsolute = 1,
        ZoomRelative = 2
    }

    public struct FocusRegion
    {
        public bool enable;
        public int mode;
        public CommonAttribute X;
        public CommonAttribute Y;

    }

    public struct FocusRegionV2
    {
        public bool enable;        // 对应 C++ bool enable
        public int x;              // 对应 C++ int x
        public int y;
        public int width;          // 对应 C++ int width
        public int height;
    }

    public struct ExposureInfo
    {
        public ExposureMode mode;
        public CommonAttribute bright;
        public CommonAttribute gain;
        public CommonAttribute time;
    }

    
    public struct WhiteBalanceInfo
    {
        public WbMode mode;
        public CommonAttribute temperature;//int类型或NULL  8000-2000
        public CommonAttribute red; //int类型
        public CommonAttribute green;//int类型
        public CommonAttribute blue;//int类型
    }

    public struct LedInfo
    {
        public int partNumber;//需要此参数控制

        //此参数控制
        public CommonAttribute levelRange;

        public List<LedPartInfo> ledPartVec;
    }

    /// <summary>
    /// cameras.json 的 "led_info" 配置；目前没有代码读取其中的字段。
    /// </summary>
    public class LedInfoV2
    {
    }

    
}
