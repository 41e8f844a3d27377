using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using PeltaLor;
using Xunit;
using static PeltaLor.Tests.JobTests;

namespace PeltaLor.Tests
{
    /// <summary>
    /// The rules, branches and error paths the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        private static PeltaLor Found(string ip)
        {
            PeltaLor.InitNet();
            var camera = new PeltaLor();
            camera.Scan();
            camera.InitCamera(ip);
            return camera;
        }

        private static Dictionary<ControlMode, List<HardwareSoftwareRequirement>> Modes(params (ControlMode mode, int hardware, int software)[] modes)
        {
            // A later duplicate mode replaces the earlier one rather than adding a second
            // requirement.
            var result = new Dictionary<ControlMode, List<HardwareSoftwareRequirement>>();
            foreach (var (mode, hardware, software) in modes)
                result[mode] = new List<HardwareSoftwareRequirement> { new HardwareSoftwareRequirement { hardware = hardware, software = software } };
            return result;
        }

        [Fact]
        public void Bitrate_CappedPerFormatStagedAndLive()
        {
            var camera = Found(NewIp);
            // The bitrate is capped when SetBitrate runs, using the format staged at that moment.
            // With none staged yet, 50000 becomes 30000, and staging MJPEG afterwards does not
            // raise it.
            camera.SetBitrate(50000);
            camera.SetResolution(1280, 720);
            camera.SetFrameRate(30);
            camera.SetStreamFormat(StreamFormat.MJPEG);
            camera.SetCameraSettings(NewIp);
            camera.GetBitrate(out int bitrate);
            Assert.Equal(30000, bitrate);

            camera = Found(NewIp);
            // With MJPEG staged first, 90000 is capped at 86000 instead.
            camera.SetStreamFormat(StreamFormat.MJPEG);
            camera.SetBitrate(90000);
            camera.SetResolution(1280, 720);
            camera.SetFrameRate(30);
            camera.SetCameraSettings(NewIp);
            camera.GetBitrate(out bitrate);
            Assert.Equal(86000, bitrate);

            camera.Login();
            camera.Open();
            // Once live, the cap still holds at 86000. Switching to H264 lowers the current
            // bitrate to 30000, and a later 50000 is cut to that same 30000.
            camera.SetBitrate(70000);
            camera.SetBitrate(90000);
            camera.GetBitrate(out bitrate);
            Assert.Equal(86000, bitrate);
            camera.SetStreamFormat(StreamFormat.H264);
            camera.GetBitrate(out bitrate);
            Assert.Equal(30000, bitrate);
            camera.SetBitrate(50000);
            camera.GetBitrate(out bitrate);
            Assert.Equal(30000, bitrate);
        }

        [Fact]
        public void FrameRate_CappedAtTableMaximumForLiveSize()
        {
            var camera = Connect(NewIp);
            // An excessive rate is clamped, not refused: 100 becomes 60 at 1280*720, and 45
            // becomes 30 after the live size changes to 1920*1080.
            Assert.True(camera.SetFrameRate(100));
            Assert.Equal(60, Live(camera).GetCameraSettings().frameRate);

            camera.SetResolution(1920, 1080);
            camera.SetFrameRate(45);
            Assert.Equal(30, Live(camera).GetCameraSettings().frameRate);
        }

        [Fact]
        public void SetResolution_RefusesSizeNotInTable()
        {
            // 800*600 is not in the model's table, so it is refused. On the F801W, a refused live
            // change leaves the size at 1280*720.
            Assert.False(Found(NewIp).SetResolution(800, 600));

            var camera = Connect(F801WIp);
            Assert.False(camera.SetResolution(1920, 1080));
            camera.GetResolution(out int w, out int h);
            Assert.Equal((1280, 720), (w, h));
        }

        [Fact]
        public void ParseResolution_Rejections()
        {
            var camera = new PeltaLor();
            // Rejects blank input, a separator other than *, non-digit characters and a zero
            // width.
            Assert.False(camera.ParseResolution(" ", out _, out _));
            Assert.False(camera.ParseResolution("1280x720", out _, out _));
            Assert.False(camera.ParseResolution("1280*7a0", out _, out _));
            Assert.False(camera.ParseResolution("0*720", out _, out _));
        }

