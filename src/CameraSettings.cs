namespace PeltaLor
{
    /// <summary>
    /// 摄像头设置
    /// </summary>
    public class CameraSettings
    {
        public string rcMode { get; set; } // 码率控制模式（CBR/VBR）
        public string quality { get; set; }   // 画质（low/mid/high/veryhigh）
        /// <summary>
        /// The nullable members mean "not set yet", and the setters in PeltaLor use that to
        /// choose between staging and applying.
        /// </summary>
        public int? bitrate { get; set; } // 码率（master子结构）
        public int? keyFrameInterval { get; set; } // 关键帧间隔（master子结构）
        public int? frameRate { get; set; }   // 帧率（单调递增强制检查）
        public PixFormat? pixFormat { get; set; } // 像素格式（BGRA8888）

        public StreamFormat? streamFormat { get; set; } // 视频格式

        public CameraResolution resolution { get; set; }

        public NetInfo netInfo;



        /// <summary>
        /// 获取当前主码流所有参数（等效Python get_cur_master_stream）
        /// </summary>
        public void Masterstream()
        {

        }

        /// <summary>
        /// 获取当前子码流所有参数（等效Python get_cur_sub_stream）
        /// </summary>
        public void Substream()
        {
           
        }
    }
}
