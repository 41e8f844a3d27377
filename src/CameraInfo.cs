/*
 * Defines the data types that describe a camera's adjustable settings and network configuration,
 * and turns per-model JSON capability descriptions into CameraInfo objects. CameraModelInfoParser
 * takes a JSON array of camera entries, or an object holding one, and runs each entry through a
 * fixed chain of section parsers. Those parsers fill ranges and defaults into CommonAttribute
 * values, and they record the highest frame rate for each resolution in a MaxFpsResolutionConfig.
 * F801WNetCamera fills its ranges and defaults from values written into the code. It then copies
 * current values from JSON that the camera reports, into the shared m_cameraInfo inherited from
 * its base class.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using static PeltaLor.VelreVexNet;

namespace PeltaLor
{
    /// <summary>
    /// An integer setting with its current value, bounds, default and step. Every caller here
    /// builds it as new CommonAttribute() or with an object initializer. Both use the struct's
    /// parameterless form, so all fields start at 0, not at the constructor's -1 and 1.
    /// </summary>
    public struct CommonAttribute
    {
        public int cur;
        public int min;
        public int max;
        public int def;
        public int res;

        public CommonAttribute(int cur = -1, int min = 0, int max = 0, int def = 0, int res = 1)
        {
            this.cur = cur;
            this.min = min;
            this.max = max;
            this.def = def;
            this.res = res;
        }
    }

    /// <summary>
    /// The parser fills region when regionVersion is 1 and fills regionV2 for any other value, so
    /// only one of the two is set from JSON.
    /// </summary>
    public class FocusInfo
    {
        public FocusMode mode;
        public bool enable;
        public CommonAttribute value;
        public CommonAttribute speed;
        public FocusRegion region;
        public FocusRegionV2 regionV2;
        public int regionVersion = 1;
    }

    /// <summary>
    /// The only constructor sets all three fields, so the initializer on enable is always replaced
    /// by the argument.
    /// </summary>
    public class LedPartInfo
    {
        public int index;
        public bool enable = true;
        public int level;
        public LedPartInfo(int index, bool enable, int level)
        {
            this.index = index;
            this.enable = enable;
            this.level = level;
        }
    }

    /// <summary>
    /// Wired and wireless network settings, all held as strings or flags and compared field by
    /// field.
    /// </summary>
    public class IpInfo
    {
        public bool enWireless;
        public bool dhcp;
        public string ip;
        public string gateway;
        public string netmask;
        public string mac;
        public string dns1;
        public string dns2;
        public bool wirelessDhcp;
        public string wirelessIp;
        public string wirelessGateway;
        public string wirelessNetmask;
        public string wirelessMac;
        public string wirelessDns1;
        public string wirelessDns2;
        public string wirelessType;
        public string wirelessNet;
        public string wirelessApSsid;
        public string wirelessApPasswd;
        public string wirelessStaSsid;
        public string wirelessStaPasswd;
        public string wirelessEnc;
        public string wirelessSsid;
        public string wirelessPasswd;

        public IpInfo()
        {
            enWireless = false;
            dhcp = false;
            wirelessDhcp = false;
        }

        /// <summary>
        /// Returns false for null or for any object that is not an IpInfo. String fields use
        /// ordinal, case-sensitive comparison, so "aa:bb" and "AA:BB" as MAC values make the
        /// objects unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var item = obj as IpInfo;
            if (item != null)
            {
                bool equal = (dhcp == item.dhcp) && (ip == item.ip) && (gateway == item.gateway) &&
                            (netmask == item.netmask) && (mac == item.mac) && (dns1 == item.dns1) && (dns2 == item.dns2);
                equal = equal && (wirelessDhcp == item.wirelessDhcp) && (wirelessIp == item.wirelessIp) &&
                        (wirelessGateway == item.wirelessGateway) && (wirelessNetmask == item.wirelessNetmask) &&
                        (wirelessMac == item.wirelessMac) && (wirelessDns1 == item.wirelessDns1) &&
                        (wirelessDns2 == item.wirelessDns2) && (wirelessType == item.wirelessType) &&
                        (wirelessNet == item.wirelessNet) && (wirelessSsid == item.wirelessSsid) &&
                        (wirelessPasswd == item.wirelessPasswd) && (wirelessApSsid == item.wirelessApSsid) &&
                        (wirelessApPasswd == item.wirelessApPasswd) && (wirelessStaSsid == item.wirelessStaSsid) &&
                        (wirelessStaPasswd == item.wirelessStaPasswd) && (wirelessEnc == item.wirelessEnc) && enWireless == item.enWireless;
                return equal;
            }
            return false;
        }

        /// <summary>
        /// Goes through the static object.Equals, so two nulls compare equal and one null compares
        /// unequal. Otherwise it reaches the instance Equals. Writing left == right here would call
        /// this operator again without end.
        /// </summary>
        public static bool operator ==(IpInfo left, IpInfo right)
        {
            return Equals(left, right);
        }
        public static bool operator !=(IpInfo left, IpInfo right)
        {
            return !Equals(left, right);
        }
    }

    public partial class CameraInfo
    {
        /// <summary>
        /// ParseModelInfo fills model with the letters-and-digits base and puts the single
        /// following letter into modelSuffix.
        /// </summary>
        public string model;
        public string modelSuffix;
        public CommonAttribute Hue;
        public CommonAttribute Saturation;
        public CommonAttribute Contrast;
        public CommonAttribute Sharpness;
        public CommonAttribute Drc;
        public CommonAttribute ZoomSpeed;
        public CommonAttribute Zoom;
        public CommonAttribute Dzoom;
        public CommonAttribute ContrastEnhancement;
        /// <summary>
        /// Filled by ParseResolutionConfig and keyed by CameraResolution, so key equality depends
        /// on both Width/Height and the Size text.
        /// </summary>
        internal MaxFpsResolutionConfig maxFpsResolutionConfig = new MaxFpsResolutionConfig();

        /// <summary>
        /// The parser replaces these sub-objects with new instances, so the initializers matter
        /// only for CameraInfo objects built elsewhere.
        /// </summary>
        public FocusInfo focus = new FocusInfo();
        public ExposureInfo Exposure = new ExposureInfo();
        public WhiteBalanceInfo WhiteBalance = new WhiteBalanceInfo();
        public LedInfo Led = new LedInfo();
        public IpInfo ipInfo = new IpInfo();
        public bool Defog = false;
        public bool PowerlineFrequency = false;
        public bool Monochrome = false;
        public bool Flip = false;
        public bool Mirror = false;
        public bool Cac = false;
        public bool SharpnessEnhancement = false;
        public int SceneMode = 0;
    }

    /// <summary>
    /// A width and height pair plus a display string. The two-argument constructor derives the
    /// string as "width*height", for example "1280*720".
    /// </summary>
    public class CameraResolution
    {
        public int Width;
        public int Height;
        public string Size;
        /// <summary>
        /// Defaults to 1920 by 1080 with Size "1920*1080".
        /// </summary>
        public CameraResolution() : this(1920, 1080) { }

        public CameraResolution(int width, int height)
        {
           Width = width;
            Height = height;
            Size = $"{width}*{height}";
        }

        /// <summary>
        /// Size is taken as given. An object built here with "1920x1080" is therefore not equal to
        /// one built with the two-argument constructor for the same dimensions.
        /// </summary>
        public CameraResolution(int width, int height, string size)
        {
            Width = width;
            Height = height;
            Size = size;
        }

        public CameraResolution(CameraResolution other)
        {
            // A null source throws at once instead of failing later on a member access.
            if (other == null) throw new System.ArgumentNullException(nameof(other));
            Width = other.Width;
            Height = other.Height;
            Size = other.Size;
        }

        public override bool Equals(object obj)
        {
            CameraResolution item = obj as CameraResolution;
            if (item != null)
            {
                return  Width == item.Width && Height == item.Height && Size == item.Size;
            }
            return false;
        }
        /// <summary>
        /// Hashes only Width and Height. This stays consistent with Equals because equal objects
        /// share both values. Objects that differ only in Size share a hash but remain separate
        /// dictionary keys.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 17;
            hash = hash * 31 + Width.GetHashCode();
            hash = hash * 31 + Height.GetHashCode();
            return hash;
        }

        public static bool operator ==(CameraResolution left, CameraResolution right)
    => Equals(left, right);

        public static bool operator !=(CameraResolution left, CameraResolution right)
            => !Equals(left, right);
    }

    /// <summary>
    /// Keeps one frame rate per resolution, namely the highest one seen.
    /// </summary>
    class MaxFpsResolutionConfig
    {
        private readonly Dictionary<CameraResolution, int> _maxFpsMap = new Dictionary<CameraResolution, int>();

        /// <summary>
        /// Lower or equal rates never replace a stored one. Adding 1920x1080 at 30, then 60, then
        /// 25 leaves 60.
        /// </summary>
        public void AddOrUpdate(CameraResolution resolution, int fps)
        {
            if (_maxFpsMap.TryGetValue(resolution, out var existingFps))
            {
                if (fps > existingFps)
                {
                    _maxFpsMap[resolution] = fps;
                }
            }
            else
            {
                _maxFpsMap[resolution] = fps;
            }
        }

        public int GetMaxFps(CameraResolution resolution)
        {
            // -1 marks a resolution that was never added, because no real rate is negative.
            return _maxFpsMap.TryGetValue(resolution, out var fps) ? fps : -1;
        }

        public IEnumerable<CameraResolution> GetAllResolutions()
        {
            // Returns the live key collection. Enumerating it while AddOrUpdate inserts a key
            // makes the dictionary throw InvalidOperationException.
            return _maxFpsMap.Keys;
        }
    }

    class CameraModelInfoParser
    {
        /// <summary>
        /// Group 1 is the leading letters plus digits and group 2 is an optional single letter
        /// right after them. "AB12C-X" gives "AB12" and "C". "AB12-X" gives "AB12" and an empty
        /// suffix.
        /// </summary>
        static readonly Regex ModelRegex = new Regex(@"^([A-Za-z]+\d+)([A-Za-z])?.*$");
        /// <summary>
        /// Reads three digit runs separated by non-digits, in the order fps, width, height. "30fps
        /// 1920x1080" gives 30, 1920 and 1080.
        /// </summary>
        static readonly Regex ResolutionRegex = new Regex(@"(\d+)\D+(\d+)\D+(\d+)");
        /// <summary>
        /// Two integers joined by a tilde, each with an optional minus sign. "-10~10" gives -10 and
        /// 10.
        /// </summary>
        static readonly Regex RangeRegex = new Regex(@"(-?\d+)~(-?\d+)");

        private class JsonParseException : System.Exception
        { public JsonParseException(string message, System.Exception inner) : base(message, inner) { } }

        /// <summary>
        /// Accepts either a bare JSON array or an object. For an object it uses the first property,
        /// in document order, whose value is an array, whatever that property's name. Any failure,
        /// including one inside a single entry, discards the whole list. The original exception is
        /// kept as the inner exception of a JsonParseException.
        /// </summary>
        public List<CameraInfo> ParseAllCameras(string jsonContent)
        {
            List<CameraInfo> cameraList;
            try
            {
                JToken rootToken = JToken.Parse(jsonContent);
                JArray cameraArray;

                if (rootToken is JArray rootArray)
                {
                    cameraArray = rootArray;
                }
                else if (rootToken is JObject rootObj)
                {
                    var arrayProp = rootObj.Properties().FirstOrDefault(p => p.Value is JArray);
                    cameraArray = arrayProp?.Value as JArray;
                    if (cameraArray == null)
                        throw new System.Exception("JSON 不是数组格式，解析失败！");
                }
                else
                {
                    throw new System.Exception("未知的 JSON 结构");
                }
                System.Console.WriteLine($"成功解析出 JSON 数组，包含 {cameraArray.Count} 个元素");

                var parser = new CameraModelInfoParser();
                // An array element that is not an object reaches Parse as null. ParseModelInfo
                // then throws on the indexer, so one such element aborts the whole list.
                cameraList = cameraArray.Select(j => parser.Parse(j as JObject))
                    .Where(c => c != null)
                    .ToList();
            }
            catch (System.Exception ex)
            {
                throw new JsonParseException("解析相机列表失败", ex);
            }
            return cameraList;
        }

        /// <summary>
        /// Compares against the base model with the suffix stripped, ignoring case, and returns the
        /// first match or null when none matches.
        /// </summary>
        public static CameraInfo FindCameraByModel(List<CameraInfo> cameras, string model)
        {
            return cameras.FirstOrDefault(c => string.Equals(c.model, model, System.StringComparison.OrdinalIgnoreCase));
        }

        public CameraInfo Parse(JObject json)
        {
            // The CommonAttribute fields start with every member at 0. Any key the section parsers
            // do not find leaves its attribute at those zeros.
            CameraInfo cameraInfo = new CameraInfo { focus = new FocusInfo(),
         Exposure = new ExposureInfo(),
         WhiteBalance = new WhiteBalanceInfo(),
         Led = new LedInfo(),
         ipInfo = new IpInfo(),
         Hue = new CommonAttribute(),
         Saturation = new CommonAttribute(),
         Contrast = new CommonAttribute(),
         Sharpness = new CommonAttribute(),
         gamma = new CommonAttribute(),
         Drc = new CommonAttribute(),
         ZoomSpeed = new CommonAttribute(),
         Zoom = new CommonAttribute(),
         Dzoom = new CommonAttribute()
         };

            try
            {
                // Each section parser writes its own fields, so their order only matters where two
                // read the same key. ParseStreamFormats and ParseResolutionConfig both scan
                // "resolutions" independently.
                ParseModelInfo(json, cameraInfo);
                ParseStreamFormats(json, cameraInfo);
                ParseResolutionConfig(json, cameraInfo);
                ParseFocusSystem(json, cameraInfo);
                ParseExposureSystem(json, cameraInfo);
                ParseWhiteBalanceSystem(json, cameraInfo);
                ParseLedSystem(json, cameraInfo);
                ParseImageProcessingAttributes(json, cameraInfo);
                ParseSwitchAttributes(json, cameraInfo);

                return cameraInfo;
            }
            catch (System.Exception ex)
            {
                // Wraps the first failure from any section, so nothing partial is returned for
                // this entry.
                throw new JsonParseException("解析相机配置失败", ex);
            }
        }

        private void ParseModelInfo(JObject json, CameraInfo camera)
        {
            var fullModel = json["camera_model"]?.ToString();
            // A missing or empty camera_model leaves model and modelSuffix null. A value the regex
            // cannot match, such as "123", is kept whole with an empty suffix.
            if (!string.IsNullOrEmpty(fullModel))
            {
                var modelMatch = ModelRegex.Match(fullModel);
                camera.model = modelMatch.Success ? modelMatch.Groups[1].Value.Trim() : fullModel;
                camera.modelSuffix = modelMatch.Success ? modelMatch.Groups[2].Value.Trim() : "";
            }
        }

        /// <summary>
        /// Sets a flag for each codec name found anywhere in a resolution string, ignoring case.
        /// The set keeps each format once, however many entries mention it.
        /// </summary>
        private void ParseStreamFormats(JObject json, CameraInfo camera)
        {
            var formatSet = new HashSet<StreamFormat>();
            var resolutions = json["resolutions"] as IEnumerable<JToken>;

            foreach (var res in resolutions ?? Enumerable.Empty<JToken>())
            {
                string resStr = res.ToString();
                if (resStr.IndexOf("MJPEG", System.StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    formatSet.Add(StreamFormat.MJPEG);
                }
                if (resStr.IndexOf("H264", System.StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    formatSet.Add(StreamFormat.H264);
                }
            }

            camera.streamFormats = formatSet.ToArray();
        }
        /// <summary>
        /// Each resolution entry whose text holds three digit runs becomes one fps, width and
        /// height record. Entries without three runs are skipped.
        /// </summary>
        private void ParseResolutionConfig(JObject json, CameraInfo camera)
        {
            var resolutions = json["resolutions"]?.ToArray();
            if (resolutions == null) return;

            foreach (var res in resolutions)
            {
                var match = ResolutionRegex.Match(res.ToString().Trim());
                if (!match.Success) continue;

                // A digit run too large for int makes int.Parse throw, which fails the whole
                // camera entry.
                int fps = int.Parse(match.Groups[1].Value);
                int width = int.Parse(match.Groups[2].Value);
                int height = int.Parse(match.Groups[3].Value);

                // Repeated resolutions collapse to one key that holds the highest rate.
                camera.maxFpsResolutionConfig.AddOrUpdate(new CameraResolution(width, height), fps);
            }
        }

        private void ParseFocusSystem(JObject json, CameraInfo camera)
        {
            // JObject.Value returns the type's default for a missing key, so an absent
            // focus_enable reads as false.
            camera.focus.enable = json.Value<bool>("focus_enable");
            camera.focus.value = ParseCommonAttribute(json, "focus_value_range", "focus_default");
            // The parsed default still sits in def, but cur is forced to 1 regardless of the JSON.
            camera.focus.value.cur = 1;
            // A missing region_version reads as 0, which is not 1, so the regionV2 branch is
            // taken.
            camera.focus.regionVersion = json.Value<int>("region_version");
            if (camera.focus.regionVersion == 1)
            {
                camera.focus.region = ParseFocusRegion(json["focus_region"]);
            }
            else
            {
                camera.focus.regionV2 = ParseFocusRegionV2(json["focus_region"]);
            }
        }

        private FocusRegion ParseFocusRegion(JToken token)
        {
         FocusRegion r = new FocusRegion();   
         return r;
        }

        private FocusRegionV2 ParseFocusRegionV2(JToken token)
        {
            FocusRegionV2 r = new FocusRegionV2();
            return r;
        }

        private void ParseExposureSystem(JObject json, CameraInfo camera)
        {
            // Each exposure control pairs a "min~max" range key with a separate default key, both
            // read through ParseCommonAttribute.
            camera.Exposure.bright = ParseCommonAttribute(json, "brightness", "brightness_default");
            camera.Exposure.gain = ParseCommonAttribute(json, "gain_range", "gain_default");
            camera.Exposure.time = ParseCommonAttribute(json, "shutter_range", "shutter_default");
        }

        private void ParseWhiteBalanceSystem(JObject json, CameraInfo camera)
        {
            var wbMode = json["white_balance_mode"]?.ToString();
            // All three channels share one range and one default triple, each taking its own
            // position in the triple: 0 for red, 1 for green, 2 for blue.
            camera.WhiteBalance.red = ParseRGBAttributes(json, "rgb_range", "rgb_default", 0, 0);
            camera.WhiteBalance.green = ParseRGBAttributes(json, "rgb_range", "rgb_default", 1, 0);
            camera.WhiteBalance.blue = ParseRGBAttributes(json, "rgb_range", "rgb_default", 2, 0);
        }

        private void ParseLedSystem(JObject json, CameraInfo camera)
        {
            // A missing led_parts reads as 0, independent of how many entries led_parts_config
            // holds.
            camera.Led.partNumber = json.Value<int>("led_parts");
            camera.Led.levelRange = ParseCommonAttribute(json, "led_level_range", "led_level");
            // Each entry must be an object with index, enable and level. Missing members read as 0
            // or false.
            camera.Led.ledPartVec = json["led_parts_config"]?.Select(part => new LedPartInfo(
                part.Value<int>("index"),
                part.Value<bool>("enable"),
                part.Value<int>("level")
            )).ToList() ?? null;
            // Leaves an empty list instead of null when led_parts_config is absent, so callers can
            // enumerate it without a null check.
            if (camera.Led.ledPartVec == null)
            {
                camera.Led.ledPartVec = new List<LedPartInfo>();
            }
        }

        private void ParseImageProcessingAttributes(JObject json, CameraInfo camera)
        {
            // Zoom and Dzoom read their defaults from "_value" keys while the others use
            // "_default" keys.
            camera.Hue = ParseCommonAttribute(json, "hue_range", "hue_default");
            camera.Saturation = ParseCommonAttribute(json, "saturation_range", "saturation_default");
            camera.Contrast = ParseCommonAttribute(json, "contrast_range", "contrast_default");
            camera.Sharpness = ParseCommonAttribute(json, "sharpness_range", "sharpness_default");
            camera.gamma = ParseCommonAttribute(json, "gamma_range", "gamma_default");
            camera.Drc = ParseCommonAttribute(json, "drc_range", "drc_default");
            camera.Zoom = ParseCommonAttribute(json, "zoom_range", "zoom_value");
            camera.Dzoom = ParseCommonAttribute(json, "dzoom_range", "dzoom_value");
        }

        /// <summary>
        /// The value key fills both cur and def. res is not assigned in the initializer, so it
        /// stays 0. A value that cannot convert to int throws and fails the camera entry.
        /// </summary>
        private CommonAttribute ParseCommonAttribute(JObject json, string rangeKey, string valueKey)
        {
            var rangeStr = json[rangeKey]?.ToString();
            // A missing range key falls back to "~", which cannot match, so min and max stay 0.
            // Either bound may carry a minus sign, so "-10~10" reads as min -10, max 10.
            var rangeMatch = RangeRegex.Match(rangeStr ?? "~");
            int min = 0, max = 0, def = 0, res = 0;

            if (rangeMatch.Success)
            {
                int.TryParse(rangeMatch.Groups[1].Value, out min);
                int.TryParse(rangeMatch.Groups[2].Value, out max);
            }

            // Without the value key, cur and def both stay 0 even when a range was found.
            if (json.TryGetValue(valueKey, out var valueToken))
            {
                def = valueToken.Value<int>();
                res = def;
            }

            return new CommonAttribute
            {
                min = min,
                max = max,
                cur = def,
                def = res
            };
        }

        /// <summary>
        /// The range must split into exactly two parts on '~' and the value must be a
        /// comma-separated triple. channelIndex selects which element of the triple is used. With
        /// "100, 200, 300" and index 1, both cur and def become 200.
        /// </summary>
        private CommonAttribute ParseRGBAttributes(JObject json, string rangeKey, string valueKey, int channelIndex, int defaultValue)
        {
            var rangeStr = json[rangeKey];
            var rangeMatch = (rangeStr?.ToString())?.Split('~');
            int min = defaultValue, max = defaultValue;
            // When parsing fails, int.TryParse writes 0 to its out argument. A malformed bound
            // therefore becomes 0, not defaultValue.
            if (rangeMatch != null && rangeMatch.Length == 2)
            {
                int.TryParse(rangeMatch[0], out min);
                int.TryParse(rangeMatch[1], out max);
            }

            var valueStr = json[valueKey]?.ToString();
            int curValue = defaultValue;
            if (!string.IsNullOrEmpty(valueStr))
            {
                var valueParts = valueStr.Split(',');
                // Defaults with more or fewer than three parts leave curValue at defaultValue.
                if (valueParts.Length == 3)
                {
                    int.TryParse(valueParts[channelIndex].Trim(), out curValue);
                }
            }

            return new CommonAttribute
            {
                min = min,
                max = max,
                cur = curValue,
                def = curValue
            };
        }

        /// <summary>
        /// Missing keys read as false. Flip and Mirror both come from the single flip_mirror key,
        /// so they always end up equal.
        /// </summary>
        private void ParseSwitchAttributes(JObject json, CameraInfo camera)
        {
            camera.Defog = json.Value<bool>("defog");
            camera.PowerlineFrequency = json.Value<bool>("hz_50_60");
            camera.Monochrome = json.Value<bool>("black_white");
            camera.Flip = json.Value<bool>("flip_mirror");
            camera.Mirror = json.Value<bool>("flip_mirror");
            camera.Cac = json.Value<bool>("chromatic_aberration");
        }
    }

    /// <summary>
    /// A network camera whose ranges are written into the code, with current values read from JSON
    /// that the device reports.
    /// </summary>
    class F801WNetCamera : VelreVexNet.NetCamera
    {
        /// <summary>
        /// Writes only bounds, defaults and steps, never cur, so it does not overwrite values the
        /// later getters fill.
        /// </summary>
        public override void GetRangeInfo()
        {
            m_cameraInfo.Exposure.bright.max = 100;
            m_cameraInfo.Exposure.bright.min = 0;
            m_cameraInfo.Exposure.bright.def = 50;
            m_cameraInfo.Exposure.time.def = 0;
            m_cameraInfo.Exposure.time.max = 333;
            m_cameraInfo.Exposure.time.min = 0;
            m_cameraInfo.Exposure.gain.def = 0;
            m_cameraInfo.Exposure.gain.max = 33;
            m_cameraInfo.Exposure.gain.min = 0;
            m_cameraInfo.WhiteBalance.red.def = 628;
            m_cameraInfo.WhiteBalance.red.max = 4095;
            m_cameraInfo.WhiteBalance.red.min = 1;
            m_cameraInfo.WhiteBalance.red.res = 1;
            m_cameraInfo.WhiteBalance.green.def = 256;
            m_cameraInfo.WhiteBalance.green.max = 4095;
            m_cameraInfo.WhiteBalance.green.min = 1;
            m_cameraInfo.WhiteBalance.green.res = 1;
            m_cameraInfo.WhiteBalance.blue.def = 421;
            m_cameraInfo.WhiteBalance.blue.max = 4095;
            m_cameraInfo.WhiteBalance.blue.min = 1;
            m_cameraInfo.WhiteBalance.blue.res = 1;
            m_cameraInfo.Hue.def = 50;
            m_cameraInfo.Hue.max = 100;
            m_cameraInfo.Hue.min = 0;
            m_cameraInfo.Hue.res = 1;
            m_cameraInfo.Saturation.def = 50;
            m_cameraInfo.Saturation.max = 100;
            m_cameraInfo.Saturation.min = 0;
            m_cameraInfo.Saturation.res = 1;
            m_cameraInfo.Contrast.def = 50;
            m_cameraInfo.Contrast.max = 100;
            m_cameraInfo.Contrast.min = 0;
            m_cameraInfo.Contrast.res = 1;
        }

        /// <summary>
        /// Fills m_cameraInfo in a fixed order of reads and returns the same shared object, not a
        /// copy.
        /// </summary>
        public override CameraInfo GetNetCameraAllInfo()
        {
            GetRangeInfo();
            GetOldControlInfo();
            GetExposureInfo();
            GetWbInfo();

            GetFlipMirrorStatus(out bool flip, out bool mirror);
            GetSystemBaseInfo();
            GetIpv4Info();
            getStreamInfo();

            return m_cameraInfo;
        }
        private void getStreamInfo()
        {
            JObject jsonobj = getStreamInfoJson();
        }

        /// <summary>
        /// A null response returns without changes. A missing key throws inside the try, so the
        /// fields assigned before it keep their new values and the rest keep their old ones.
        /// </summary>
        private void GetOldControlInfo()
        {
            JObject jsonobj = GetOldControlInfoJson();
            if (jsonobj == null)
            {
                return;
            }
            try
            {
                var bright = jsonobj["image"]["bright"].ToObject<int>();
                m_cameraInfo.Contrast.cur = jsonobj["image"]["contrast"].ToObject<int>();
                m_cameraInfo.Saturation.cur = jsonobj["image"]["saturation"].ToObject<int>();
                // A saturation of exactly 0 is taken to mean monochrome. Any other value clears
                // the flag.
                m_cameraInfo.Monochrome = (0 == m_cameraInfo.Saturation.cur);
                m_cameraInfo.Hue.cur = jsonobj["image"]["hue"].ToObject<int>();
            }
            catch (System.Exception ex) { LOG("json throw an error:" + ex.Message); }
        }

        /// <summary>
        /// Needs both the exposure JSON and the old control JSON. If either is null, nothing
        /// changes.
        /// </summary>
        public override void GetExposureInfo()
        {
            JObject jsonobj = GetExposureInfoJson();
            if (jsonobj == null)
            {
                return;
            }
            JObject jsonOldControl = GetOldControlInfoJson();
            if (jsonOldControl == null)
            {
                return;
            }
            try
            {
                // Brightness comes from the old control JSON, while mode, shutter time and gain
                // come from the exposure JSON.
                m_cameraInfo.Exposure.bright.cur = jsonOldControl["image"]["bright"].ToObject<int>();
                int expo_mode = jsonobj["img_meexposure"]["expo_type"].ToObject<int>();
                m_cameraInfo.Exposure.mode = ConvertFromNetExposureMode(expo_mode);
                m_cameraInfo.Exposure.time.cur = jsonobj["img_meexposure"]["shuttertime"].ToObject<int>();
                m_cameraInfo.Exposure.gain.cur = jsonobj["img_meexposure"]["a_gain"].ToObject<int>();
            }
            catch (System.Exception ex) { LOG("json throw an error:" + ex.Message); }
        }
    }
}
