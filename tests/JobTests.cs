using System;
using System.IO;
using System.Reflection;
using PeltaLor;
using Xunit;

// The tests share the stand-in SDK's process state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PeltaLor.Tests
{
    /// <summary>
    /// One test a job, called the way the measurement environment calls PeltaLor, on the stand-in
    /// SDK; 127.0.0.11 is the NewNetCamera, 127.0.0.12 the base NetCamera, 127.0.0.13 the F801W.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Discovery returns these three addresses in this order. Once SetCameraSettings runs, each
        /// maps to a different camera class.
        /// </summary>
        internal const string NewIp = "127.0.0.11", BaseIp = "127.0.0.12", F801WIp = "127.0.0.13";

        /// <summary>
        /// Returns a camera with settings applied and, unless open is false, logged in and
        /// streaming. Each step is asserted, so a failure points at the step that broke.
        /// </summary>
        internal static PeltaLor Connect(string ip, bool open = true, StreamFormat format = StreamFormat.MJPEG)
        {
            PeltaLor.InitNet();
            var camera = new PeltaLor();
            // InitCamera refuses an address Scan has not found, so Scan must come first even
            // though its result is unused here.
            camera.Scan();
            Assert.True(camera.InitCamera(ip));
            // SetResolution only accepts sizes in the matched model's table, which is why
            // InitCamera must precede it.
            Assert.True(camera.SetResolution(1280, 720));
            camera.SetFrameRate(30);
            camera.SetStreamFormat(format);
            // SetCameraSettings refuses when nothing is staged, so size, rate and format are set
            // beforehand.
            Assert.True(camera.SetCameraSettings(ip));
            if (open)
            {
                Assert.True(camera.Login());
                Assert.True(camera.Open());
            }
            return camera;
        }

        /// <summary>
        /// Reads the private _camera field, which SetCameraSettings fills with the model's class.
        /// Renaming that field breaks every test that uses Live.
        /// </summary>
        internal static VelreVexNet.NetCamera Live(PeltaLor camera) =>
            (VelreVexNet.NetCamera)typeof(PeltaLor).GetField("_camera", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(camera);

        [Fact]
        public void Job01_InitNetLoadsTableAndDestroyNetStopsDiscovery()
        {
            PeltaLor.InitNet();
            var camera = new PeltaLor();
            Assert.Equal(3, camera.Scan().Length);
            camera.InitCamera(NewIp);
            Assert.NotEmpty(camera.GetResolutionList());

            // After DestroyNet, discovery stops, so Scan on the same instance finds nothing.
            PeltaLor.DestroyNet();
            Assert.Empty(camera.Scan());
        }

        [Fact]
        public void Job02_ScanListsIpsInDiscoveryOrder()
        {
            PeltaLor.InitNet();
            Assert.Equal(new[] { NewIp, BaseIp, F801WIp }, new PeltaLor().Scan());
        }

        [Fact]
        public void Job03_InitCameraMatchesModelInTable()
        {
            PeltaLor.InitNet();
            var camera = new PeltaLor();
            camera.Scan();

            // The F801W entry offers two sizes and only MJPEG.
            Assert.True(camera.InitCamera(F801WIp));
            Assert.Equal(new[] { "1280*720", "640*480" }, camera.GetResolutionList());
            Assert.True(camera.GetStreamFormat(out var formats));
            Assert.Equal(new[] { StreamFormat.MJPEG }, formats);
        }

        [Fact]
        public void Job04_StreamSettingsStagedThenAppliedLive()
        {
            PeltaLor.InitNet();
            var camera = new PeltaLor();
            camera.Scan();
            camera.InitCamera(NewIp);
            // ParseResolution accepts spaces around the *.
            Assert.True(camera.ParseResolution("1280 * 720", out int w, out int h));
            Assert.True(camera.SetResolution(w, h));
            // No live camera exists before SetCameraSettings, so the size is only staged and
            // GetResolution reports false.
            Assert.False(camera.GetResolution(out _, out _));
            Assert.True(camera.GetMaxFrameRate(out int maxFps, w, h));
            // For 1280*720 on this model, the table gives 60 fps.
            Assert.Equal(60, maxFps);
            Assert.True(camera.SetFrameRate(25));
            Assert.True(camera.GetStreamFormat(out var formats));
            // Picks the second format the model lists, so this relies on the table listing at
            // least two.
            Assert.True(camera.SetStreamFormat(formats[1]));
            Assert.True(camera.SetBitrate(20000));
            camera.SetCameraSettings(NewIp);
            camera.Login();
            camera.Open();

            // After Open, the same getters read the live camera instead of the staged values.
            Assert.True(camera.GetResolution(out w, out h));
            Assert.Equal((1280, 720), (w, h));
            Assert.True(camera.GetBitrate(out int bitrate));
            Assert.Equal(20000, bitrate);

            // Once live, each setter takes effect at once: the next frame is 640*480 and the live
            // frame rate is 50.
            Assert.True(camera.SetResolution(640, 480));
            Assert.True(camera.SetFrameRate(50));
            Assert.True(camera.SetStreamFormat(StreamFormat.MJPEG));
            Assert.True(camera.SetBitrate(40000));
            Assert.True(camera.ReadFrame(out int[] frame));
            Assert.Equal(640 * 480, frame.Length);
            camera.GetBitrate(out bitrate);
            Assert.Equal(40000, bitrate);
            Assert.Equal(50, Live(camera).GetCameraSettings().frameRate);
        }

        [Fact]
        public void Job05_SetCameraSettingsCreatesTheModelsClass()
        {
            // The address decides the class, through the model and firmware version read for it.
            Assert.Equal("NewNetCamera", Live(Connect(NewIp, open: false)).GetType().Name);
            Assert.Equal("NetCamera", Live(Connect(BaseIp, open: false)).GetType().Name);
            var camera = Connect(F801WIp, open: false);
            Assert.Equal("F801WNetCamera", Live(camera).GetType().Name);
            // With no bitrate ever set, the F801W still reports 86000.
            Assert.True(camera.GetBitrate(out int bitrate));
            Assert.Equal(86000, bitrate);
        }

        [Fact]
        public void Job06_SessionAndStream()
        {
            var camera = Connect(NewIp, open: false);
            // Logout followed by a fresh Login must work on the same instance.
            Assert.True(camera.Login());
            Assert.True(camera.Logout());
            Assert.True(camera.Login());
            Assert.True(camera.Open());
            Assert.True(camera.ReadFrame(out _));

            Assert.True(camera.Close());
            // Close ends the stream, and ReadFrame fails afterwards.
            Assert.False(camera.ReadFrame(out _));

            // A camera with no stream format set opens as h264, like ChangeStreamSettings.
            var unset = new VelreVexNet.NetCamera();
            unset.SetCameraSettings(new CameraSettings { netInfo = new NetInfo { Ip = BaseIp, Port = 80, Username = "admin", Password = "123456" },
                resolution = new CameraResolution(640, 480), rcMode = "cbr", quality = "high", frameRate = 30, bitrate = 4096, keyFrameInterval = 90 });
            Assert.True(unset.Login());
            Assert.True(unset.Open());
            unset.Close();
        }

        [Fact]
        public void Job07_ReadFrameGivesComputedBgraPixels()
        {
            var camera = Connect(NewIp);
            // Pixels are stored row by row, so x 3, y 1 sits at index 1280 + 3.
            Assert.True(camera.ReadFrame(out int[] frame));
            Assert.Equal(1280 * 720, frame.Length);
            // frame 0 at x 3, y 1: red x, green y, blue x^y, alpha 255
            Assert.Equal(unchecked((int)0xFF030102), frame[1280 + 3]);
            // The second read gives a different value at the same spot, so each call returns a new
            // frame.
            Assert.True(camera.ReadFrame(out frame));
            Assert.Equal(unchecked((int)0xFF040202), frame[1280 + 3]);

            // Once the decoder id is changed to 7, ReadFrame fails.
            camera.SetStreamDecID(7);
            Assert.False(camera.ReadFrame(out _));
        }

        [Fact]
        public void Job08_GetCameraAllInfoReadsRanges()
        {
            var camera = Connect(NewIp);
            // The range getters report what GetCameraAllInfo fetched, so it must run first.
            camera.GetCameraAllInfo();

            camera.GetContrastRange(out int min, out int max, out int def);
            Assert.Equal((0, 100, 50), (min, max, def));
            camera.GetGammaRange(out min, out max, out def);
            Assert.Equal((0, 7, 3), (min, max, def));
            camera.GetExposureShutterTimeRange(out min, out max, out def);
            Assert.Equal((1, 1000, 100), (min, max, def));
            camera.GetFocusRange(out min, out max);
            Assert.Equal((0, 1000), (min, max));
        }

        [Fact]
        public void Job09_Focus()
        {
            var camera = Connect(NewIp);
            // Focus starts in auto mode, where stepping is refused.
            Assert.True(camera.GetFocusMode(out var mode));
            Assert.Equal(FocusMode.FocusAuto, mode);
            Assert.False(camera.FocusAdd());

            Assert.True(camera.SetFocusMode(FocusMode.FocusManual));
            Assert.True(camera.SetFocusValue(300));
            camera.GetFocusMode(out mode);
            camera.GetFocusValue(out int value);
            Assert.Equal((FocusMode.FocusManual, 300), (mode, value));
            // In manual mode each step moves the value by one: 300 becomes 301, then 299 after two
            // steps down.
            Assert.True(camera.FocusAdd());
            camera.GetFocusValue(out value);
            Assert.Equal(301, value);
            Assert.True(camera.FocusSub());
            Assert.True(camera.FocusSub());
            camera.GetFocusValue(out value);
            Assert.Equal(299, value);
        }

        [Fact]
        public void Job10_Exposure()
        {
            var camera = Connect(NewIp);
            camera.GetCameraAllInfo();
            camera.GetExposureBrightRange(out int min, out int max, out int def);
            Assert.Equal((0, 100, 50), (min, max, def));
            camera.GetExposureGainRange(out min, out max, out def);
            Assert.Equal((0, 100, 0), (min, max, def));

            // Brightness is set while exposure is still auto, because manual mode refuses it. Gain
            // and shutter follow the switch to manual, because auto mode refuses them.
            Assert.True(camera.SetExposureBright(60));
            Assert.True(camera.setExposureMode(ExposureMode.ExpManual));
            Assert.True(camera.SetExposureGain(10));
            Assert.True(camera.SetExposureShutterTime(200));
            Assert.True(camera.GetExposure(out var mode, out int bright, out int shutter, out int gain));
            Assert.Equal((ExposureMode.ExpManual, 60, 200, 10), (mode, bright, shutter, gain));
        }

        [Fact]
        public void Job11_WhiteBalance()
        {
            var camera = Connect(NewIp);
            camera.GetCameraAllInfo();
            Assert.True(camera.SetWbMode(WbMode.WBManual));
            Assert.True(camera.SetWbRBG(500, 300, 400));
            Assert.True(camera.GetWbMode(out var mode));
            Assert.Equal(WbMode.WBManual, mode);
            camera.GetWbRGB(out int r, out int g, out int b);
            Assert.Equal((500, 300, 400), (r, g, b));

            // SetWbDefault returns the default gains and applies them, as the read that follows
            // shows.
            Assert.True(camera.SetWbDefault(out r, out g, out b));
            Assert.Equal((628, 256, 421), (r, g, b));
            camera.GetWbRGB(out r, out g, out b);
            Assert.Equal((628, 256, 421), (r, g, b));
        }

        [Fact]
        public void Job12_FlipAndMirror()
        {
            var camera = Connect(NewIp);
            Assert.True(camera.SetFlip(true));
            camera.GetFlip(out bool flip);
            camera.GetMirror(out bool mirror);
            // Setting flip leaves mirror unchanged.
            Assert.Equal((true, false), (flip, mirror));

            Assert.True(camera.SetMirror(true));
            camera.GetMirror(out mirror);
            Assert.True(mirror);
        }

        [Fact]
        public void Job13_ImageSwitches()
        {
            var camera = Connect(NewIp);
            // Each of the four switches is set and then read back separately.
            Assert.True(camera.SetCAC(true));
            Assert.True(camera.SetFlick(true));
            Assert.True(camera.SetMonochrome(true));
            Assert.True(camera.SetDefog(true));

            camera.GetCAC(out bool cac);
            camera.GetFlick(out bool flick);
            camera.GetMonochrome(out bool monochrome);
            camera.GetDefog(out bool defog);
            Assert.Equal((true, true, true, true), (cac, flick, monochrome, defog));
        }

        [Fact]
        public void Job14_ImageValues()
        {
            var camera = Connect(NewIp);
            camera.GetCameraAllInfo();
            Assert.True(camera.SetContrast(70));
            Assert.True(camera.SetSaturation(40));
            Assert.True(camera.SetHue(30));
            Assert.True(camera.SetSharpness(20));
            Assert.True(camera.SetGamma(5));
            Assert.True(camera.SetDRC(4));
            Assert.True(camera.SetScene(2));

            camera.GetContrast(out int contrast);
            camera.GetSaturation(out int saturation);
            camera.GetHue(out int hue);
            camera.GetSharpness(out int sharpness);
            camera.GetGamma(out int gamma);
            camera.GetDRC(out int drc);
            camera.GetSceneMode(out int scene);
            Assert.Equal((70, 40, 30, 20, 5, 4, 2), (contrast, saturation, hue, sharpness, gamma, drc, scene));
            camera.GetDRCRange(out int min, out int max, out int def);
            Assert.Equal((0, 10, 0), (min, max, def));
            // Contrast enhancement is set on the live object and read back through its all-info
            // result.
            Assert.True(Live(camera).SetContrastEnhancementValue(7));
            Assert.Equal(7, Live(camera).GetNetCameraAllInfo().ContrastEnhancement.cur);

            // The out parameters come in the order hue, sharpness, saturation, contrast, gamma,
            // which differs from the getter order above. The defaults are applied as well as
            // returned.
            Assert.True(camera.SetImageDefault(out hue, out sharpness, out saturation, out contrast, out gamma));
            Assert.Equal((50, 50, 50, 50, 3), (hue, sharpness, saturation, contrast, gamma));
            camera.GetContrast(out contrast);
            camera.GetSaturation(out saturation);
            camera.GetHue(out hue);
            camera.GetSharpness(out sharpness);
            camera.GetGamma(out gamma);
            Assert.Equal((50, 50, 50, 50, 3), (contrast, saturation, hue, sharpness, gamma));
        }

        [Fact]
        public void Job15_NetworkSettings()
        {
            var camera = Connect(NewIp);
            // Wired and wireless addresses are set by separate calls. The wireless one shows up
            // only after GetCameraAllInfo refreshes the cached info.
            Assert.True(camera.SetIpv4(false, "127.0.0.21", "127.0.0.1", "255.0.0.0", "127.0.0.1", "127.0.0.1", "02:00:00:00:00:01"));
            Assert.True(camera.SetWirelessIPv4(false, "127.0.0.31", "127.0.0.1", "255.0.0.0", "127.0.0.1", "127.0.0.1", "02:00:00:00:00:02"));
            Assert.True(camera.SetWireless("sta", "enable", "", "", "lab", "secret", "wpa2"));
            camera.GetCameraAllInfo();
            Assert.Equal("127.0.0.31", Live(camera).GetNetCameraAllInfo().ipInfo.wirelessIp);
        }

        [Fact]
        public void Job16_Zoom()
        {
            var camera = Connect(NewIp);
            // In absolute mode, values within the limits read back unchanged, speed included.
            Assert.True(camera.SetZoom(8, 2, 3, ZoomMode.ZoomAbsolute));
            Assert.True(camera.GetZoom(out int eZoom, out int dZoom, out int speed));
            Assert.Equal((8, 2, 3), (eZoom, dZoom, speed));
        }

        [Fact]
        public void Job17_LoggingGoesToTheSetPath()
        {
            // A unique file name keeps this test from reading another run's log.
            string path = Path.Combine(Path.GetTempPath(), $"peltalor-{Guid.NewGuid()}.log");
            try
            {
                PeltaLor.SetEnableLogger(true);
                PeltaLor.SetLogPath(path);
                PeltaLor.InitNet();
                // With logging on and the path set, InitNet writes its completion message to that
                // file.
                Assert.Contains("init over", File.ReadAllText(path));
            }
            finally
            {
                // Logging is switched off and the path cleared even on failure, since these
                // settings are static and would carry into later tests.
                PeltaLor.SetEnableLogger(false);
                PeltaLor.SetLogPath("");
                File.Delete(path);
            }
        }

        [Fact]
        public void Job19_SupportedControlModesOfShippedModel()
        {
            PeltaLor.InitNet();
            // Reads the shipped cameras.json from the test output directory.
            var table = new CameraInfoParser().ParseAllCameras(File.ReadAllText("cameras.json"));

            var modes = CameraInfoParser.FindCameraByModel(table, "L314").GetSupportedControlModes();
            // The expected list also fixes the order in which GetSupportedControlModes returns the
            // modes for this model.
            Assert.Equal(new[] { ControlMode.brightness_mode, ControlMode.zoom_mode, ControlMode.dzoom_mode, ControlMode.focus_mode, ControlMode.hue_mode }, modes);
        }

        /// <summary>
        /// Jobs 8 to 16 on the base NetCamera and the F801WNetCamera, through their own commands;
        /// the F801W's table entry has no zoom range, so its zoom clamps to 0.
        /// </summary>
        [Theory]
        [InlineData(BaseIp, 100, 8)]
        [InlineData(F801WIp, 33, 0)]
        public void Jobs08To16_OnFirstGenerationClasses(string ip, int gainMax, int zoom)
        {
            // The base class reports a gain maximum of 100 and keeps eZoom 8. The F801W reports 33
            // and reads zoom back as 0.
            var camera = Connect(ip);
            camera.GetCameraAllInfo();
            camera.GetExposureGainRange(out _, out int max, out _);
            Assert.Equal(gainMax, max);
            camera.GetContrastRange(out int min, out max, out int def);
            Assert.Equal((0, 100, 50), (min, max, def));

            Assert.True(camera.SetFocusMode(FocusMode.FocusManual));
            Assert.True(camera.SetFocusValue(300));
            camera.GetFocusMode(out var focusMode);
            camera.GetFocusValue(out int focus);
            Assert.Equal((FocusMode.FocusManual, 300), (focusMode, focus));
            Assert.True(camera.FocusAdd());
            camera.GetFocusValue(out focus);
            Assert.Equal(301, focus);
            Assert.True(camera.FocusSub());
            Assert.True(camera.FocusSub());
            camera.GetFocusValue(out focus);
            Assert.Equal(299, focus);

            Assert.True(camera.SetExposureBright(60));
            Assert.True(camera.setExposureMode(ExposureMode.ExpManual));
            Assert.True(camera.SetExposureGain(10));
            // Shutter time is not checked on these classes, unlike the NewNetCamera job.
            camera.GetExposure(out var exposureMode, out int bright, out _, out int gain);
            Assert.Equal((ExposureMode.ExpManual, 60, 10), (exposureMode, bright, gain));

            Assert.True(camera.SetWbMode(WbMode.WBManual));
            Assert.True(camera.SetWbRBG(500, 300, 400));
            camera.GetWbMode(out var wbMode);
            camera.GetWbRGB(out int r, out int g, out int b);
            Assert.Equal((WbMode.WBManual, 500, 300, 400), (wbMode, r, g, b));

            Assert.True(camera.SetMirror(true));
            camera.GetMirror(out bool mirror);
            Assert.True(mirror);

            Assert.True(camera.SetCAC(true));
            Assert.True(camera.SetFlick(true));
            Assert.True(camera.SetDefog(true));
            camera.GetCAC(out bool cac);
            camera.GetFlick(out bool flick);
            camera.GetDefog(out bool defog);
            Assert.Equal((true, true, true), (cac, flick, defog));

            Assert.True(camera.SetContrast(70));
            Assert.True(camera.SetDRC(4));
            Assert.True(camera.SetScene(2));
            camera.GetContrast(out int contrast);
            camera.GetDRC(out int drc);
            camera.GetSceneMode(out int scene);
            Assert.Equal((70, 4, 2), (contrast, drc, scene));
            Assert.True(camera.SetGamma(5));
            // The default gamma is taken from the call rather than fixed, while contrast must
            // return to 50 on both classes.
            Assert.True(camera.SetImageDefault(out _, out _, out _, out _, out int defGamma));
            camera.GetContrast(out contrast);
            camera.GetGamma(out int gamma);
            Assert.Equal((50, defGamma), (contrast, gamma));

            // With the first flag true and every address empty, the call still succeeds on both
            // classes.
            Assert.True(camera.SetIpv4(true, "", "", "", "", "", ""));

            Assert.True(camera.SetZoom(8, 0, 2, ZoomMode.ZoomAbsolute));
            camera.GetZoom(out int eZoom, out int dZoom, out int speed);
            Assert.Equal((zoom, 0, 2), (eZoom, dZoom, speed));
        }
    }
}
