/*
 * Checks the parser that turns the camera table JSON into CameraInfo entries. It covers per-model
 * fields, the d/n resolution tables, stream formats, the required method sections, model lookup
 * and resolution-key parsing. Table builds a minimal valid document: every name in Sections
 * becomes a section, and one L116 entry is added. Table can also leave out one section to test the
 * refusal path.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using PeltaLor;
using Xunit;

namespace PeltaLor.Tests
{
    public class CameraInfoParserTests
    {
        /// <summary>
        /// Each name becomes a required top-level key of the generated table. Leaving out
        /// SocControlMethodDspOsd alone is enough to make ParseAllCameras return null.
        /// </summary>
        internal static readonly string[] Sections =
        {
            "SocControlMethodIpc", "SocControlMethodIpcFocus", "SocControlMethodIpcColor", "SocControlMethodIpcRecord",
            "SocControlMethodIpcSerial", "SocControlMethodLinux", "SocControlMethodKernel", "SocControlMethodDsp",
            "SocControlMethodDspExposure", "SocControlMethodDspFocus", "SocControlMethodDspVideo", "SocControlMethodDspImage",
            "SocControlMethodDspOsd", "SocControlMethodDspWhiteBalance", "SocControlMethodDspDataCollect", "SocControlMethodDspZoom"
        };

        private static JObject Table(string skip = null)
        {
            var root = new JObject();
            foreach (var name in Sections.Where(n => n != skip))
                root[name] = new JObject { ["supportMethod"] = new JArray("set_image_value", "get_image_value") };
            // The d_table key "bad" is not a resolution and must be skipped, which leaves one
            // size. For that size, 300 over the n_table's 10 gives 30 fps.
            root["objects"] = JObject.Parse(@"{ ""L116_IPC"": {
                ""model"": ""L116"",
                ""d_table"": { ""1920*1080"": 300, ""bad"": 1 },
                ""n_table"": { ""1920*1080"": 10 },
                ""video_format"": [ ""MJPEG"", ""H264"" ],
                ""hue"": { ""min"": 0, ""max"": 100, ""def"": 50 },
                ""is_support_ezoom"": true,
                ""supported_control_modes"": { ""ip"": { ""hue_mode"": [ { ""hardware"": 0, ""software"": 0 } ] }, ""ez"": {}, ""aii"": {} } } }");
            return root;
        }

        [Fact]
        public void ParseAllCameras_ReadsFieldsTablesAndVersion()
        {
            var cameras = new CameraInfoParser().ParseAllCameras(Table().ToString());

            var camera = Assert.Single(cameras);
            Assert.Equal("L116", camera.info.Model);
            // The entry carries no version key, yet the parser reports 180.
            Assert.Equal(180, camera.info.version);
            Assert.Equal(new[] { StreamFormat.MJPEG, StreamFormat.H264 }, camera.streamFormats);
            Assert.Equal(100, camera.hue.max);
            Assert.True(camera.isSupportEzoom);
            Assert.Equal(30, camera.resolutionConfig.GetMaxFps(new CameraResolution(1920, 1080)));
            Assert.Single(camera.resolutionConfig.GetAllResolutions());
            Assert.Contains(ControlMode.hue_mode, camera.supportedControlModesLists["ip"].Keys);
            // The parsed method list lands in a static field. It stays set after the parse returns
            // and is shared across all parser instances.
            Assert.Contains("get_image_value", CameraInfoParser.SocControlMethodDspZoom);
        }

        [Fact]
        public void ParseAllCameras_NullWhenSectionMissingOrInputEmpty()
        {
            Assert.Null(new CameraInfoParser().ParseAllCameras(Table("SocControlMethodDspOsd").ToString()));
            Assert.Null(new CameraInfoParser().ParseAllCameras(""));
        }

        [Fact]
        public void CameraModelInfoParser_KeepsNegativeRangeBound()
        {
            // Range strings put ~ between the bounds, and a leading minus stays with the lower
            // bound.
            var camera = new CameraModelInfoParser().Parse(JObject.Parse(@"{ ""camera_model"": ""L314C"", ""hue_range"": ""-10~10"" }"));
            Assert.Equal((-10, 10), (camera.Hue.min, camera.Hue.max));
        }

        [Fact]
        public void FindCameraByModel_MatchesPartOfModel()
        {
            // The first entry's model is never set, and the search must pass over it without
            // failing.
            var cameras = new List<CameraInfo> { new CameraInfo(), new CameraInfo() };
            cameras[1].info.Model = "L116A";

            // Matching ignores case and accepts the query as part of the model, so l116 finds
            // L116A. An unknown model or a null list gives null.
            Assert.Same(cameras[1], CameraInfoParser.FindCameraByModel(cameras, "l116"));
            Assert.Null(CameraInfoParser.FindCameraByModel(cameras, "F801W"));
            Assert.Null(CameraInfoParser.FindCameraByModel(null, "L116"));
        }

        [Fact]
        public void TryParseResolutionAndParseTable_SkipBadKeys()
        {
            // Spaces around either number are tolerated. Only * separates, and exactly two parts
            // are allowed.
            Assert.True(CameraInfoParser.TryParseResolution(" 1280 * 720", out int w, out int h));
            Assert.Equal((1280, 720), (w, h));
            Assert.False(CameraInfoParser.TryParseResolution("1280x720", out _, out _));
            Assert.False(CameraInfoParser.TryParseResolution("1*2*3", out _, out _));

            // Keys that do not parse as two numbers, such as a*b and 720p, are dropped rather than
            // failing the whole table.
            var table = new CameraInfoParser().ParseTable(JObject.Parse(@"{ ""640*480"": 60, ""a*b"": 1, ""720p"": 2 }"));
            Assert.Equal(new KeyValuePair<CameraResolution, int>(new CameraResolution(640, 480), 60), Assert.Single(table));
        }

        [Fact]
        public void GetMaxFps_DividesDByNAndGivesZeroOtherwise()
        {
            var hd = new CameraResolution(1280, 720);
            var vga = new CameraResolution(640, 480);
            var config = new ResolutionConfig
            {
                dTable = new Dictionary<CameraResolution, int> { [hd] = 600, [vga] = 300 },
                nTable = new Dictionary<CameraResolution, int> { [hd] = 20, [vga] = 0 }
            };

            // 600 over 20 gives 30. A zero divisor and a size missing from the tables both give 0
            // instead of throwing.
            Assert.Equal(30, config.GetMaxFps(hd));
            Assert.Equal(0, config.GetMaxFps(vga));
            Assert.Equal(0, config.GetMaxFps(new CameraResolution(320, 240)));
        }
    }
}
