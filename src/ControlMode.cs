namespace PeltaLor
{
    /// <summary>
    /// Member names are the keys in the "supported_control_modes" JSON, so renaming one breaks
    /// parsing.
    /// </summary>
    public enum ControlMode
    {
        brightness_mode,//亮度模式
        ez_mode,//光圈模式
        iso_mode,//iso模式
        gain_mode,//增益模式
        shutter_mode,//快门模式
        vshutter_mode,//电子快门模式
        whitebalance_mode,//白平衡模式
        colortemperature_mode,//色温模式
        zoom_mode,//变倍控制
        focus_mode,//聚焦模式
        focus_position,//聚焦位置
        focus_speed,//聚焦速度
        dzoom_mode,//数码变倍模式
        gamma_mode,//伽马模式
        hue_mode,//色度
        sharpness_mode,//锐度
        saturation_mode,//饱和度
        contrast_mode,//对比度
        denoise_mode,//去噪
        highlight_mode,//高光补偿
        debuglog_mode,//调试日志
        powerline_mode,//电力线频率
        bw_mode,//黑白模式
        debuglevel_mode,//调试等级
        photography_mode,//摄影模式
        IsSupportIris,//光门
        led_mode,//白光
        RC_mode,//码率
        allow_mask,
        forbid_mask,
        recover
    }

    /// <summary>
    /// 硬件和软件版本限制
    /// </summary>
    public struct HardwareSoftwareRequirement
    {
        /// <summary>
        /// Lower numbers are the more general cases; supported modes are chosen by comparing these
        /// with the device flags using &lt;=.
        /// </summary>
        public int hardware; // 硬件版本  0：通用 1/2：6条线  3/4：FPC
        public int software; // 软件版本  0：通用 1：有led  2：无led有巡航 3：无led无巡航
    }
}
