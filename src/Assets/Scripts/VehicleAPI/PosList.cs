/*
 * Serializable wrappers around arrays of LLA and XYZ vehicle positions.
 */
using UnityEngine;

namespace VehicleAPI.Data
{
	[System.Serializable]
	public struct PosLLAGroup
	{
		public VehiclePositionLLA[] positions;
	}

	[System.Serializable]
	public struct PosXYZGroup
	{
		public VehiclePositionXYZ[] positions;
	}
}
