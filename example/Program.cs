using System;

// Drives PeltaLor the way the measurement environment does, against the stand-ins in stubs/.
class Program
{
    static void Main()
    {
        // InitNet runs before any instance exists, because Scan and InitCamera depend on the state
        // it sets up.
        PeltaLor.PeltaLor.InitNet();
        var camera = new PeltaLor.PeltaLor();

        string[] ips = camera.Scan();
        Console.WriteLine("Scan: " + string.Join(", ", ips));
        // Takes the first discovered address, so an empty scan makes this index throw.
        string ip = ips[0];
        Console.WriteLine($"InitCamera({ip}): {camera.InitCamera(ip)}");
        Console.WriteLine("Resolutions: " + string.Join(", ", camera.GetResolutionList()));

        camera.SetResolution(1280, 720);
        // GetMaxFrameRate is asked about the staged 1280*720 size, so the rate set next is the
        // table maximum for that size.
        camera.GetMaxFrameRate(out int maxFps, 1280, 720);
        camera.SetFrameRate(maxFps);
        camera.SetStreamFormat(PeltaLor.StreamFormat.MJPEG);
        camera.SetBitrate(50000);
        Console.WriteLine($"Staged 1280*720 at {maxFps} fps, MJPEG, bitrate 50000");

        Console.WriteLine($"SetCameraSettings: {camera.SetCameraSettings(ip)}, Login: {camera.Login()}, Open: {camera.Open()}");
        for (int i = 0; i < 3; i++)
        {
            bool ok = camera.ReadFrame(out int[] frame);
            camera.GetResolution(out int w, out int h);
            Console.WriteLine($"ReadFrame: {ok}, {frame?.Length} pixels ({w}*{h}), first pixel 0x{frame?[0]:X8}");
        }

        // Fills the cached ranges that the range getters below report.
        camera.GetCameraAllInfo();
        camera.GetContrastRange(out int min, out int max, out int def);
        Console.WriteLine($"Contrast range {min}..{max}, default {def}");

        camera.SetContrast(70);
        camera.GetContrast(out int contrast);
        camera.SetFlip(true);
        camera.GetFlip(out bool flip);
        // RGB gains are refused outside manual white balance, so the mode is switched first.
        camera.SetWbMode(PeltaLor.WbMode.WBManual);
        camera.SetWbRBG(500, 300, 400);
        camera.GetWbMode(out PeltaLor.WbMode wbMode);
        camera.GetWbRGB(out int r, out int g, out int b);
        camera.SetZoom(8, 2, 1, PeltaLor.ZoomMode.ZoomAbsolute);
        camera.GetZoom(out int eZoom, out int dZoom, out int speed);
        Console.WriteLine($"Contrast {contrast}, flip {flip}, white balance {wbMode} {r}/{g}/{b}, zoom {eZoom}+{dZoom} at speed {speed}");

        Console.WriteLine($"Close: {camera.Close()}, Logout: {camera.Logout()} (Close has already logged out)");
        PeltaLor.PeltaLor.DestroyNet();
    }
}