        [Fact]
        public void ExposureAndWhiteBalanceSettersRefusedInWrongMode()
        {
            var camera = Connect(NewIp);
            // Exposure starts in auto mode, which refuses gain and shutter, and white balance
            // starts in a mode that refuses RGB gains. Manual exposure refuses brightness in turn.
            Assert.False(camera.SetExposureGain(10));
            Assert.False(camera.SetExposureShutterTime(200));
            Assert.False(camera.SetWbRBG(500, 300, 400));

            camera.setExposureMode(ExposureMode.ExpManual);
            Assert.False(camera.SetExposureBright(60));
        }

        [Fact]
        public void Zoom_ClampedAtMaxAndSplitOnFirstGeneration()
        {
            var camera = Connect(NewIp);
            camera.GetCameraAllInfo();
            // On the NewNetCamera after GetCameraAllInfo, 15 and 9 clamp to 10 and 5. On the base
            // class, 12 with 3 gives 10 and 3, but 8 with 3 gives 8 and 0.
            camera.SetZoom(15, 9, 1, ZoomMode.ZoomAbsolute);
            camera.GetZoom(out int eZoom, out int dZoom, out _);
            Assert.Equal((10, 5), (eZoom, dZoom));

            camera = Connect(BaseIp);
            camera.SetZoom(12, 3, 1, ZoomMode.ZoomAbsolute);
            camera.GetZoom(out eZoom, out dZoom, out _);
            Assert.Equal((10, 3), (eZoom, dZoom));
            camera.SetZoom(8, 3, 1, ZoomMode.ZoomAbsolute);
            camera.GetZoom(out eZoom, out dZoom, out _);
            Assert.Equal((8, 0), (eZoom, dZoom));
        }

        [Fact]
        public void InitCameraAndSetCameraSettings_RefuseIpScanDidNotFind()
        {
            PeltaLor.InitNet();
            var camera = new PeltaLor();
            // InitCamera refuses every address before Scan. After Scan, unknown and empty
            // addresses are still refused, and a found camera needs staged settings before
            // SetCameraSettings succeeds.
            Assert.False(camera.InitCamera(NewIp));

            camera.Scan();
            Assert.False(camera.InitCamera("127.0.0.99"));
            Assert.False(camera.SetCameraSettings("127.0.0.99"));
            Assert.False(camera.SetCameraSettings(""));
            Assert.True(camera.InitCamera(NewIp));
            Assert.False(camera.SetCameraSettings(NewIp));
        }

        [Fact]
        public void ReadFrame_FailsBeforeOpen()
        {
            var camera = Connect(NewIp, open: false);
            camera.Login();
            // Login alone is not enough to read frames; Open must follow.
            Assert.False(camera.ReadFrame(out _));
        }

        [Fact]
        public void Login_RefusedWithoutSettingsOrWithWrongCredentials()
        {
            // Found never calls SetCameraSettings, so Login has no account to use.
            Assert.False(Found(NewIp).Login());

            var camera = new VelreVexNet.NetCamera();
            camera.SetCameraSettings(new CameraSettings { netInfo = new NetInfo { Ip = NewIp, Port = 80, Username = "admin", Password = "wrong" } });
            Assert.False(camera.Login());

            // SetCameraSettings logs in with the account in the table's "login" section.
            var table = JObject.Parse(File.ReadAllText("cameras.json"));
            // A table copy with a changed password is loaded, and the copy file is deleted before
            // use, so ReadCurCameraInfo has already read it in. The shipped table is reloaded at
            // the end so later tests get the working account.
            table["login"]["passwd"] = "wrong";
            string path = Path.GetTempFileName();
            File.WriteAllText(path, table.ToString());
            PeltaLor.ReadCurCameraInfo(path);
            File.Delete(path);
            var staged = new PeltaLor();
            staged.Scan();
            staged.InitCamera(NewIp);
            staged.SetResolution(1280, 720);
            staged.SetFrameRate(30);
            staged.SetStreamFormat(StreamFormat.MJPEG);
            // SetCameraSettings still succeeds with the wrong password; the failure only shows at
            // Login.
            Assert.True(staged.SetCameraSettings(NewIp));
            Assert.False(staged.Login());
            PeltaLor.ReadCurCameraInfo("cameras.json");
        }

