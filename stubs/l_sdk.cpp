// Stand-in for the camera maker's native SDK l_sdk.dll, built as an ELF shared library under that
// name. Only the functions VelreVexNet.cs declares. The cameras it "discovers" and their fixed data
// come from cameras.stub.json beside this file (or the file L_SDK_STUB_SETTINGS names); they live on
// loopback addresses and no traffic is sent anywhere. One state per camera answers both command sets
// (NetCamera's set_image/img_*... and NewNetCamera's set_image_value/get_*...).
#include <nlohmann/json.hpp>
#include <algorithm>
#include <cstdint>
#include <cstdlib>
#include <cstring>
#include <fstream>
#include <map>
#include <sstream>
#include <string>
#include <vector>

using nlohmann::json;

namespace {

struct Camera { json info; json state; bool streamOpen = false; };
struct Decoder { std::string pixFmt = "BGRA8888"; int session = 0; bool bound = false; unsigned frame = 0; };

json g_settings;
std::vector<Camera> g_cameras;
std::map<int, size_t> g_sessions;   // session id -> camera index
std::map<int, Decoder> g_decoders;
int g_nextSession = 1;
bool g_discoverOpen = false, g_discoverRunning = false;

// Each get command and the state fields it answers with ("reply=state" where the names differ).
// The matching set command is "set_" + the name without "get_", and writes the same fields.
const std::map<std::string, std::string> kGroups = {
    {"get_image_value", "contrast saturation hue sharpness gamma drc contrast_enhance"},
    {"get_image_bool", "flip mirror cac flick monochrome enhance"},
    {"get_exposure", "expo_type compensation=bright shuttertime a_gain"},
    {"get_white_balance", "awb r gb gr b color_temperature"},
    {"get_focus", "focus_mode focus_value focus_speed"},
    {"get_zoom", "ezoom_value dzoom_value ezoom_speed"},
    {"get_roi", "roi roi_x roi_y roi_mode"},
    {"get_focus_region", "roi roi_x roi_y roi_width roi_height"},
    {"get_motor_demist", "demist"},
    {"get_scene_mode", "mode=scene"},
    {"get_ipv4", "dhcp ip gateway netmask dns1 dns2 mac"},
    {"get_wireless_ipv4", "dhcp=w_dhcp ip=w_ip gateway=w_gateway netmask=w_netmask dns1=w_dns1 dns2=w_dns2 mac=w_mac"},
    {"get_wireless", "type net ssid passwd ap_ssid ap_passwd sta_ssid sta_passwd enc"},
    {"get_stream", "fmt rc_mode wh quality frame_rate bitrate i_interval"},
    {"get_image", "focus_mode focus_value bright contrast saturation hue sharpness ezoom_value"},
    {"image", "bright contrast saturation hue"},
    {"img_meexposure", "expo_type shuttertime a_gain"},
    {"img_awb", "awb r gb gr b"},
    {"info_img_awb", "r gb gr b"},
    {"img_mirror_flip", "flip mirror"},
    {"img_flick_hz", "flick"},
    {"img_hdr_gamma", "level=gamma"},
    {"motor_demist", "demist"},
    {"img_drc", "drc"},
    {"img_cac", "cac"},
    {"img_mode", "mode=scene"},
    {"img_roi", "roi roi_x roi_y roi_mode"},
    {"ipv4", "dhcp ip gateway netmask dns1 dns2 mac"},
    {"wireless_ipv4", "dhcp=w_dhcp ip=w_ip gateway=w_gateway netmask=w_netmask dns1=w_dns1 dns2=w_dns2 mac=w_mac"},
    {"wireless", "type net ssid passwd ap_ssid ap_passwd sta_ssid sta_passwd enc"},
    {"stream", "fmt rc_mode wh quality frame_rate bitrate i_interval"},
};

std::vector<std::pair<std::string, std::string>> Fields(const std::string &list)
{
    std::vector<std::pair<std::string, std::string>> out;
    std::istringstream in(list);
    for (std::string f; in >> f;) {
        auto eq = f.find('=');
        out.emplace_back(f.substr(0, eq), eq == std::string::npos ? f : f.substr(eq + 1));
    }
    return out;
}

std::string SetName(const std::string &get) { return "set_" + (get.rfind("get_", 0) == 0 ? get.substr(4) : get); }

char *Copy(const std::string &s) { return strdup(s.c_str()); }

std::string SettingsPath()
{
    const char *env = getenv("L_SDK_STUB_SETTINGS");
    return env && *env ? env : STUB_SETTINGS;
}

int ZoomMax() { return g_settings["fixed"]["get_motor_ability"]["ezoom_value"]["max"].get<int>(); }

// Applies one set command to the camera's state; false when the command is unknown.
bool ApplySet(Camera &cam, const std::string &cmd, const json &p)
{
    if (cmd == "open_stream" || cmd == "close_stream") {
        cam.streamOpen = cmd == "open_stream";
        return true;
    }
    if (cmd == "set_led") {
        for (auto &led : cam.state["leds"])
            if (led["index"] == p.value("index", -1)) led["level"] = p.value("level", 0);
        return true;
    }
    // In manual focus the first command set sends focus_value 1 or -1 as one step nearer or farther.
    json step = cmd == "set_image" && p.value("focus_mode", json()) == 1 ? p.value("focus_value", json()) : json();
    bool stepping = step == 1 || step == -1;
    int focus = stepping ? cam.state["focus_value"].get<int>() : 0;
    bool known = false;
    for (auto &[get, list] : kGroups) {
        if (SetName(get) != cmd) continue;
        known = true;
        for (auto &[reply, key] : Fields(list))
            if (p.contains(reply)) cam.state[key] = p[reply];
    }
    if (stepping) {
        const json &range = g_settings["fixed"]["get_motor_ability"]["focus_value"];
        cam.state["focus_value"] = std::clamp(focus + step.get<int>(), range["min"].get<int>(), range["max"].get<int>());
    }
    if (cmd == "set_img_awb" && p.contains("awb")) cam.state["awb"] = p["awb"] == "manual" ? 1 : 0;
    if (cmd == "set_image" && p.contains("ezoom_value")) {
        // The first command set sends optical plus digital zoom as one sum.
        int sum = p["ezoom_value"].get<int>(), optical = sum > ZoomMax() ? ZoomMax() : sum;
        cam.state["ezoom_value"] = optical;
        cam.state["dzoom_value"] = sum - optical;
    }
    return known;
}

// Answers one get or fixed-data command; null when the command is unknown.
json Answer(Camera &cam, const std::string &cmd)
{
    if (g_settings["fixed"].contains(cmd)) return g_settings["fixed"][cmd];
    if (cmd == "system")
        return {{"model", cam.info["model"]}, {"sw_ver", cam.info["sw_ver"]}, {"hw_ver", cam.info["hw_ver"]}, {"wifi", cam.info.value("wifi", false)}};
    if (cmd == "get_led") {
        json leds = cam.state["leds"];
        for (auto &led : leds) led["enable"] = led["enable"].get<bool>() ? 1 : 0;
        return {{"led_info", leds}};
    }
    auto group = kGroups.find(cmd);
    if (group == kGroups.end()) return nullptr;
    json out = json::object();
    for (auto &[reply, key] : Fields(group->second)) out[reply] = cam.state.value(key, json());
    if (cmd == "img_awb") out["awb"] = cam.state["awb"] == 1 ? "manual" : "auto";
    if (cmd == "get_image") out["ezoom_value"] = cam.state["ezoom_value"].get<int>() + cam.state["dzoom_value"].get<int>();
    return out;
}

Camera *SessionCamera(int id)
{
    auto it = g_sessions.find(id);
    return it == g_sessions.end() ? nullptr : &g_cameras[it->second];
}

// One pixel's channel values from its position and the frame counter.
void Pixel(int x, int y, unsigned frame, uint8_t rgb[3])
{
    rgb[0] = uint8_t(x + frame);
    rgb[1] = uint8_t(y + frame);
    rgb[2] = uint8_t(x ^ y);
}

} // namespace

