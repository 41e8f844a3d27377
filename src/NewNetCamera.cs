/*
 * Reads and changes the settings of one networked camera by sending JSON commands through a native
 * SDK request call and keeping the results in the cached m_cameraInfo. Each request carries a
 * "cmd" name and usually a sub-object under that same name holding chnn, and often idx. The reply
 * nests its fields and a "code" under the command name too. GetRequest and SetRequest are the only
 * paths to the device: getters parse replies into the cache, and most setters write the cache
 * first and then resend a whole group of settings from it. GetNetCameraAllInfo runs the getters in
 * a fixed order, and later steps such as range loading and zoom clamping use values that earlier
 * steps stored.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Reflection.Emit;
using System.Runtime.InteropServices;

namespace PeltaLor
{
    /// <summary>
    /// Specialises the base NetCamera for devices that speak the command set used below. m_id,
    /// m_chnn, m_idx and m_cameraInfo are inherited rather than declared here, and every method
    /// reads or writes the same m_cameraInfo.
    /// </summary>
    internal sealed class NewNetCamera : VelreVexNet.NetCamera
    {
        /// <summary>
        /// Refreshes the cache with one request per settings group and returns m_cameraInfo. The
        /// order matters: GetFocusRegionInfo stores region.mode before GetMotorAbility uses it to
        /// choose the small or large ROI ranges, and GetImageAbility fills the def values that
        /// SetImageDefault later sends. Each getter catches or skips its own failures, so a failed
        /// step leaves that group's earlier cached values and the sequence carries on.
        /// </summary>
        public override CameraInfo GetNetCameraAllInfo()
        {
            GetSystemBaseInfo();
            GetStreamJson();
            GetStreamAbility();
            GetImageValueInfo();
            GetImageBoolInfo();
            GetFocusInfo();
            GetZoomInfo();
            GetFocusRegionInfo();
            GetFocusRegionInfoV2();
            GetExposureInfo();
            GetWbInfo();
            GetLedInfo();
            GetIpv4Info();
            GetImageAbility();
            GetMotorAbility();
            GetLedAbility();
            // Wireless Camera Capabilities
            if (m_cameraInfo.ipInfo.enWireless)
            {
                // Wireless addressing is read before the wireless mode details. Both are skipped
                // when enWireless is false, and the wireless fields then keep whatever they held
                // before.
                GetWirelessIpv4Info();
                GetWirelessInfo();
            }
            
            return m_cameraInfo;
        }

        /// <summary>
        /// The wireless requests carry only the cmd name, with no chnn or idx sub-object. A null
        /// return means either no reply pointer came back or the reply code was not 0.
        /// </summary>
        public override JObject GetWirelessInfoJson()
        {
            JObject requestJson = new JObject
            {
                {"cmd", "get_wireless" }
            };
            return GetRequest(requestJson);
        }

        public override JObject GetWirelessIpv4InfoJson()
        {
            JObject requestJson = new JObject
            {
                {"cmd", "get_wireless_ipv4" }
            };
            return GetRequest(requestJson);
        }

        /// <summary>
        /// Fills the wireless type, network name and credentials from a get_wireless reply. Every
        /// field falls back to an empty string when absent, so a partial reply clears fields rather
        /// than keeping their old values.
        /// </summary>
        public override void GetWirelessInfo()
        {
            JObject responseJson = GetWirelessInfoJson();
            if (responseJson == null)
            {
                return;
            }
            try
            {
                // The data sits under the command name. If that section is missing the method
                // returns at once, without logging the reply.
                var wirelessJson = responseJson["get_wireless"];
                if (wirelessJson == null) return;
                
                m_cameraInfo.ipInfo.wirelessType = wirelessJson["type"]?.ToString() ?? string.Empty;
                m_cameraInfo.ipInfo.wirelessNet = wirelessJson["net"]?.ToString() ?? string.Empty;

                // The comparison ignores case, so "ap" and "Ap" both mean access-point mode. Any
                // other type, including an empty one, is handled as station mode below.
                bool isAp = string.Equals(m_cameraInfo.ipInfo.wirelessType, "AP", StringComparison.OrdinalIgnoreCase);
                
                // The device can reply in two layouts. When ap_ssid is present it reports the
                // access-point and station credentials separately, and the generic ssid and passwd
                // are copied from the pair that matches the type.
                if (wirelessJson["ap_ssid"] != null)
                {
                    m_cameraInfo.ipInfo.wirelessApSsid = wirelessJson["ap_ssid"]?.ToString() ?? string.Empty;
                    m_cameraInfo.ipInfo.wirelessApPasswd = wirelessJson["ap_passwd"]?.ToString() ?? string.Empty;
                    m_cameraInfo.ipInfo.wirelessStaSsid = wirelessJson["sta_ssid"]?.ToString() ?? string.Empty;
                    m_cameraInfo.ipInfo.wirelessStaPasswd = wirelessJson["sta_passwd"]?.ToString() ?? string.Empty;
                    
                    // Set generic ssid/passwd based on type
                    if (isAp)
                    {
                        m_cameraInfo.ipInfo.wirelessSsid = m_cameraInfo.ipInfo.wirelessApSsid;
                        m_cameraInfo.ipInfo.wirelessPasswd = m_cameraInfo.ipInfo.wirelessApPasswd;
                    }
                    else
                    {
                        m_cameraInfo.ipInfo.wirelessSsid = m_cameraInfo.ipInfo.wirelessStaSsid;
                        m_cameraInfo.ipInfo.wirelessPasswd = m_cameraInfo.ipInfo.wirelessStaPasswd;
                    }
                }
                else
                {
                    // Otherwise the reply has only one generic pair, which is copied into the AP
                    // or station pair by type, so all three pairs are filled either way. Example:
                    // type "STA" with ssid "cam" sets wirelessStaSsid to "cam" and leaves the AP
                    // pair unchanged.
                    m_cameraInfo.ipInfo.wirelessSsid = wirelessJson["ssid"]?.ToString() ?? string.Empty;
                    m_cameraInfo.ipInfo.wirelessPasswd = wirelessJson["passwd"]?.ToString() ?? string.Empty;
                    
                    if (isAp)
                    {
                        m_cameraInfo.ipInfo.wirelessApSsid = m_cameraInfo.ipInfo.wirelessSsid;
                        m_cameraInfo.ipInfo.wirelessApPasswd = m_cameraInfo.ipInfo.wirelessPasswd;
                    }
                    else
                    {
                        m_cameraInfo.ipInfo.wirelessStaSsid = m_cameraInfo.ipInfo.wirelessSsid;
                        m_cameraInfo.ipInfo.wirelessStaPasswd = m_cameraInfo.ipInfo.wirelessPasswd;
                    }
                }

                string wirelessEncStr = wirelessJson["enc"]?.ToString() ?? string.Empty;
            }
            catch (Exception e)
            {
                // Errors here go to the console rather than to LOG. The full reply is still logged
                // below.
                Console.WriteLine("GetWirelessInfo failed, JSON threw an error: " + e.Message);
            }

            // Reached after success and after a caught error, but not after the early return for a
            // missing section.
            VelreVexNet.NetCamera.LOG("GetWirelessInfo: " + responseJson.ToString());
        }

        /// <summary>
        /// Reads the addressing of the wireless interface, kept apart from the wired fields that
        /// GetIpv4Info fills.
        /// </summary>
        public override void GetWirelessIpv4Info()
        {
            JObject responseJson = GetWirelessIpv4InfoJson();
            if (responseJson == null)
            {
                return;
            }
            try
            {
                var wirelessJson = responseJson["get_wireless_ipv4"];
                if (wirelessJson == null) return;

                // dhcp falls back to false and each text field to empty, so keys missing from a
                // partial reply overwrite the cache with defaults instead of throwing.
                m_cameraInfo.ipInfo.wirelessDhcp = wirelessJson["dhcp"]?.ToObject<bool>() ?? false;
                m_cameraInfo.ipInfo.wirelessIp = wirelessJson["ip"]?.ToString() ?? string.Empty;
                m_cameraInfo.ipInfo.wirelessGateway = wirelessJson["gateway"]?.ToString() ?? string.Empty;
                m_cameraInfo.ipInfo.wirelessNetmask = wirelessJson["netmask"]?.ToString() ?? string.Empty;
                m_cameraInfo.ipInfo.wirelessDns1 = wirelessJson["dns1"]?.ToString() ?? string.Empty;
                m_cameraInfo.ipInfo.wirelessDns2 = wirelessJson["dns2"]?.ToString() ?? string.Empty;
                m_cameraInfo.ipInfo.wirelessMac = wirelessJson["mac"]?.ToString() ?? string.Empty;
            }
            catch (Exception e)
            {
                Console.WriteLine("GetWirelessIpv4Info failed, JSON threw an error: " + e.Message);
            }

            VelreVexNet.NetCamera.LOG("GetWirelessIpv4Info: " + responseJson.ToString());
        }

        /// <summary>
        /// Reads the rectangle form of the focus region (position plus width and height) into
        /// regionV2, which is separate from the point form read through get_roi. A missing key
        /// makes Value&lt;T&gt; throw, the catch logs it, and fields assigned before that point
        /// keep their new values.
        /// </summary>
        private void GetFocusRegionInfoV2()
        {
            JObject responseJsonV2 = GetFocusRegionInfoJsonV2();
            
            if (responseJsonV2 == null)
            {
                return;
            }

            try
            {
                // The reply is logged before parsing, so it appears in the log even when a field
                // below fails.
                VelreVexNet.NetCamera.LOG("focusRegionJsonV2: " + responseJsonV2.ToString());
                m_cameraInfo.focus.regionV2.enable = responseJsonV2["get_focus_region"]["roi"].Value<bool>();
                m_cameraInfo.focus.regionV2.x = responseJsonV2["get_focus_region"]["roi_x"].Value<int>();
                m_cameraInfo.focus.regionV2.y = responseJsonV2["get_focus_region"]["roi_y"].Value<int>();
                m_cameraInfo.focus.regionV2.width = responseJsonV2["get_focus_region"]["roi_width"].Value<int>();
                m_cameraInfo.focus.regionV2.height = responseJsonV2["get_focus_region"]["roi_height"].Value<int>();
            }
            catch (Exception e)
            {
                VelreVexNet.NetCamera.LOG($"Json threw an error: {e.Message}");
            }
        }

        /// <summary>
        /// The query sends chnn and idx under get_focus_region. The matching setter sends chnn and
        /// no idx.
        /// </summary>
        private JObject GetFocusRegionInfoJsonV2()
        {
            JObject requestJsonV2 = new JObject
            {
                { "cmd", "get_focus_region" },
                { "get_focus_region", new JObject
                    {
                        { "chnn", m_chnn },
                        { "idx", m_idx }
                    }
                }
            };

            return GetRequest(requestJsonV2);
        }

        /// <summary>
        /// Caches the rectangle and then sends it with set_focus_region. The cache keeps the new
        /// values whatever SetRequest returns, so a refused request leaves regionV2 out of step
        /// with the device until GetFocusRegionInfoV2 runs again.
        /// </summary>
        public bool SetFocusRegionV2(bool enable, int x, int y, int width, int height)
        {
            m_cameraInfo.focus.regionV2.enable = enable;
            m_cameraInfo.focus.regionV2.x = x;
            m_cameraInfo.focus.regionV2.y = y;
            m_cameraInfo.focus.regionV2.width = width;
            m_cameraInfo.focus.regionV2.height = height;

            JObject requestJson = new JObject
            {
                { "cmd", "set_focus_region" },
                { "set_focus_region", new JObject
                    {
                        { "chnn", m_chnn },
                        { "roi", m_cameraInfo.focus.regionV2.enable },
                        { "roi_x", m_cameraInfo.focus.regionV2.x },
                        { "roi_y", m_cameraInfo.focus.regionV2.y },
                        { "roi_width", m_cameraInfo.focus.regionV2.width },
                        { "roi_height", m_cameraInfo.focus.regionV2.height }
                    }
                }
            };
            return SetRequest(requestJson);
        }

        /// <summary>
        /// The single read path to the device. It serialises the request without indentation and
        /// passes it to the native call. Marshal.PtrToStringAnsi copies the reply into a managed
        /// string, which is why l_sdk_free can release the native buffer straight after and must
        /// not run before the copy. Only the reply decides success: a null pointer or a non-zero
        /// code returns null, and every getter treats null as "leave the cache as it is". Unlike
        /// SetRequest, the native return value is not examined.
        /// </summary>
        public JObject GetRequest(JObject requestJson)
        {
            var request = requestJson.ToString(Formatting.None);

            IntPtr responseChar;
            VelreVexNet.l_sdk_request(m_id, request, out responseChar);

            if (responseChar == IntPtr.Zero)
            {
                VelreVexNet.NetCamera.LOG("Get request failed resultStr");
                return null;
            }
            string response = Marshal.PtrToStringAnsi(responseChar);

            VelreVexNet.l_sdk_free(responseChar);

            var responseJson = JObject.Parse(response);

            // The reply nests its status under the request's own command name. Example: cmd
            // "get_zoom" is checked at reply["get_zoom"]["code"]. error_code is a nullable int, so
            // only an exact 0 lets the reply through.
            var error_code = responseJson?[requestJson["cmd"].ToString()]["code"].ToObject<int>();
            if (error_code != 0)
            {
                VelreVexNet.NetCamera.LOG("Get request failed code != 0");
                return null;
            }
            return responseJson;
        }

        /// <summary>
        /// Caches mode, value and speed, then sends the mode translated by ConvertNetFocusMode.
        /// GetFocusInfo, by contrast, casts the reply's focus_mode straight to FocusMode.
        /// </summary>
        public override bool SetFocus(FocusMode mode, int value, int speed)
        {
            m_cameraInfo.focus.mode = mode;
            m_cameraInfo.focus.value.cur = value;
            m_cameraInfo.focus.speed.cur = speed;

            int cmdMode = VelreVexNet.NetCamera.ConvertNetFocusMode(mode);
            var requestJson = new JObject
            {
                ["cmd"] = "set_focus",
                ["set_focus"] = new JObject
                {
                    ["chnn"] = m_chnn,
                    ["focus_mode"] = cmdMode,
                    ["focus_value"] = m_cameraInfo.focus.value.cur,
                    ["focus_speed"] = m_cameraInfo.focus.speed.cur
                }
            };
            return SetRequest(requestJson);
        }

        /// <summary>
        /// Sets the point form of the focus region with set_roi. The new mode is cached, but the X
        /// and Y limits picked from it stay as they are until GetMotorAbility runs again.
        /// </summary>
        public override bool SetFocusRegion(bool enable, int x, int y, int mode)
        {
            m_cameraInfo.focus.region.enable = enable;
            m_cameraInfo.focus.region.X.cur = x;
            m_cameraInfo.focus.region.Y.cur = y;
            m_cameraInfo.focus.region.mode = mode;

            var requestJson = new JObject
            {
                ["cmd"] = "set_roi",
                ["set_roi"] = new JObject
                {
                    ["chnn"] = m_chnn,
                    ["roi"] = m_cameraInfo.focus.region.enable,
                    ["roi_x"] = m_cameraInfo.focus.region.X.cur,
                    ["roi_y"] = m_cameraInfo.focus.region.Y.cur,
                    ["roi_mode"] = mode
                }
            };
            return SetRequest(requestJson);
        }

        /// <summary>
        /// The cache names compensation Exposure.bright, while the request sends it as
        /// compensation, the shutter time as shuttertime and the gain as a_gain. The mode goes out
        /// through ConvertNetExposureMode, whereas GetExposureInfo casts expo_type straight to
        /// ExposureMode.
        /// </summary>
        public override bool SetExposure(ExposureMode mode, int compensation, int gain, int shutterTime)
        {
            m_cameraInfo.Exposure.mode = mode;
            m_cameraInfo.Exposure.bright.cur = compensation;
            m_cameraInfo.Exposure.gain.cur = gain;
            m_cameraInfo.Exposure.time.cur = shutterTime;

            int cmdMode = VelreVexNet.NetCamera.ConvertNetExposureMode(mode);
            var requestJson = new JObject
            {
                ["cmd"] = "set_exposure",
                ["set_exposure"] = new JObject
                {
                    ["chnn"] = m_chnn,
                    ["expo_type"] = cmdMode,
                    ["compensation"] = m_cameraInfo.Exposure.bright.cur,
                    ["shuttertime"] = m_cameraInfo.Exposure.time.cur,
                    ["a_gain"] = m_cameraInfo.Exposure.gain.cur
                }
            };
            return SetRequest(requestJson);
        }

        /// <summary>
        /// The single green value goes out as both gb and gr. GetWbInfo reads green back from gb,
        /// and GetImageAbility reads its range from gr. The mode is translated by
        /// ConvertNetWhiteBalanceMode2.
        /// </summary>
        public override bool SetWb(WbMode mode, int red, int green, int blue)
        {
            m_cameraInfo.WhiteBalance.mode = mode;
            m_cameraInfo.WhiteBalance.red.cur = red;
            m_cameraInfo.WhiteBalance.green.cur = green;
            m_cameraInfo.WhiteBalance.blue.cur = blue;

            int cmdMode = VelreVexNet.NetCamera.ConvertNetWhiteBalanceMode2(mode);
            var requestJson = new JObject
            {
                ["cmd"] = "set_white_balance",
                ["set_white_balance"] = new JObject
                {
                    ["chnn"] = m_chnn,
                    ["awb"] = cmdMode,
                    ["b"] = m_cameraInfo.WhiteBalance.blue.cur,
                    ["gb"] = m_cameraInfo.WhiteBalance.green.cur,
                    ["gr"] = m_cameraInfo.WhiteBalance.green.cur,
                    ["r"] = m_cameraInfo.WhiteBalance.red.cur
                }
            };
            return SetRequest(requestJson);
        }

        /// <summary>
        /// Clamps only from above, against the Zoom.max and Dzoom.max values that GetMotorAbility
        /// cached. Example: with Zoom.max 30, an ezoomValue of 45 is cached and sent as 30. Lower
        /// values, negatives included, pass through unchanged. The clamped values are cached even
        /// if the request then fails.
        /// </summary>
        public override bool SetZoom(int ezoomValue, int dzoomValue, int speed, ZoomMode mode = ZoomMode.ZoomAbsolute)
        {
            if (ezoomValue > m_cameraInfo.Zoom.max)
                ezoomValue = m_cameraInfo.Zoom.max;

            if (dzoomValue > m_cameraInfo.Dzoom.max)
                dzoomValue = m_cameraInfo.Dzoom.max;

            m_cameraInfo.Zoom.cur = ezoomValue;
            m_cameraInfo.Dzoom.cur = dzoomValue;
            m_cameraInfo.ZoomSpeed.cur = speed;

            var requestJson = new JObject
            {
                ["cmd"] = "set_zoom",
                ["set_zoom"] = new JObject
                {
                    ["chnn"] = m_chnn,
                    ["ezoom_value"] = m_cameraInfo.Zoom.cur,
                    ["dzoom_value"] = m_cameraInfo.Dzoom.cur,
                    ["ezoom_speed"] = m_cameraInfo.ZoomSpeed.cur,
                    ["ezoom_mode"] = (int)mode
                }
            };
            return SetRequest(requestJson);
        }

        /// <summary>
        /// Flip, mirror, CAC, flicker, monochrome and sharpness enhancement share one
        /// set_image_bool request. Each of these setters changes its own cached flag and resends
        /// all six from the cache, so the cache must be filled by GetImageBoolInfo first, or
        /// default flags are written back to the device.
        /// </summary>
        public override bool SetFlip(bool enable)
        {
            m_cameraInfo.Flip = enable;
            var settings = CollectImageBoolSettings();
            return SetImageBool(settings);
        }

        public override bool SetMirror(bool enable)
        {
            m_cameraInfo.Mirror = enable;
            var settings = CollectImageBoolSettings();
            return SetImageBool(settings);
        }

        public override bool SetCAC(bool enable)
        {
            m_cameraInfo.Cac = enable;
            var settings = CollectImageBoolSettings();
            return SetImageBool(settings);
        }

        public override bool SetFlick(bool enable)
        {
            // The flicker flag is cached as PowerlineFrequency. CollectImageBoolSettings maps it
            // back to Flick for the request.
            m_cameraInfo.PowerlineFrequency = enable;
            var settings = CollectImageBoolSettings();
            return SetImageBool(settings);
        }

        public override bool SetMonochrome(bool enable)
        {
            m_cameraInfo.Monochrome = enable;
            var settings = CollectImageBoolSettings();
            return SetImageBool(settings);
        }

        /// <summary>
        /// Sets one LED part by its device index, not by list position. Parts come from GetLedInfo,
        /// so before that call, or when no cached part has partIndex, no request is sent and false
        /// is returned.
        /// </summary>
        public override bool SetLed(int partIndex, int level)
        {
            for (int i = 0; i < m_cameraInfo.Led.ledPartVec.Count; ++i)
            {
                LedPartInfo item = m_cameraInfo.Led.ledPartVec[i];
                if (item.index == partIndex)
                {
                    item.level = level;
                    // Writing item back into slot i is what stores the new level in the list.
                    m_cameraInfo.Led.ledPartVec[i] = item;
                    var requestJson = new JObject
                    {
                        ["cmd"] = "set_led",
                        ["set_led"] = new JObject
                        {
                            ["chnn"] = m_chnn,
                            ["index"] = partIndex,
                            ["level"] = item.level
                        }
                    };
                    return SetRequest(requestJson);
                }
            }
            return false;
        }

        /// <summary>
        /// Contrast, saturation, hue, sharpness, gamma, DRC and contrast enhancement go out
        /// together. Each of these setters updates one cached cur and resends the others unchanged.
        /// Example: SetHueValue(10) with cached contrast 50 sends hue 10 and contrast 50.
        /// </summary>
        public override bool SetContrastValue(int value)
        {
            m_cameraInfo.Contrast.cur = value;
            var settings = CollectImageValueSettings();
            return SetImageValue(settings);
        }

        public override bool SetSaturationValue(int value)
        {
            m_cameraInfo.Saturation.cur = value;
            var settings = CollectImageValueSettings();
            return SetImageValue(settings);
        }

        public override bool SetHueValue(int value)
        {
            m_cameraInfo.Hue.cur = value;
            var settings = CollectImageValueSettings();
            return SetImageValue(settings);
        }

        public override bool SetSharpnessValue(int value)
        {
            m_cameraInfo.Sharpness.cur = value;
            var settings = CollectImageValueSettings();
            return SetImageValue(settings);
        }

        public override bool SetGammaValue(int value)
        {
            m_cameraInfo.gamma.cur = value;
            var settings = CollectImageValueSettings();
            return SetImageValue(settings);
        }

        public override bool SetDRCValue(int value)
        {
            m_cameraInfo.Drc.cur = value;
            var settings = CollectImageValueSettings();
            return SetImageValue(settings);
        }

        /// <summary>
        /// Defog maps to the set_motor_demist command. The cached flag changes before the request,
        /// whatever its outcome.
        /// </summary>
        public override bool SetDefog(bool enable)
        {
            m_cameraInfo.Defog = enable;
            JObject requestJson = new JObject
            {
                { "cmd" , "set_motor_demist"},
                { "set_motor_demist" , new JObject
                    {
                        { "chnn" , m_chnn },
                        { "demist" , m_cameraInfo.Defog }
                    }
                }
            };
            return SetRequest(requestJson);
        }

        public override void GetDefogStatus()
        {
            JObject responseJson = GetDefogStatusJson();
            if (responseJson == null)
            {
                return;
            }
            try
            {
                // A missing section or demist key yields false instead of throwing.
                m_cameraInfo.Defog = responseJson["get_motor_demist"]?["demist"]?.ToObject<bool>() ?? false;
            }
            catch (Exception e)
            {
                Console.WriteLine("GetDefogStatus threw an error: " + e.Message);
            }
        }

        /// <summary>
        /// The query sends chnn and idx, while SetDefog sends only chnn.
        /// </summary>
        public override JObject GetDefogStatusJson()
        {
            JObject requestJson = new JObject
            {
                { "cmd" , "get_motor_demist"},
                { "get_motor_demist" , new JObject
                    {
                        { "chnn" , m_chnn },
                        { "idx" , m_idx }
                    }
                }
            };
            return GetRequest(requestJson);
        }

        /// <summary>
        /// The request carries contrast, saturation, hue, sharpness, gamma, drc and contrast
        /// enhancement. These seven fields are what one call changes.
        /// </summary>
        private bool SetImageValue(ImageValueSettings settings)
        {
            var requestJson = new JObject
            {
                ["cmd"] = "set_image_value",
                ["set_image_value"] = new JObject
                {
                    ["chnn"] = m_chnn,
                    ["contrast"] = settings.Contrast,
                    ["saturation"] = settings.Saturation,
                    ["hue"] = settings.Hue,
                    ["sharpness"] = settings.Sharpness,
                    ["gamma"] = settings.Gamma,
                    ["drc"] = settings.Drc,
                    ["contrast_enhance"] = settings.ContrastEnhancement
                }
            };
            return SetRequest(requestJson);
        }

        /// <summary>
        /// This overload leaves out contrast_enhance and takes values directly rather than from the
        /// cache. SetImageDefault is its caller.
        /// </summary>
        private bool SetImageValue(int contrast, int saturation, int hue, int sharpness, int gamma, int drc)
        {
            var requestJson = new JObject
            {
                ["cmd"] = "set_image_value",
                ["set_image_value"] = new JObject
                {
                    ["chnn"] = m_chnn,
                    ["contrast"] = contrast,
                    ["saturation"] = saturation,
                    ["hue"] = hue,
                    ["sharpness"] = sharpness,
                    ["gamma"] = gamma,
                    ["drc"] = drc
                }
            };
            return SetRequest(requestJson);
        }

        /// <summary>
        /// Each cached flag maps to its key one to one, except SharpnessEnhancement, which is sent
        /// as enhance.
        /// </summary>
        private bool SetImageBool(ImageBoolSettings settings)
        {
            var requestJson = new JObject
            {
                ["cmd"] = "set_image_bool",
                ["set_image_bool"] = new JObject
                {
                    ["chnn"] = m_chnn,
                    ["flip"] = settings.Flip,
                    ["mirror"] = settings.Mirror,
                    ["cac"] = settings.Cac,
                    ["flick"] = settings.Flick,
                    ["monochrome"] = settings.Monochrome,
                    ["enhance"] = settings.SharpnessEnhancement
                }
            };
            return SetRequest(requestJson);
        }

        /// <summary>
        /// Sends four LED levels in one set_leds request: up as led0, left as led1, right as led2
        /// and down as led3. No LED cache is touched.
        /// </summary>
        private bool SetLeds(int up, int left, int right, int down)
        {
            var requestJson = new JObject
            {
                ["cmd"] = "set_leds",
                ["set_leds"] = new JObject
                {
                    ["chnn"] = m_chnn,
                    ["led0"] = up,
                    ["led1"] = left,
                    ["led2"] = right,
                    ["led3"] = down
                }
            };
            return SetRequest(requestJson);
        }

        /// <summary>
        /// The scene mode is cached and sent unchanged. GetSceneInfo reads it back.
        /// </summary>
        public override bool SetScene(int mode)
        {
            m_cameraInfo.SceneMode = mode;
            var requestJson = new JObject
            {
                ["cmd"] = "set_scene_mode",
                ["set_scene_mode"] = new JObject
                {
                    ["chnn"] = m_chnn,
                    ["mode"] = mode
                }
            };
            return SetRequest(requestJson);
        }

        /// <summary>
        /// Sharpness enhancement belongs to the boolean group, so this resends all six flags.
        /// </summary>
        public override bool SetSharpnessEnhancement(bool enable)
        {
            m_cameraInfo.SharpnessEnhancement = enable;
            var settings = CollectImageBoolSettings();
            return SetImageBool(settings);
        }

        /// <summary>
        /// Contrast enhancement belongs to the value group, so this resends all seven values.
        /// </summary>
        public override bool SetContrastEnhancementValue(int value)
        {
            m_cameraInfo.ContrastEnhancement.cur = value;
            var settings = CollectImageValueSettings();
            return SetImageValue(settings);
        }

        /// <summary>
        /// Resends the cached white-balance mode and gains, plus use_temperature set to true and
        /// the new color_temperature. SetWb sends neither of those two keys.
        /// </summary>
        public override bool SetWbTemperature(int temperature)
        {
            m_cameraInfo.WhiteBalance.temperature.cur = temperature;
            int cmdMode = VelreVexNet.NetCamera.ConvertNetWhiteBalanceMode2(m_cameraInfo.WhiteBalance.mode);
            var requestJson = new JObject
            {
                ["cmd"] = "set_white_balance",
                ["set_white_balance"] = new JObject
                {
                    ["chnn"] = m_chnn,
                    ["awb"] = cmdMode,
                    ["b"] = m_cameraInfo.WhiteBalance.blue.cur,
                    ["gb"] = m_cameraInfo.WhiteBalance.green.cur,
                    ["gr"] = m_cameraInfo.WhiteBalance.green.cur,
                    ["r"] = m_cameraInfo.WhiteBalance.red.cur,
                    ["use_temperature"] = true,
                    ["color_temperature"] = m_cameraInfo.WhiteBalance.temperature.cur
                }
            };
            return SetRequest(requestJson);
        }

        /// <summary>
        /// The six core values are required: a missing one throws, and the catch keeps the values
        /// assigned before it.
        /// </summary>
        private void GetImageValueInfo()
        {
            JObject responseJsonImgRec = GetImageValueInfoJson();
            if (responseJsonImgRec == null)
            {
                return;
            }
            try
            {
                VelreVexNet.NetCamera.LOG("imgRecJson: " + responseJsonImgRec.ToString());
                m_cameraInfo.Contrast.cur = responseJsonImgRec["get_image_value"]["contrast"].ToObject<int>();
                m_cameraInfo.Saturation.cur = responseJsonImgRec["get_image_value"]["saturation"].ToObject<int>();
                m_cameraInfo.Hue.cur = responseJsonImgRec["get_image_value"]["hue"].ToObject<int>();
                m_cameraInfo.Sharpness.cur = responseJsonImgRec["get_image_value"]["sharpness"].ToObject<int>();
                m_cameraInfo.gamma.cur = responseJsonImgRec["get_image_value"]["gamma"].ToObject<int>();
                m_cameraInfo.Drc.cur = responseJsonImgRec["get_image_value"]["drc"].ToObject<int>();
                // contrast_enhance is read only when present, so on devices without it the cached
                // value stays as it was.
                if (responseJsonImgRec["get_image_value"]["contrast_enhance"] != null)
                {
                    m_cameraInfo.ContrastEnhancement.cur = responseJsonImgRec["get_image_value"]["contrast_enhance"].Value<int>();
                }
            }
            catch (Exception e)
            {
                VelreVexNet.NetCamera.LOG("json throw an error:" + e.Message);
            }
        }

        /// <summary>
        /// Reads the six image flags. flick is stored as PowerlineFrequency.
        /// </summary>
        private void GetImageBoolInfo()
        {
            JObject responseJsonImgRec = GetImageBoolInfoJson();
            if (responseJsonImgRec == null)
            {
                return;
            }
            try
            {
                VelreVexNet.NetCamera.LOG("imgRecJson: " + responseJsonImgRec.ToString());
                m_cameraInfo.Mirror = responseJsonImgRec["get_image_bool"]["mirror"].ToObject<bool>();
                m_cameraInfo.Flip = responseJsonImgRec["get_image_bool"]["flip"].ToObject<bool>();
                m_cameraInfo.PowerlineFrequency = responseJsonImgRec["get_image_bool"]["flick"].ToObject<bool>();
                m_cameraInfo.Cac = responseJsonImgRec["get_image_bool"]["cac"].ToObject<bool>();
                m_cameraInfo.Monochrome = responseJsonImgRec["get_image_bool"]["monochrome"].ToObject<bool>();
                // enhance is optional in the same way as contrast_enhance.
                if (responseJsonImgRec["get_image_bool"]["enhance"] != null)
                {
                    m_cameraInfo.SharpnessEnhancement = responseJsonImgRec["get_image_bool"]["enhance"].Value<bool>();
                }
            }
            catch (Exception e)
            {
                VelreVexNet.NetCamera.LOG("json throw an error:" + e.Message);
            }
        }

        public override bool SetImageDefault()
        {
            int cmdMode = VelreVexNet.NetCamera.ConvertNetFocusMode(m_cameraInfo.focus.mode);
            // The six image values are reset to the defaults read by GetImageAbility. Their cached
            // current values follow, so a later SetGammaValue resends the defaults.
            m_cameraInfo.Contrast.cur = m_cameraInfo.Contrast.def;
            m_cameraInfo.Saturation.cur = m_cameraInfo.Saturation.def;
            m_cameraInfo.Hue.cur = m_cameraInfo.Hue.def;
            m_cameraInfo.Sharpness.cur = m_cameraInfo.Sharpness.def;
            m_cameraInfo.gamma.cur = m_cameraInfo.gamma.def;
            m_cameraInfo.Drc.cur = m_cameraInfo.Drc.def;
            // The six-argument overload is used, so contrast enhancement is neither reset nor
            // sent.
            return SetImageValue(m_cameraInfo.Contrast.def, m_cameraInfo.Saturation.def,
                m_cameraInfo.Hue.def, m_cameraInfo.Sharpness.def,
                m_cameraInfo.gamma.def, m_cameraInfo.Drc.def);
        }

        /// <summary>
        /// Reads exposure mode, compensation, shutter time and gain. expo_type is cast straight to
        /// ExposureMode with no converter.
        /// </summary>
        public override void GetExposureInfo()
        {
            JObject responseJsonExposure = GetExposureInfoJson();

            if (responseJsonExposure == null)
            {
                return;
            }
            try
            {
                VelreVexNet.NetCamera.LOG("exposureRecJson: " + responseJsonExposure.ToString());
                m_cameraInfo.Exposure.mode = (ExposureMode)responseJsonExposure["get_exposure"]["expo_type"].ToObject<int>();
                m_cameraInfo.Exposure.bright.cur = responseJsonExposure["get_exposure"]["compensation"].ToObject<int>();
                m_cameraInfo.Exposure.time.cur = responseJsonExposure["get_exposure"]["shuttertime"].ToObject<int>();
                m_cameraInfo.Exposure.gain.cur = responseJsonExposure["get_exposure"]["a_gain"].ToObject<int>();
            }
            catch (Exception e)
            {
                VelreVexNet.NetCamera.LOG("json throw an error:" + e.Message);
            }
        }

        public override void GetWbInfo()
        {
            JObject responseJsonWbInfo = GetWbInfoJson();
            if (responseJsonWbInfo == null)
            {
                return;
            }
            try
            {
                VelreVexNet.NetCamera.LOG("wbInfoJson: " + responseJsonWbInfo.ToString());
                // awb is cast straight to WbMode, while the setters translate the mode before
                // sending it.
                m_cameraInfo.WhiteBalance.mode = (WbMode)responseJsonWbInfo["get_white_balance"]["awb"].ToObject<int>();
                m_cameraInfo.WhiteBalance.red.cur = responseJsonWbInfo["get_white_balance"]["r"].ToObject<int>();
                m_cameraInfo.WhiteBalance.green.cur = responseJsonWbInfo["get_white_balance"]["gb"].ToObject<int>();
                m_cameraInfo.WhiteBalance.blue.cur = responseJsonWbInfo["get_white_balance"]["b"].ToObject<int>();
                // Color temperature is optional. Without it the cached temperature keeps its old
                // value.
                if (responseJsonWbInfo["get_white_balance"] != null && responseJsonWbInfo["get_white_balance"]["color_temperature"] != null)
                {
                    m_cameraInfo.WhiteBalance.temperature.cur = responseJsonWbInfo["get_white_balance"]["color_temperature"].ToObject<int>();
                }
            }
            catch (Exception e)
            {
                VelreVexNet.NetCamera.LOG("json throw an error:" + e.Message);
            }
        }

        /// <summary>
        /// Reads focus mode, value and speed. A missing key throws, and the catch logs it.
        /// </summary>
        internal override void GetFocusInfo()
        {
            JObject responseJsonFocus = GetFocusInfoJson();
            if (responseJsonFocus == null)
            {
                return;
            }
            try
            {
                VelreVexNet.NetCamera.LOG("focusJson: " + responseJsonFocus.ToString());
                m_cameraInfo.focus.mode = (FocusMode)responseJsonFocus["get_focus"]["focus_mode"].ToObject<int>();
                m_cameraInfo.focus.value.cur = responseJsonFocus["get_focus"]["focus_value"].ToObject<int>();
                m_cameraInfo.focus.speed.cur = responseJsonFocus["get_focus"]["focus_speed"].ToObject<int>();
            }
            catch (Exception e)
            {
                VelreVexNet.NetCamera.LOG("json throw an error:" + e.Message);
            }
        }

        /// <summary>
        /// Reads the point form of the focus region. The region.mode stored here decides which ROI
        /// ranges GetMotorAbility loads.
        /// </summary>
        public void GetFocusRegionInfo()
        {
            JObject responseJsonFocusRegion = GetFocusRegionInfoJson();
            if (responseJsonFocusRegion == null)
            {
                return;
            }
            try
            {
                VelreVexNet.NetCamera.LOG("focusRegionJson: " + responseJsonFocusRegion.ToString());
                m_cameraInfo.focus.region.enable = responseJsonFocusRegion["get_roi"]["roi"].ToObject<bool>();
                m_cameraInfo.focus.region.mode = responseJsonFocusRegion["get_roi"]["roi_mode"].ToObject<int>();
                m_cameraInfo.focus.region.X.cur = responseJsonFocusRegion["get_roi"]["roi_x"].ToObject<int>();
                m_cameraInfo.focus.region.Y.cur = responseJsonFocusRegion["get_roi"]["roi_y"].ToObject<int>();
            }
            catch (Exception e)
            {
                VelreVexNet.NetCamera.LOG("json throw an error:" + e.Message);
            }
        }

        /// <summary>
        /// Reads the cached optical and digital zoom and the zoom speed. These are the values
        /// SetZoom clamps against their max.
        /// </summary>
        public override void GetZoomInfo()
        {
            JObject responseJsonZoom = GetZoomInfoJson();
            if (responseJsonZoom == null)
            {
                return;
            }
            try
            {
                VelreVexNet.NetCamera.LOG("zoomJson: " + responseJsonZoom.ToString());
                m_cameraInfo.Zoom.cur = responseJsonZoom["get_zoom"]["ezoom_value"].ToObject<int>();
                m_cameraInfo.Dzoom.cur = responseJsonZoom["get_zoom"]["dzoom_value"].ToObject<int>();
                m_cameraInfo.ZoomSpeed.cur = responseJsonZoom["get_zoom"]["ezoom_speed"].ToObject<int>();
            }
            catch (Exception e)
            {
                VelreVexNet.NetCamera.LOG("json throw an error:" + e.Message);
            }
        }

        /// <summary>
        /// Rebuilds ledPartVec from scratch out of led_info. enable 1 becomes true and any other
        /// number false. It returns false only when the request fails; a parse error is logged,
        /// still returns true, and can leave a list with only the entries read before the error.
        /// </summary>
        public override bool GetLedInfo()
        {
            JObject responseJsonLed = GetLedInfoJson();
            if (responseJsonLed == null)
            {
                return false;
            }
            try
            {
                VelreVexNet.NetCamera.LOG("ledJson: " + responseJsonLed.ToString());
                JArray led_info = (JArray)responseJsonLed["get_led"]["led_info"];
                int len = led_info.Count;
                m_cameraInfo.Led.ledPartVec = new List<LedPartInfo>();
                for (int i = 0; i < len; ++i)
                {
                    int index = (int)led_info[i]["index"];
                    int enableInt = (int)led_info[i]["enable"];
                    bool enable = enableInt == 1;
                    int level = (int)led_info[i]["level"];
                    LedPartInfo item = new LedPartInfo(index, enable, level);
                    m_cameraInfo.Led.ledPartVec.Add(item);
                }
            }
            catch (Exception e)
            {
                VelreVexNet.NetCamera.LOG("json throw an error:" + e.Message);
            }
            return true;
        }

        /// <summary>
        /// Unlike the wireless readers, these keys are required. A missing one throws, the error
        /// goes to the console, fields already assigned keep their new values, and the reply is
        /// logged afterwards.
        /// </summary>
        public override void GetIpv4Info()
        {
            JObject responseJson = GetIpv4InfoJson();

            if (responseJson == null)
            {
                return;
            }
            try
            {
                var ipv4InfoJson = responseJson["get_ipv4"];
                m_cameraInfo.ipInfo.dhcp = ipv4InfoJson["dhcp"].ToObject<bool>();
                m_cameraInfo.ipInfo.ip = ipv4InfoJson["ip"].ToString();
                m_cameraInfo.ipInfo.gateway = ipv4InfoJson["gateway"].ToString();
                m_cameraInfo.ipInfo.netmask = ipv4InfoJson["netmask"].ToString();
                m_cameraInfo.ipInfo.dns1 = ipv4InfoJson["dns1"].ToString();
                m_cameraInfo.ipInfo.dns2 = ipv4InfoJson["dns2"].ToString();
            }
            catch (Exception e)
            {
                Console.WriteLine("GetIpv4Info failed, JSON threw an error: " + e.Message);
            }

            VelreVexNet.NetCamera.LOG("getIpv4Info: " + responseJson.ToString());
        }

        /// <summary>
        /// Only logs the stream ability reply. Nothing is cached.
        /// </summary>
        public void GetStreamAbility()
        {
            JObject responseJsonStreamAbility = GetStreamAbilityJson();
            if (responseJsonStreamAbility == null)
            {
                return;
            }
            VelreVexNet.NetCamera.LOG("streamAbilityJson: " + responseJsonStreamAbility.ToString());
        }

        /// <summary>
        /// Sends get_pic_ability and discards the reply. Only the request itself takes place.
        /// </summary>
        public void GetPicAbility()
        {
            JObject responseJsonStreamAbility = GetPicAbilityJson();
            if (responseJsonStreamAbility == null)
            {
                return;
            }
        }

        /// <summary>
        /// Loads min, max and def for exposure, the image values and the white-balance gains.
        /// SetImageDefault sends these def values and SetZoom-style clamping needs them. A missing
        /// key throws, and everything after it stays unset.
        /// </summary>
        public void GetImageAbility()
        {
            try
            {
                JObject responseJsonImageAbility = GetImageAbilityJson();

                if (responseJsonImageAbility == null)
                {
                    return;
                }
                // The first reply serves only as the null check. A second request supplies the
                // data, narrowed to its get_image_ability section.
                responseJsonImageAbility = GetImageAbilityJson()["get_image_ability"].ToObject<JObject>();
                m_cameraInfo.Exposure.bright.min = responseJsonImageAbility["compensation"]["min"].ToObject<int>();
                m_cameraInfo.Exposure.bright.max = responseJsonImageAbility["compensation"]["max"].ToObject<int>();
                m_cameraInfo.Exposure.bright.def = responseJsonImageAbility["compensation"]["def"].ToObject<int>();
                m_cameraInfo.Exposure.gain.min = responseJsonImageAbility["a_gain"]["min"].ToObject<int>();
                m_cameraInfo.Exposure.gain.max = responseJsonImageAbility["a_gain"]["max"].ToObject<int>();
                m_cameraInfo.Exposure.gain.def = responseJsonImageAbility["a_gain"]["def"].ToObject<int>();
                m_cameraInfo.Exposure.time.min = responseJsonImageAbility["shuttertime"]["min"].ToObject<int>();
                m_cameraInfo.Exposure.time.max = responseJsonImageAbility["shuttertime"]["max"].ToObject<int>();
                m_cameraInfo.Exposure.time.def = responseJsonImageAbility["shuttertime"]["def"].ToObject<int>();
                m_cameraInfo.Contrast.min = responseJsonImageAbility["contrast"]["min"].ToObject<int>();
                m_cameraInfo.Contrast.max = responseJsonImageAbility["contrast"]["max"].ToObject<int>();
                m_cameraInfo.Contrast.def = responseJsonImageAbility["contrast"]["def"].ToObject<int>();
                m_cameraInfo.Saturation.min = responseJsonImageAbility["saturation"]["min"].ToObject<int>();
                m_cameraInfo.Saturation.max = responseJsonImageAbility["saturation"]["max"].ToObject<int>();
                m_cameraInfo.Saturation.def = responseJsonImageAbility["saturation"]["def"].ToObject<int>();
                m_cameraInfo.Hue.min = responseJsonImageAbility["hue"]["min"].ToObject<int>();
                m_cameraInfo.Hue.max = responseJsonImageAbility["hue"]["max"].ToObject<int>();
                m_cameraInfo.Hue.def = responseJsonImageAbility["hue"]["def"].ToObject<int>();
                m_cameraInfo.Sharpness.min = responseJsonImageAbility["sharpness"]["min"].ToObject<int>();
                m_cameraInfo.Sharpness.max = responseJsonImageAbility["sharpness"]["max"].ToObject<int>();
                m_cameraInfo.Sharpness.def = responseJsonImageAbility["sharpness"]["def"].ToObject<int>();
                m_cameraInfo.gamma.min = responseJsonImageAbility["gamma"]["min"].ToObject<int>();
                m_cameraInfo.gamma.max = responseJsonImageAbility["gamma"]["max"].ToObject<int>();
                m_cameraInfo.gamma.def = responseJsonImageAbility["gamma"]["def"].ToObject<int>();
                // The green gain range comes from the gr entry.
                m_cameraInfo.WhiteBalance.red.min = responseJsonImageAbility["r"]["min"].ToObject<int>();
                m_cameraInfo.WhiteBalance.red.max = responseJsonImageAbility["r"]["max"].ToObject<int>();
                m_cameraInfo.WhiteBalance.red.def = responseJsonImageAbility["r"]["def"].ToObject<int>();
                m_cameraInfo.WhiteBalance.green.min = responseJsonImageAbility["gr"]["min"].ToObject<int>();
                m_cameraInfo.WhiteBalance.green.max = responseJsonImageAbility["gr"]["max"].ToObject<int>();
                m_cameraInfo.WhiteBalance.green.def = responseJsonImageAbility["gr"]["def"].ToObject<int>();
                m_cameraInfo.WhiteBalance.blue.min = responseJsonImageAbility["b"]["min"].ToObject<int>();
                m_cameraInfo.WhiteBalance.blue.max = responseJsonImageAbility["b"]["max"].ToObject<int>();
                m_cameraInfo.WhiteBalance.blue.def = responseJsonImageAbility["b"]["def"].ToObject<int>();
                m_cameraInfo.Drc.min = responseJsonImageAbility["drc"]["min"].ToObject<int>();
                m_cameraInfo.Drc.max = responseJsonImageAbility["drc"]["max"].ToObject<int>();
                m_cameraInfo.Drc.def = responseJsonImageAbility["drc"]["def"].ToObject<int>();
                // contrast_enhance and color_temperature are optional. Their ranges are loaded
                // only when present.
                if (responseJsonImageAbility.ContainsKey("contrast_enhance"))
                {
                    var contrastEnhance = responseJsonImageAbility["contrast_enhance"];
                    m_cameraInfo.ContrastEnhancement.min = contrastEnhance["min"].Value<int>();
                    m_cameraInfo.ContrastEnhancement.max = contrastEnhance["max"].Value<int>();
                    m_cameraInfo.ContrastEnhancement.def = contrastEnhance["def"].Value<int>();
                }
                if (responseJsonImageAbility.ContainsKey("color_temperature"))
                {
                    var tempEnh = responseJsonImageAbility["color_temperature"];
                    if (tempEnh != null)
                    {
                        // Value<int>("min") reads the named child of tempEnh.
                        m_cameraInfo.WhiteBalance.temperature.min = tempEnh.Value<int>("min");
                        m_cameraInfo.WhiteBalance.temperature.max = tempEnh.Value<int>("max");
                        m_cameraInfo.WhiteBalance.temperature.def = tempEnh.Value<int>("def");
                    }
                }
                VelreVexNet.NetCamera.LOG("imageAbilityJson: " + responseJsonImageAbility.ToString());
            }
            catch (Exception e)
            {
                VelreVexNet.NetCamera.LOG($"json throw an error:" + e.Message);
            }

        }

        /// <summary>
        /// Loads the focus, ROI and zoom ranges in the same two-request way as GetImageAbility.
        /// SetZoom clamps against the Zoom.max and Dzoom.max read here.
        /// </summary>
        public void GetMotorAbility()
        {
            try
            {
                JObject responseJsonMotorAbility = GetMotorAbilityJson();

                if (responseJsonMotorAbility == null)
                {
                    return;
                }
                responseJsonMotorAbility = GetMotorAbilityJson()["get_motor_ability"].ToObject<JObject>();
                m_cameraInfo.focus.value.min = responseJsonMotorAbility["focus_value"]["min"].ToObject<int>();
                m_cameraInfo.focus.value.max = responseJsonMotorAbility["focus_value"]["max"].ToObject<int>();
                m_cameraInfo.focus.value.def = responseJsonMotorAbility["focus_value"]["def"].ToObject<int>();
                m_cameraInfo.focus.speed.min = responseJsonMotorAbility["focus_speed"]["min"].ToObject<int>();
                m_cameraInfo.focus.speed.max = responseJsonMotorAbility["focus_speed"]["max"].ToObject<int>();
                m_cameraInfo.focus.speed.def = responseJsonMotorAbility["focus_speed"]["def"].ToObject<int>();
                // A region mode of 0 loads the roi_small ranges and any other mode loads
                // roi_large. Example: if GetFocusRegionInfo stored mode 1, the X and Y limits come
                // from roi_large_x and roi_large_y.
                if (m_cameraInfo.focus.region.mode == 0)
                {
                    m_cameraInfo.focus.region.X.min = responseJsonMotorAbility["roi_small_x"]["min"].ToObject<int>();
                    m_cameraInfo.focus.region.X.max = responseJsonMotorAbility["roi_small_x"]["max"].ToObject<int>();
                    m_cameraInfo.focus.region.X.def = responseJsonMotorAbility["roi_small_x"]["def"].ToObject<int>();
                    m_cameraInfo.focus.region.Y.min = responseJsonMotorAbility["roi_small_y"]["min"].ToObject<int>();
                    m_cameraInfo.focus.region.Y.max = responseJsonMotorAbility["roi_small_y"]["max"].ToObject<int>();
                    m_cameraInfo.focus.region.Y.def = responseJsonMotorAbility["roi_small_y"]["def"].ToObject<int>();
                }
                else
                {
                    m_cameraInfo.focus.region.X.min = responseJsonMotorAbility["roi_large_x"]["min"].ToObject<int>();
                    m_cameraInfo.focus.region.X.max = responseJsonMotorAbility["roi_large_x"]["max"].ToObject<int>();
                    m_cameraInfo.focus.region.X.def = responseJsonMotorAbility["roi_large_x"]["def"].ToObject<int>();
                    m_cameraInfo.focus.region.Y.min = responseJsonMotorAbility["roi_large_y"]["min"].ToObject<int>(); ;
                    m_cameraInfo.focus.region.Y.max = responseJsonMotorAbility["roi_large_y"]["max"].ToObject<int>(); ;
                    m_cameraInfo.focus.region.Y.def = responseJsonMotorAbility["roi_large_y"]["def"].ToObject<int>(); ;
                }
                m_cameraInfo.Zoom.min = responseJsonMotorAbility["ezoom_value"]["min"].ToObject<int>();
                m_cameraInfo.Zoom.max = responseJsonMotorAbility["ezoom_value"]["max"].ToObject<int>();
                m_cameraInfo.Zoom.def = responseJsonMotorAbility["ezoom_value"]["def"].ToObject<int>();
                m_cameraInfo.Dzoom.min = responseJsonMotorAbility["dzoom_value"]["min"].ToObject<int>();
                m_cameraInfo.Dzoom.max = responseJsonMotorAbility["dzoom_value"]["max"].ToObject<int>();
                m_cameraInfo.Dzoom.def = responseJsonMotorAbility["dzoom_value"]["def"].ToObject<int>();
                m_cameraInfo.ZoomSpeed.min = responseJsonMotorAbility["ezoom_speed"]["min"].ToObject<int>();
                m_cameraInfo.ZoomSpeed.max = responseJsonMotorAbility["ezoom_speed"]["max"].ToObject<int>();
                m_cameraInfo.ZoomSpeed.def = responseJsonMotorAbility["ezoom_speed"]["def"].ToObject<int>();
                VelreVexNet.NetCamera.LOG("motorAbilityJson: " + responseJsonMotorAbility.ToString());
            }
            catch (Exception e)
            {
                VelreVexNet.NetCamera.LOG($"json throw an error:" + e.Message);
            }

        }

        /// <summary>
        /// Loads the LED part count and the shared level range. Each part's own level comes from
        /// GetLedInfo.
        /// </summary>
        public void GetLedAbility()
        {
            try
            {
                JObject responseJsonLedAbility = GetLedAbilityJson();

                if (responseJsonLedAbility == null)
                {
                    return;
                }
                responseJsonLedAbility = GetLedAbilityJson()["get_led_ability"].ToObject<JObject>();
                m_cameraInfo.Led.partNumber = responseJsonLedAbility["part_number"].ToObject<int>();
                m_cameraInfo.Led.levelRange.min = responseJsonLedAbility["level"]["min"].ToObject<int>();
                m_cameraInfo.Led.levelRange.max = responseJsonLedAbility["level"]["max"].ToObject<int>();
                m_cameraInfo.Led.levelRange.def = responseJsonLedAbility["level"]["def"].ToObject<int>();
                
            }
            catch (Exception e)
            {
                VelreVexNet.NetCamera.LOG($"json throw an error:" + e.Message);
            }
        }

        /// <summary>
        /// No null check is made. A failed request makes the indexing throw, the catch prints the
        /// error, and SceneMode keeps its old value.
        /// </summary>
        public override void GetSceneInfo()
        {
            JObject responseJson = GetSceneInfoJson();
            try
            {
                m_cameraInfo.SceneMode = responseJson["get_scene_mode"]["mode"].Value<int>();
            }
            catch (Exception e)
            {
                Console.WriteLine("GetDefogStatus threw an error: " + e.Message);
            }
        }

        /// <summary>
        /// The image, focus, zoom, LED and ability queries all send chnn and idx. Exposure and
        /// white balance send only chnn.
        /// </summary>
        private JObject GetImageValueInfoJson()
        {
            JObject requestJsonImgRec = new JObject
            {
                { "cmd", "get_image_value" },
                { "get_image_value", new JObject
                    {
                        { "chnn", m_chnn },
                        { "idx", m_idx }
                    }
                }
            };
            return GetRequest(requestJsonImgRec);
        }

        private JObject GetImageBoolInfoJson()
        {
            JObject requestJsonImgRec = new JObject
            {
                { "cmd", "get_image_bool" },
                { "get_image_bool", new JObject
                    {
                        { "chnn", m_chnn },
                        { "idx", m_idx }
                    }
                }
            };
            return GetRequest(requestJsonImgRec);
        }

        /// <summary>
        /// Only chnn is sent for exposure.
        /// </summary>
        private JObject GetExposureInfoJson()
        {
            JObject requestJson = new JObject
            {
                { "cmd" , "get_exposure" },
                { "get_exposure" , new JObject
                    {
                        { "chnn" , m_chnn }
                    }
                }
            };
            return GetRequest(requestJson);
        }

        /// <summary>
        /// Only chnn is sent for white balance.
        /// </summary>
        private JObject GetWbInfoJson()
        {
            JObject requestJsonWhiteBalance = new JObject
            {
                { "cmd" , "get_white_balance" },
                { "get_white_balance" , new JObject
                {
                        { "chnn" , m_chnn }
                }
                }
            };
            return GetRequest(requestJsonWhiteBalance);
        }

        private JObject GetFocusInfoJson()
        {
            JObject requestJsonFocus = new JObject
            {
                { "cmd" , "get_focus"},
                { "get_focus" , new JObject
                    {
                        { "chnn" , m_chnn },
                        { "idx" , m_idx }
                    }
                }
            };
            return GetRequest(requestJsonFocus);
        }

        private JObject GetFocusRegionInfoJson()
        {
            JObject requestJsonFocusRegion = new JObject
            {
                { "cmd" , "get_roi" },
                { "get_roi" , new JObject
                    {
                        { "chnn" , m_chnn },
                        { "idx" , m_idx }
                    }
                }
            };

            return GetRequest(requestJsonFocusRegion);
        }

        private JObject GetZoomInfoJson()
        {
            JObject requestJsonZoom = new JObject
            {
                { "cmd" , "get_zoom" },
                { "get_zoom" , new JObject
                    {
                        { "chnn" , m_chnn },
                        { "idx" , m_idx }
                    }
                }
            };
            return GetRequest(requestJsonZoom);
        }

        private JObject GetLedInfoJson()
        {
            JObject requestJsonLed = new JObject
            {
                { "cmd" , "get_led" },
                { "get_led" , new JObject
                    {
                        { "chnn" , m_chnn },
                        { "idx" , m_idx }
                    }
                }
            };
            return GetRequest(requestJsonLed);
        }

        /// <summary>
        /// The wired IPv4 query carries only the cmd name.
        /// </summary>
        public override JObject GetIpv4InfoJson()
        {
            JObject requestJsonIpInfo = new JObject
            {
                { "cmd", "get_ipv4" }
            };
            return GetRequest(requestJsonIpInfo);
        }

        private JObject GetStreamAbilityJson()
        {
            JObject requestJson = new JObject
            {
                { "cmd" , "get_stream_ability" },
                { "get_stream_ability" , new JObject
                    {
                        { "chnn" , m_chnn },
                        { "idx" , m_idx }
                    }
                }
            };
            return GetRequest(requestJson);
        }

        private JObject GetPicAbilityJson()
        {
            JObject requestJson = new JObject
            {
                { "cmd" , "get_pic_ability"},
                { "get_pic_ability" , new JObject
                    {
                        { "chnn" , m_chnn },
                        { "idx" , m_idx }
                    }
                }
            };
            return GetRequest(requestJson);
        }

        private JObject GetImageAbilityJson()
        {
            JObject requestJson = new JObject
            {
                { "cmd" , "get_image_ability" },
                { "get_image_ability" , new JObject
                    {
                        { "chnn" , m_chnn },
                        { "idx" , m_idx }
                    }
                }
            };
            return GetRequest(requestJson);
        }

        private JObject GetMotorAbilityJson()
        {
            JObject requestJson = new JObject
            {
                { "cmd" , "get_motor_ability" },
                { "get_motor_ability" , new JObject
                    {
                        { "chnn" , m_chnn },
                        { "idx" , m_idx }
                    }
                }
            };
            return GetRequest(requestJson);
        }

        private JObject GetLedAbilityJson()
        {
            JObject requestJson = new JObject
            {
                { "cmd" , "get_led_ability" },
                { "get_led_ability" , new JObject
                    {
                        { "chnn" , m_chnn },
                        { "idx" , m_idx }
                    }
                }
            };
            return GetRequest(requestJson);
        }

        public JObject GetSceneInfoJson()
        {
            JObject requestJson = new JObject
            {
                ["cmd"] = "get_scene_mode",
                ["get_scene_mode"] = new JObject
                {
                    ["chnn"] = m_chnn,
                    ["idx"] = m_idx
                }
            };
            return GetRequest(requestJson);
        }

        /// <summary>
        /// Copies the six cached flags so that one request reflects every current setting.
        /// PowerlineFrequency becomes Flick here.
        /// </summary>
        private ImageBoolSettings CollectImageBoolSettings()
        {
            ImageBoolSettings settings = new ImageBoolSettings();
            settings.Flip = m_cameraInfo.Flip;
            settings.Mirror = m_cameraInfo.Mirror;
            settings.Cac = m_cameraInfo.Cac;
            settings.Flick = m_cameraInfo.PowerlineFrequency;
            settings.Monochrome = m_cameraInfo.Monochrome;
            settings.SharpnessEnhancement = m_cameraInfo.SharpnessEnhancement;
            return settings;
        }

        /// <summary>
        /// Copies every cached cur value, contrast enhancement included, for the seven-field
        /// request.
        /// </summary>
        private ImageValueSettings CollectImageValueSettings()
        {
            ImageValueSettings settings = new ImageValueSettings();
            settings.Contrast = m_cameraInfo.Contrast.cur;
            settings.Saturation = m_cameraInfo.Saturation.cur;
            settings.Hue = m_cameraInfo.Hue.cur;
            settings.Sharpness = m_cameraInfo.Sharpness.cur;
            settings.Gamma = m_cameraInfo.gamma.cur;
            settings.Drc = m_cameraInfo.Drc.cur;
            settings.ContrastEnhancement = m_cameraInfo.ContrastEnhancement.cur;
            return settings;
        }

        /// <summary>
        /// The single write path to the device. Success needs both the native return code and the
        /// reply's per-command code to be 0, while a null reply pointer gives false. The reply is
        /// copied to a managed string before its buffer is freed, in the same way as in GetRequest.
        /// </summary>
        public bool SetRequest(JObject requestJson)
        {
            var request = requestJson.ToString(Formatting.None);
            int retcode;
            IntPtr responseChar;
            retcode = VelreVexNet.l_sdk_request(m_id, request, out responseChar);
            if (responseChar == IntPtr.Zero)
            {
                VelreVexNet.NetCamera.LOG("Set request failed");
                return false;
            }
            string response = Marshal.PtrToStringAnsi(responseChar);

            VelreVexNet.l_sdk_free(responseChar);

            var responseJson = JObject.Parse(response);

            // Example: cmd "set_zoom" is checked at reply["set_zoom"]["code"]. A native return of
            // 0 together with a code of 5 still gives false.
            var error_code = responseJson?[requestJson["cmd"].ToString()]["code"].ToObject<int>();
            return retcode == 0 && error_code == 0;
        }

        /// <summary>
        /// A carrier for the six flags of one set_image_bool request. The false defaults never
        /// reach the device through CollectImageBoolSettings, which sets every property.
        /// </summary>
        private class ImageBoolSettings
        {
            public bool Flip { get; set; } = false;
            public bool Mirror { get; set; } = false;
            public bool Cac { get; set; } = false;
            public bool Flick { get; set; } = false;
            public bool Monochrome { get; set; } = false;
            public bool SharpnessEnhancement { get; set; } = false;
        }

        /// <summary>
        /// A carrier for the seven values of one set_image_value request. The zero defaults are
        /// always overwritten by CollectImageValueSettings.
        /// </summary>
        private class ImageValueSettings
        {
            public int Contrast { get; set; } = 0;
            public int Saturation { get; set; } = 0;
            public int Hue { get; set; } = 0;
            public int Sharpness { get; set; } = 0;
            public int Gamma { get; set; } = 0;
            public int Drc { get; set; } = 0;
            public int ContrastEnhancement { get; set; } = 0;
        }
    }
}
