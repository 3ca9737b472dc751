// Stands in for the servo drive with its safety module (a device that is not available here): a console
// program listening on 127.0.0.1 only. Usage: DriveSimulator.exe [tcp-port] [--station=N] [--p1-100=N]
// [--servo-on] (tcp-port defaults to 502, the port DeviceCOMM uses by default; numbers in decimal or 0x
// hex; --servo-on: downloads of safety groups answer exception 9, parameter reset and safety position
// clear exception 98).
// The safety and FSoE groups start with the default values of the model's Config.pcf, which the project copies
// beside the program, and return to them on a parameter reset. It stops when Enter is pressed.
using System;
using System.Globalization;

namespace DriveSimulator
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            DriveModel model = new DriveModel();
            int tcpPort = 502;
            try
            {
                foreach (string arg in args)
                {
                    if (arg.StartsWith("--station=")) model.Station = ParseNumber(arg.Substring(10));
                    else if (arg.StartsWith("--p1-100=")) model.P1_100 = ParseNumber(arg.Substring(9));
                    else if (arg == "--servo-on") model.ServoOn = true;
                    else if (!arg.StartsWith("--")) tcpPort = ParseNumber(arg);
                    else throw new ArgumentException("unknown switch " + arg);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("DriveSimulator: " + ex.Message);
                Console.Error.WriteLine("Usage: DriveSimulator.exe [tcp-port] [--station=N] [--p1-100=N] [--servo-on]");
                return 2;
            }

            using (DriveServer server = new DriveServer(model))
            {
                server.Start(tcpPort);
                Console.WriteLine("Drive simulator listening on 127.0.0.1:" + server.Port + " (station " + model.Station +
                    ", P1.100 = 0x" + model.P1_100.ToString("X4") + ", safety firmware 0x" + model.FirmwareVersion.ToString("X4") +
                    ", servo " + (model.ServoOn ? "on" : "off") + ").");
                Console.WriteLine("Press Enter to stop.");
                Console.ReadLine();
            }
            return 0;
        }

        private static int ParseNumber(string text)
        {
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return int.Parse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return int.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
