// Stand-in for the device motion sensor plugin (DeviceMotion.Plugin), which no registry here
// serves. A reading fed to it raises SensorValueChanged while that sensor is started.
using System;
using System.Collections.Generic;
using DeviceMotion.Plugin.Abstractions;

namespace DeviceMotion.Plugin.Abstractions
{
    public enum MotionSensorType { Accelerometer }

    public enum MotionSensorDelay { Fastest, Game, Ui, Default }

    public class SensorValueChangedEventArgs : EventArgs
    {
        public SensorValueChangedEventArgs(MotionSensorType sensorType, double x, double y, double z)
        {
            SensorType = sensorType;
            X = x;
            Y = y;
            Z = z;
        }

        public MotionSensorType SensorType { get; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }
}

namespace DeviceMotion.Plugin
{
    public class CrossDeviceMotion
    {
        public static CrossDeviceMotion Current { get; } = new CrossDeviceMotion();

        private readonly HashSet<MotionSensorType> _started = new HashSet<MotionSensorType>();

        public event EventHandler<SensorValueChangedEventArgs> SensorValueChanged;

        public void Start(MotionSensorType sensorType, MotionSensorDelay interval = MotionSensorDelay.Default)
        {
            _started.Add(sensorType);
        }

        public void Stop(MotionSensorType sensorType)
        {
            _started.Remove(sensorType);
        }

        /// <summary>
        /// A reading from the sensor, as the device would deliver it.
        /// </summary>
        public void Feed(SensorValueChangedEventArgs reading)
        {
            if (_started.Contains(reading.SensorType))
                SensorValueChanged?.Invoke(this, reading);
        }
    }
}