extern "C" {

void l_sdk_init(const char *)
{
    std::ifstream in(SettingsPath());
    g_settings = json::parse(in, nullptr, false);
    if (g_settings.is_discarded()) g_settings = {{"cameras", json::array()}, {"fixed", json::object()}};
    g_cameras.clear();
    for (auto &info : g_settings["cameras"]) g_cameras.push_back({info, g_settings["state"]});
    g_sessions.clear();
    g_decoders.clear();
}

void l_sdk_quit() { g_cameras.clear(); g_sessions.clear(); g_decoders.clear(); }
void l_sdk_discover_open(const char *) { g_discoverOpen = true; }
void l_sdk_discover_run(int start) { g_discoverRunning = start != 0; }
void l_sdk_discover_close() { g_discoverOpen = g_discoverRunning = false; }
void l_sdk_free(void *memory) { free(memory); }

void l_sdk_discover_get_devs(char **devices)
{
    *devices = nullptr;
    if (!g_discoverOpen || !g_discoverRunning) return;
    json list = json::array();
    for (auto &cam : g_cameras)
        list.push_back({{"ip", cam.info["ip"]}, {"discover", {{"model", cam.info["model"]}, {"sw_ver", cam.info["sw_ver"]},
                                                             {"hw_ver", cam.info["hw_ver"]}, {"port", cam.info["port"]}}}});
    *devices = Copy(list.dump());
}

int l_sdk_login(int *id, const char *config)
{
    json c = json::parse(config, nullptr, false);
    if (!c.is_object() || !c.contains("login") || !c["login"].is_object()) return -1;
    const json &login = c["login"];
    for (size_t i = 0; i < g_cameras.size(); i++) {
        const json &info = g_cameras[i].info;
        if (c.value("ip", json()) == info["ip"] && c.value("port", json()) == info["port"] &&
            login.value("username", json()) == info["username"] && login.value("passwd", json()) == info["passwd"]) {
            *id = g_nextSession++;
            g_sessions[*id] = i;
            return 0;
        }
    }
    return -2;
}

int l_sdk_logout(int id) { return g_sessions.erase(id) ? 0 : -1; }

int l_sdk_request(int id, const char *request, char **response)
{
    *response = nullptr;
    json req = json::parse(request, nullptr, false);
    if (!req.is_object() || !req.contains("cmd") || !req["cmd"].is_string()) return -1;
    std::string cmd = req["cmd"];
    json params = req.contains(cmd) && req[cmd].is_object() ? req[cmd] : json::object();
    Camera *cam = SessionCamera(id);
    json body = {{"code", -1}};
    try {
        json answer = cam ? Answer(*cam, cmd) : json();
        if (!answer.is_null()) {
            body = answer;
            body["code"] = 0;
        } else if (cam && ApplySet(*cam, cmd, params)) {
            body = {{"code", 0}};
        }
    } catch (const json::exception &) {
        body = {{"code", -3}};   // a field of the wrong type
    }
    *response = Copy(json{{cmd, body}}.dump());
    return body["code"].get<int>();
}

int l_sdk_dec_open(int decId, const char *config)
{
    json c = json::parse(config, nullptr, false);
    Decoder dec;
    if (!c.is_discarded()) dec.pixFmt = c.value("pix_fmt", dec.pixFmt);
    g_decoders[decId] = dec;
    return 0;
}

int l_sdk_dec_close(int decId) { return g_decoders.erase(decId) ? 0 : -1; }

int l_sdk_dec_bind(int decId, int id, int, int, int)
{
    auto it = g_decoders.find(decId);
    if (it == g_decoders.end() || !SessionCamera(id)) return -1;
    it->second.session = id;
    it->second.bound = true;
    return 0;
}

int l_sdk_dec_unbind(int decId)
{
    auto it = g_decoders.find(decId);
    if (it == g_decoders.end() || !it->second.bound) return -1;
    it->second.bound = false;
    return 0;
}

// Hands out one frame laid out as PeltaLor.l_md_data_t (pack 4, 80 bytes) followed by its pixels.
int l_sdk_dec_get_md_data(int decId, void **frameData)
{
    auto it = g_decoders.find(decId);
    Camera *cam = it == g_decoders.end() || !it->second.bound ? nullptr : SessionCamera(it->second.session);
    if (!cam || !cam->streamOpen) return -1;
    Decoder &dec = it->second;
    int w = 0, h = 0;
    if (sscanf(cam->state.value("wh", "").c_str(), "%d*%d", &w, &h) != 2 || w <= 0 || h <= 0) return -2;

    const size_t header = 80;
    bool yuv = dec.pixFmt.rfind("YUV", 0) == 0;
    std::string order = dec.pixFmt.substr(0, dec.pixFmt.find_first_of("0123456789_"));
    int bpp = yuv ? 1 : int(order.size());
    size_t plane = size_t(w) * h * bpp, chroma = yuv ? size_t(w / 2) * (h / 2) : 0;
    uint8_t *block = static_cast<uint8_t *>(calloc(1, header + plane + 2 * chroma));
    uint8_t *pixels = block + header, *u = pixels + plane, *v = u + chroma;

    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++) {
            uint8_t rgb[3];
            Pixel(x, y, dec.frame, rgb);
            uint8_t *p = pixels + (size_t(y) * w + x) * bpp;
            if (yuv) {
                p[0] = uint8_t((66 * rgb[0] + 129 * rgb[1] + 25 * rgb[2] + 128) / 256 + 16);
                if (x % 2 == 0 && y % 2 == 0 && x / 2 < w / 2 && y / 2 < h / 2) {
                    size_t c = size_t(y / 2) * (w / 2) + x / 2;
                    u[c] = uint8_t((-38 * rgb[0] - 74 * rgb[1] + 112 * rgb[2] + 128) / 256 + 128);
                    v[c] = uint8_t((112 * rgb[0] - 94 * rgb[1] - 18 * rgb[2] + 128) / 256 + 128);
                }
                continue;
            }
            for (int c = 0; c < bpp; c++)
                p[c] = order[c] == 'R' ? rgb[0] : order[c] == 'G' ? rgb[1] : order[c] == 'B' ? rgb[2] : 255;
        }

    int32_t type = 0, pitch = w * bpp, chromaPitch = yuv ? w / 2 : 0;
    int64_t time = int64_t(dec.frame) * 1000000 / std::max(1, cam->state.value("frame_rate", 30));
    void *pu = yuv ? u : nullptr, *pv = yuv ? v : nullptr;
    memcpy(block + 0, &type, 4);
    memcpy(block + 4, &time, 8);
    memcpy(block + 12, &w, 4);
    memcpy(block + 16, &h, 4);
    memcpy(block + 20, &pixels, 8);
    memcpy(block + 28, &pitch, 4);
    memcpy(block + 32, &pu, 8);
    memcpy(block + 40, &chromaPitch, 4);
    memcpy(block + 44, &pv, 8);
    memcpy(block + 52, &chromaPitch, 4);
    dec.frame++;
    *frameData = block;
    return 0;
}

void l_sdk_dec_free_md_data(void *frameData) { free(frameData); }

} // extern "C"