        [Fact]
        public void VersionFromSoftwareVer_ConcatenatesDigitRuns()
        {
            // The test pins 173 for V1.7.3 and 30 for 2.10. A string with no digits gives 0.
            Assert.Equal(173, VelreVexNet.NetCamera.VersionFromSoftwareVer("V1.7.3"));
            Assert.Equal(30, VelreVexNet.NetCamera.VersionFromSoftwareVer("2.10"));
            Assert.Equal(0, VelreVexNet.NetCamera.VersionFromSoftwareVer("V"));
        }

        [Fact]
        public void Create_PicksClassByModelAndFirmware()
        {
            string Created(string model, int version) => VelreVexNet.NetCamera.Create(model, version).GetType().Name;

            // M114 stays on the base class even at version 999, and F801W gets its own class. C313
            // switches to NewNetCamera at 180 and L116 at 170. A model not listed here gets
            // NewNetCamera.
            Assert.Equal("NetCamera", Created("M114_IPC", 999));
            Assert.Equal("F801WNetCamera", Created("F801W_IPC", 0));
            Assert.Equal("NetCamera", Created("C313_IPC", 179));
            Assert.Equal("NewNetCamera", Created("C313_IPC", 180));
            Assert.Equal("NetCamera", Created("L116_IPC", 169));
            Assert.Equal("NewNetCamera", Created("L116_IPC", 170));
            Assert.Equal("NewNetCamera", Created("X999_IPC", 0));

            // checkVersion returns 0 for null and 160 for a list holding set_image and get_image.
            Assert.Equal(0, VelreVexNet.NetCamera.checkVersion(null));
            Assert.Equal(160, VelreVexNet.NetCamera.checkVersion(new List<string> { "set_image", "get_image" }));
        }

        [Fact]
        public void VersionFlags_ReadOverSessionAndZeroWhenUnknown()
        {
            PeltaLor.InitNet();
            var camera = new VelreVexNet.NetCamera();
            camera.SetCameraSettings(new CameraSettings { netInfo = new NetInfo { Ip = NewIp, Port = 80, Username = "admin", Password = "123456", SoftwareVersion = "V9.1" } });
            camera.GetNetCameraVersion();
            camera.CheckHardwareVersion(out int hardware);
            camera.CheckSoftwareVersion(out int software);
            Assert.Equal((0, 0), (hardware, software));

            camera.Login();
            camera.GetNetCameraVersion();
            camera.CheckHardwareVersion(out hardware);
            camera.CheckSoftwareVersion(out software);
            Assert.Equal((3, 1), (hardware, software));
        }

        [Fact]
        public void GetSupportedControlModes_FiltersByRequirementAndZoomSupport()
        {
            PeltaLor.InitNet();
            var info = new CameraInfo { isSupportEzoom = true };
            info.info.Model = "X999_IPC";
            info.supportedControlModesLists = new Dictionary<string, Dictionary<ControlMode, List<HardwareSoftwareRequirement>>>
            {
                ["ip"] = Modes((ControlMode.zoom_mode, 0, 0), (ControlMode.dzoom_mode, 0, 0), (ControlMode.led_mode, 1, 1), (ControlMode.hue_mode, 1, 0)),
                ["ez"] = Modes((ControlMode.hue_mode, 0, 0), (ControlMode.zoom_mode, 0, 0)),
                ["aii"] = Modes((ControlMode.focus_mode, 0, 0), (ControlMode.dzoom_mode, 0, 0))
            };
            // Each mode appears once, in the group order ip, ez, aii. led_mode and the ip entry of
            // hue_mode ask for version 1 and are left out, but hue_mode still enters through ez.
            // With isSupportEzoom set, zoom_mode is kept and dzoom_mode dropped.
            Assert.Equal(new[] { ControlMode.zoom_mode, ControlMode.hue_mode, ControlMode.focus_mode }, info.GetSupportedControlModes());

            info.isSupportEzoom = false;
            info.isSupportDzoom = true;
            // With only isSupportDzoom set, the choice flips and dzoom_mode takes zoom_mode's
            // place at the front.
            Assert.Equal(new[] { ControlMode.dzoom_mode, ControlMode.hue_mode, ControlMode.focus_mode }, info.GetSupportedControlModes());
        }
    }
}
