// Stand-in for the device layer that finds the drives and reports their arrivals and removals:
// it holds the drives attached to it in memory and starts with one single and one two-slot
// stand-in drive attached.
using System;
using System.Collections.Generic;
using ObsaVio.DevicePlugin;

namespace ObsaVio.DeviceLayer
{
    /// <summary>
    /// The drives present, and the events of a drive that arrives or leaves.
    /// </summary>
    public class DeviceManager
    {
        private readonly List<IDeviceModel> _devices = new List<IDeviceModel>();

        public DeviceManager()
        {
            _devices.Add(new StandInDrive("STANDIN-0001"));
            _devices.Add(new StandInDualDrive("STANDIN-0002"));
        }

        public event Action<IDeviceModel> DeviceArrived;

        public event Action<IDeviceModel> DeviceRemoved;

        public IDeviceModel[] Devices
        {
            get
            {
                lock (_devices)
                {
                    return _devices.ToArray();
                }
            }
        }

        public void Attach(IDeviceModel device)
        {
            lock (_devices)
            {
                _devices.Add(device);
            }
            Action<IDeviceModel> handler = DeviceArrived;
            if (handler != null)
            {
                handler(device);
            }
        }

        public void Detach(IDeviceModel device)
        {
            lock (_devices)
            {
                _devices.Remove(device);
            }
            Action<IDeviceModel> handler = DeviceRemoved;
            if (handler != null)
            {
                handler(device);
            }
        }
    }
}
