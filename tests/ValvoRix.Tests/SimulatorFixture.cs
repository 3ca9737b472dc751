using System;
using DriveSimulator;
using Xunit;

namespace ValvoRix.Tests
{
    /// <summary>
    /// Tests that talk to a drive share the communication library's port table (ports are numbered
    /// by IP address, and every simulator is at 127.0.0.1), so they run one at a time, in this
    /// collection. xunit runs a collection without parallelization after all the others, so its
    /// tests may also use GlobalDefine (ShippedModel).
    /// </summary>
    [CollectionDefinition(SimulatorFixture.Collection, DisableParallelization = true)]
    public class SimulatorCollection
    {
    }

    /// <summary>A drive simulator started in-process on 127.0.0.1 and a free port; stopped on Dispose.</summary>
    public class SimulatorFixture : IDisposable
    {
        public const string Collection = "Drive simulator";
        public const string IP = "127.0.0.1";

        public DriveServer Server { get; } = new DriveServer();
        public DriveModel Model => Server.Model;
        public int Port => Server.Port;

        public SimulatorFixture()
        {
            Server.Start(0);
        }

        /// <summary>A link to the simulator, set up as CommViewModel.GoOnlineProcess does before Connect.</summary>
        public DeviceCOMM Link(DeviceCOMM comm)
        {
            comm.IPAddress = IP;
            comm.Port = Port;
            comm.ComPortID = comm.ConvertIPToPortID(IP);
            return comm;
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }
}
