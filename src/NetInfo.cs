/*
 * Fixed-layout device record for interop: each string is marshaled inline as a 64-character
 * ByValTStr buffer, so longer text is cut to fit, and the version and port ints follow. Discovery
 * returns these, FindDeviceIndexByIp matches on Ip, and SetCameraSettings copies one and sets its
 * login.
 */
namespace PeltaLor
{
    /// <summary>
    /// 基础结构体
    /// </summary>
    public struct NetInfo
    {
        //ip地址   
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 64)]
        public string Ip;

        //摄像头型号
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 64)]
        public string Model;

        //硬件版本号  例如V2.0
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 64)]
        public string HardwareVersion;

        //软件版本号 例如V3.3
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 64)]
        public string SoftwareVersion;



        //用户名和密码
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 64)]
        public string Username;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 64)]
        public string Password;


        /// <summary>
        /// SetCameraSettings passes this with Model to NetCamera.Create when it builds the live
        /// camera.
        /// </summary>
        public int version;

        //端口
        public int Port;

    };
}
