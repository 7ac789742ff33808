using System;
using UnityEngine;

namespace VehicleAPI.Data
{
    #region Locations & Rotations

    /// <summary>
    /// An XYZ world position.
    /// </summary>
    [Serializable]
    public struct VehiclePositionXYZ
    {
        private int id;
        private float x;
        private float y;
        private float z;

        /// <summary>
        /// These are struct properties. Setting X on a copy, such as one read from a list, does not
        /// change the stored element.
        /// </summary>
        public int Id { get => id; set => id = value; }
        public float X { get => x; set => x = value; }
        public float Y { get => y; set => y = value; }
        public float Z { get => z; set => z = value; }
    }

    /// <summary>
    /// An lat/lon/alt world position.
    /// </summary>
    [Serializable]
    public struct VehiclePositionLLA
    {
        private int id;
        private GPSUtility.LatLongAltData latLongAlt;

        public int Id { get => id; set => id = value; }
        public GPSUtility.LatLongAltData Data { get => latLongAlt; set => latLongAlt = value; }
    }
    /// <summary>
    /// A quaternion rotation.
    /// </summary>
    [Serializable]
    public struct VehicleRotation
    {
        /// <summary>
        /// Components are stored w, x, y, z. UnityEngine.Quaternion's constructor takes x, y, z, w,
        /// so map them by name, not by position.
        /// </summary>
        private int id;
        private float w;
        private float x;
        private float y;
        private float z;

        public int Id { get => id; set => id = value; }
        public float W { get => w; set => w = value; }
        public float X { get => x; set => x = value; }
        public float Y { get => y; set => y = value; }
        public float Z { get => z; set => z = value; }
    }

    /// <summary>
    /// The length of a string of pixels for the car to return.
    /// </summary>
    [Serializable]
    public struct VehicleArrayLength
    {
        private int _length;

        /// <summary>
        /// A count of pixels rather than bytes or characters.
        /// </summary>
        public int length { get => _length; set => _length = value; }
    }
    #endregion

    #region Data Types

    /// <summary>
    /// A class for storing LIDAR data inside the Car.
    /// </summary>
    [Serializable]
    public class VehicleLidarPointCloud
    {
        /// <summary>
        /// Raw data held as one string; no format is enforced here.
        /// </summary>
        private string pointCloudData;

        public string PointCloudData { get => pointCloudData; set => pointCloudData = value; }
        /// <summary>
        /// PointCloudData stays null until it is assigned.
        /// </summary>
        public VehicleLidarPointCloud()
        {

        }
    }

    /// <summary>
    /// A class for storing camera data inside the Car.
    /// </summary>
    [Serializable]
    public class VehicleCameraData
    {
        private string cameraData;

        public string CameraData { get => cameraData; set => cameraData = value; }
        /// <summary>
        /// CameraData stays null until it is assigned.
        /// </summary>
        public VehicleCameraData()
        {

        }
    }
    #endregion
}
