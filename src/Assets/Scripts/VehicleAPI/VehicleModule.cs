#region

using Nancy;
using VehicleAPI.Data;
using JobMovement;
using Nancy.ModelBinding;
using System;
using UnityEngine;
using System.IO;
using System.Threading.Tasks;
using FlexibleNativeTypes;

#endregion

namespace VehicleAPI
{
	/// <summary>
	/// Nancy module serving vehicle routes under /Vehicle. Reads come straight from
	/// MovementUtility. Position updates are queued on TaskUtility.vehiclePosQueue, and sensor
	/// captures go onto manager command queues.
	/// </summary>
	public class VehicleModule : NancyModule
	{
		public enum PosType
		{
			LLA,
			XYZ
		}
		private MovementManager m_movementManager = MovementManager.Instance;

		public VehicleModule() : base("/Vehicle")
		{
			//======================================GET=function=part==============================================
			/// <summary>
			/// Get method to obtain the World position of the vehicles XYZ. This is
			/// 		IMPORTANT: it returns position in this engine's local position metrics. 
			/// 		If you need other metrics you can use GPSUtility to convert the units to those listed here:
			/// 			Latitude, Longitude, Altitude are supported
			/// </summary>
			/// <param name="index">index of the object. Must be an integer</param>
			/// <returns>Vehicle Position</returns>
			Get["/Position/XYZ/index={index:int}"] = parameter =>
			{
				return GetPosXYZByIndex(parameter.index);
			};

			Get["/Position/XYZ/All"] = parameters =>
			{
				return GetPosXYZAll();
			};

			// Both indices are part of the path pattern, not a query string. The range includes
			// both ends.
			Get["/Position/XYZ/startIndex={startIndex:int}&endIndex={endIndex:int}"] = parameters =>
			{
				return GetPosXYZByIndex(parameters.startIndex, parameters.endIndex);
			};

			Get["/Position/Length"] = parameters =>
			{
				return GetPosLength();
			};

			/// <summary>
			/// Get method to obtain the World position of the vehicles LLA (Similar to GPS position). This is
			/// 		Note: it returns position in GPS latitude, longitude, altitude format.
			/// </summary>
			/// <param name="index">index of the object. Must be an integer</param>
			/// <returns>GPS Position in LLA format [latitude, longitude, altitude]</returns>
			Get["/Position/LLA/index={index:int}"] = parameter =>
			{
				return GetPosLLAByIndex(parameter.index);
			};

			Get["/Position/LLA/All"] = parameters =>
			{
				return GetPosLLAAll();
			};

			Get["/Position/LLA/startIndex={startIndex:int}&endIndex={endIndex:int}"] = parameters =>
			{
				return GetPosLLAByIndex(parameters.startIndex, parameters.endIndex);
			};

			Get["/Rotation/index={index:int}"] = parameter =>
			{
				return GetRotByIndex(parameter.index);
			};

			Get["/Rotation/All"] = parameters =>
			{
				return GetRotAll();
			};

			Get["/Rotation/startIndex={startIndex:int}&endIndex={endIndex:int}"] = parameters =>
			{
				return GetRotByIndex(parameters.startIndex, parameters.endIndex);
			};

			Get["/Rotation/Length"] = parameters =>
			{
				return GetRotLength();
			};

			Get["/Neighbors/All"] = parameter =>
			{
				return GetNeighborsAll();
			};

			Get["/Neighbors/index={index:int}"] = parameter =>
			{
				return GetNeighborsAt(parameter.index);
			};

			Get["/test"] = parameters =>
			{
				// Reads name1 and name2 from the query string and always answers 0.
				Debug.Log("test1: " + Request.Query["name1"]);
				Debug.Log("test2: " + Request.Query["name2"]);
				return 0;
			};

			/// <summary>
			/// Post method for Vehicles when its position needs to be updated over Network. 
			///		Note: XYZ metrics are our onboard physics engine inner coordinate system. 
			///		LLA routes are also available and support 
			///			Latitude, Longitude, Altitude
			/// </summary>
			/// <returns>Response</returns>
			Post["/Position/XYZ/Single"] = parameters =>
			{
				return UpdatePositionXYZ();
			};

			Post["/Position/XYZ/Multi"] = parameters =>
			{
				return UpdatePositionXYZGroup();
			};

			Post["/Position/LLA/Single"] = parameters =>
			{
				return UpdatePositionLLA();
			};
			Post["/Position/LLA/Multi"] = parameters =>
			{
				return UpdatePositionLLAGroup();
			};
			// Async route: the lidar request is queued on RaycastLidarManager.commands, and the
			// handler waits until the callback hands back the result list.
			Get["/Lidar/id={id:int}&rays={rays:int}&range={range:decimal}", true] = async (parameters, token) =>
			{
				float[] data = null;
				RaycastLidarManager lidarMan = RaycastLidarManager.Instance;
				NativeList<float> l = default(NativeList<float>);
				bool running = true;
				// The callback stores the result before clearing running.
				Action<NativeList<float>> callback = (d) =>
				{
					l=d;
					running = false;
				};
				try
				{
					// The pool thread busy-waits until the flag drops. Volatile.Read makes each
					// pass read the flag again instead of reusing a cached value.
					var thread = Task.Run(()=> {
						lidarMan.commands.Enqueue(new RaycastLidarManager.GetLidarArgs()
						{
							index = parameters.id,
							size = parameters.rays,
							range = parameters.range,
							callback = callback
						});
						while (System.Threading.Volatile.Read(ref running)) ;
					});
					await thread;
					// This handler owns the list once the callback has delivered it, so the data
					// is copied into a managed array before the list is disposed.
					data = l.ToArray();
					l.Dispose();
					return data;
				}
				catch (Exception e)
				{
					// NOTE: Must dispose NativeContainers manually
					l.Dispose();
					Debug.Log("Exception: VehicleModule::Lidar():" + e.Message);
					return Response.AsJson(e.Message, HttpStatusCode.InternalServerError);
				}
			};

			// Same waiting pattern as the lidar route. The arguments go in as index, then height,
			// then width.
			Get["/Camera/id={index:int}&width={width:int}&height={height:int}", true] = async (parameters, token) =>
			{
				CamManager camMan = CamManager.Instance;

				bool running = true; ;

				Action toEnd = () => { running = false; };
				
				var thread = Task.Run(()=> {
					camMan.perIDCommands.Enqueue( new CamPerIDArgs(toEnd, parameters.index, parameters.height, parameters.width));
					while (System.Threading.Volatile.Read(ref running)) ;
					// bytes is a single field on the camera manager, read right after this
					// request's signal.
					return camMan.bytes;
				});
				byte[] bytes = await thread;
				MemoryStream jpg = new MemoryStream(bytes);
				// The stream is handed to the response and sent as image/jpg.
				return Response.FromStream(jpg, "image/jpg");
			};

			Get["/Camera", true] = async (_, token) =>
			{
				// Captures without an id go through the manager's command queue.
				CamManager camMan = CamManager.Instance;

				bool running = true; ;

				Action toEnd = () => { running = false; };

				var thread = Task.Run(() =>
				{
					camMan.command.Enqueue(toEnd);
					while (System.Threading.Volatile.Read(ref running)) ;

					return camMan.bytes;
				});
				byte[] bytes = await thread;
				MemoryStream jpg = new MemoryStream(bytes);
				return Response.FromStream(jpg, "image/jpg");
			};
		}

		#region Functions

		private object GetNeighborsAll()
		{
			// Both the array size and the loop bound use Capacity, the same bound GetNeighborsAt
			// checks.
			NativeList<NativeBitArray> list = NeighborUtility.NeighborMask;
			var data = new SerializedBitArray[NeighborUtility.NeighborMask.Capacity];
			for (int i = 0; i < list.Capacity; i++)
			{
				data[i] = new SerializedBitArray(list[i]);
			}

			return data;
		}

		private object GetNeighborsAt(int index)
		{
			// Out-of-range indices get 422 instead of throwing.
			if (index < 0 || index >= NeighborUtility.NeighborMask.Capacity)
				return Response.AsJson("Index out of range", HttpStatusCode.UnprocessableEntity);
			var data = new SerializedBitArray(NeighborUtility.NeighborMask[index]);

			return data;
		}

		private object GetLidarData(int index)
		{
			try
			{
				int length = MovementUtility.rotData.Capacity;
				//Position's index must be in the size range of the array
				if (length > index && index > -1)
				{
					VehicleLidarPointCloud vehicleLidarPointCloud = new VehicleLidarPointCloud();
					vehicleLidarPointCloud.PointCloudData =
						"TODO: this is not valid point cloud data.";
					return vehicleLidarPointCloud;
				}
				Debug.Log(
					"Info: VehicleModule::GetLidarData(int index):Index out of bounds.");
				return Response.AsJson("Index out of range",
					HttpStatusCode.UnprocessableEntity);
			}
			catch (Exception e)
			{
				Debug.Log("Exception: VehicleModule::GetLidarData(int index):" +
				          e.Message);
				return Response.AsJson(e.Message, HttpStatusCode.InternalServerError);
			}
		}

		private object GetCameraData(int index)
		{
			try
			{
				int length = MovementUtility.rotData.Capacity;
				//Position's index must be in the size range of the array
				if (length > index && index > -1)
				{
					VehicleCameraData vehicleCameraData = new VehicleCameraData();
					vehicleCameraData.CameraData =
						"TODO: this is not valid camera data.";
					return vehicleCameraData;
				}
				Debug.Log(
					"Info: VehicleModule::GetCameraData(int index):Index out of bounds.");
				return Response.AsJson("Index out of range",
					HttpStatusCode.UnprocessableEntity);
			}
			catch (Exception e)
			{
				Debug.Log("Exception: VehicleModule::GetCameraData(int index):" +
				          e.Message);
				return Response.AsJson(e.Message, HttpStatusCode.InternalServerError);
			}
		}


		/// <summary>
		///     Fetches vehicle's position in XYZ format.
		/// </summary>
		/// <returns>Response</returns>
		private object GetPosXYZAll()
		{
			try
			{
				// Id in each result is the index in posData.
				Vector3[] posData = MovementUtility.posData.ToArray();
				int length = posData.Length;

				VehiclePositionXYZ[] result = new VehiclePositionXYZ[length];
				for (int i = 0; i < length; i++)
				{
					VehiclePositionXYZ pos = new VehiclePositionXYZ
					{
						Id = i,
						X = posData[i].x,
						Y = posData[i].y,
						Z = posData[i].z
					};
					result[i] = pos;
				}
				return result;
			}
			catch (Exception e)
			{
				Debug.Log("Exception: VehicleModule::GetPosAll():" + e.Message);
				return Response.AsJson(e.Message, HttpStatusCode.InternalServerError);
			}
		}

		/// <summary>
		///     Fetches vehicle's position in LLA format.
		/// </summary>
		/// <returns>Response</returns>
		private object GetPosLLAAll()
		{
			try
			{
				Vector3[] posData = MovementUtility.posData.ToArray();
				int length = posData.Length;

				VehiclePositionLLA[] result = new VehiclePositionLLA[length];
				for (int i = 0; i < length; i++)
				{
					GPSUtility.LatLongAltData lla =
						GPSUtility.XYZToLatLongAlt(posData[i], GPSUtility.Origin);
					VehiclePositionLLA pos = new VehiclePositionLLA
					{
						Id = i,
						Data = lla
					};
					result[i] = pos;
				}
				return result;
			}
			catch (Exception e)
			{
				Debug.Log("Exception: VehicleModule::GetPosAll():" + e.Message);
				return Response.AsJson(e.Message, HttpStatusCode.InternalServerError);
			}
		}

		/// <summary>
		///     Fetches vehicle's position in XYZ format using the index number
		/// </summary>
		/// <param name="index">Index of the vehicle to fetch</param>
		/// <returns>Response</returns>
		private object GetPosXYZByIndex(int index)
		{
			try
			{
				// Bounds use Capacity, so valid indices run from 0 to Capacity - 1 and anything
				// else gets 422.
				int length = MovementUtility.posData.Capacity;
				//Position's index must be in the size range of the array
				if (length > index && index > -1)
				{
					Vector3 pos = MovementUtility.posData[index];
					VehiclePositionXYZ vehiclePosition = new VehiclePositionXYZ
					{
						Id = index,
						X = pos.x,
						Y = pos.y,
						Z = pos.z
					};

					return vehiclePosition;
				}
				Debug.Log(
					"Info: VehicleModule::GetPosByIndex(int index):Index out of bounds.");
				return Response.AsJson("Index out of range",
					HttpStatusCode.UnprocessableEntity);
			}
			catch (Exception e)
			{
				Debug.Log("Exception: VehicleModule::GetPosByIndex(int index):" +
				          e.Message);
				return Response.AsJson(e.Message, HttpStatusCode.InternalServerError);
			}
		}

		/// <summary>
		///     Fetches vehicle's position in LLA using the index number
		/// </summary>
		/// <param name="index">Index of the vehicle to fetch</param>
		/// <returns>Response</returns>
		private object GetPosLLAByIndex(int index)
		{
			try
			{
				int length = MovementUtility.posData.Capacity;
				//Position's index must be in the size range of the array
				if (length > index && index > -1)
				{
					GPSUtility.LatLongAltData pos =
						GPSUtility.XYZToLatLongAlt(MovementUtility.posData[index],
							GPSUtility.Origin);
					VehiclePositionLLA vehiclePosition = new VehiclePositionLLA
					{
						Id = index,
						Data = pos
					};

					return vehiclePosition;
				}
				Debug.Log("Info: VehicleModule::GetPosByIndex(int index):Index out of bounds.");
				return Response.AsJson("Index out of range",
					HttpStatusCode.UnprocessableEntity);
			}
			catch (Exception e)
			{
				Debug.Log("Exception: VehicleModule::GetPosByIndex(int index):" +
				          e.Message);
				return Response.AsJson(e.Message, HttpStatusCode.InternalServerError);
			}
		}

		/// <summary>
		///     Fetches vehicle's position in XYZ format with the use of slicing
		/// </summary>
		/// <param name="startIndex">Start index of data to fetch from</param>
		/// <param name="endIndex">End index of data to fetch from</param>
		/// <returns>Response</returns>
		private object GetPosXYZByIndex(int startIndex, int endIndex)
		{
			try
			{
				int length = MovementUtility.posData.Capacity;
				//Position's index must be in the size range of the array
				if (length > startIndex && startIndex > -1 &&
				    endIndex > startIndex && endIndex < length)
				{
					//Do +1 since if end - start = 1, it means loop runs one time. But it should run two times
					int bound = endIndex - startIndex + 1;

					// Both ends are inclusive, and endIndex must exceed startIndex, so a
					// single-element range is rejected. Example: start 2, end 5 gives bound 4 and
					// returns entries 2, 3, 4 and 5.
					VehiclePositionXYZ[] result = new VehiclePositionXYZ[bound];

					for (int i = startIndex;
						i < bound + startIndex; i++)
					{
						Vector3 pos = MovementUtility.posData[i];
						result[i - startIndex] = new VehiclePositionXYZ
						{
							Id = i,
							X = pos.x,
							Y = pos.y,
							Z = pos.z
						};
					}

					return result;
				}
				Debug.Log(
					"Info: VehicleModule::GetPosByIndex(int start, int end):Index out of bounds.");
				return Response.AsJson("Index out of range",
					HttpStatusCode.UnprocessableEntity);
			}
			catch (Exception e)
			{
				Debug.Log(
					"Exception: VehicleModule::GetPosByIndex(int start, int end):" +
					e.Message);
				return Response.AsJson(e.Message, HttpStatusCode.InternalServerError);
			}
		}

		/// <summary>
		///     Fetches vehicle's position in LLA format with the use of slicing
		/// </summary>
		/// <param name="startIndex">Start index of data to fetch from</param>
		/// <param name="endIndex">End index of data to fetch from</param>
		/// <returns>Response</returns>
		private object GetPosLLAByIndex(int startIndex, int endIndex)
		{
			try
			{
				int length = MovementUtility.posData.Capacity;
				//Position's index must be in the size range of the array
				if (length > startIndex && startIndex > -1 &&
				    endIndex > startIndex && endIndex < length)
				{
					//Do +1 since if end - start = 1, it means loop runs one time. But it should run two times
					int bound = endIndex - startIndex + 1;

					// Same inclusive range rule as the XYZ slice; each entry is converted against
					// GPSUtility.Origin.
					VehiclePositionLLA[] result = new VehiclePositionLLA[bound];

					for (int i = startIndex;
						i < bound + startIndex; i++)
					{
						GPSUtility.LatLongAltData pos = GPSUtility.XYZToLatLongAlt(
							MovementUtility.posData[i],
							GPSUtility.Origin);
						result[i - startIndex] = new VehiclePositionLLA
						{
							Id = i,
							Data = pos
						};
					}

					return result;
				}

				Debug.Log("Info: VehicleModule::GetPosByIndex(int start, int end):Index out of bounds.");
				return Response.AsJson("Index out of range",
					HttpStatusCode.UnprocessableEntity);
			}
			catch (Exception e)
			{
				Debug.Log(
					"Exception: VehicleModule::GetPosByIndex(int start, int end):" +
					e.Message);
				return Response.AsJson(e.Message, HttpStatusCode.InternalServerError);
			}
		}

		/// <summary>
		///     Fetches the length of the position data structure
		/// </summary>
		/// <returns>Response</returns>
		private object GetPosLength()
		{
			try
			{
				// Reports Capacity, the same bound the index routes check against.
				return new VehicleArrayLength
				{
					length = MovementUtility.posData.Capacity
				};
			}
			catch (Exception e)
			{
				Debug.Log("Exception: VehicleModule::GetPosLength():" + e.Message);
				return Response.AsJson(e.Message, HttpStatusCode.InternalServerError);
			}
		}

		/// <summary>
		///     Logs information about recieved posiiton to console
		/// </summary>
		/// <param name="v">Position object holding the data</param>
		private void LogXYZPosition(VehiclePositionXYZ v)
		{
			string text = String.Format("id:{0}, x:{1}, y:{2}, z:{3}", v.Id, v.X, v.Y, v.Z);
			Debug.Log(text);
		}

		/// <summary>
		///     Handles updating of vehicle position in XYZ format
		/// </summary>
		/// <param name="response">Data to pass to Nancy</param>
		/// <param name="vehiclePosition">Position object holding the data</param>
		/// <returns>Bool</returns>
		private bool InternalUpdatePosXYZ(out Response response,
			VehiclePositionXYZ vehiclePosition)
		{
			Debug.Log("Trying Update Position " + vehiclePosition.Id);

			// The Id is checked against rotData capacity, and the position is queued rather than
			// written directly. A false return leaves response null.
			int buffersLength = MovementUtility.rotData.Capacity;

			if (buffersLength > vehiclePosition.Id &&
			    vehiclePosition.Id > -1)
			{
				LogXYZPosition(vehiclePosition);
				TaskUtility.vehiclePosQueue.Enqueue(vehiclePosition);
				// The response is sent once the position is queued, echoing what was received.
				response = Response.AsJson(vehiclePosition, HttpStatusCode.OK);
				return true;
			}
			response = null;
			return false;
		}

		/// <summary>
		///     Handles updating of vehicle position in XYZ format.
		/// </summary>
		/// <returns>Response</returns>
		private Response UpdatePositionXYZ()
		{
			try
			{
				// Binding errors land in the catch and return 500.
				VehiclePositionXYZ vehiclePosition = this.Bind<VehiclePositionXYZ>();

				if (InternalUpdatePosXYZ(out Response response, vehiclePosition))
				{
					return response;
				}

				Debug.Log(
					"Info: VehicleModule::UpdatePosition():Index out of bounds.");
				return Response.AsJson("Index out of range",
					HttpStatusCode.UnprocessableEntity);
			}
			catch (Exception e)
			{
				Debug.Log("Exception: VehicleModule::UpdatePosition(): " + e.Message);
				return Response.AsJson(e.Message, HttpStatusCode.InternalServerError);
			}
		}

		/// <summary>
		///     Handles updating of vehicle position in XYZ format by looping through
		///     the array.
		/// </summary>
		/// <returns>Response</returns>
		private Response UpdatePositionXYZGroup()
		{
			try
			{
				PosXYZGroup data = this.Bind<PosXYZGroup>();
				// Entries before an out-of-range one are already queued when the 422 is returned,
				// so a failed batch can be partly queued.
				foreach (var pos in data.positions)
				{
					if (InternalUpdatePosXYZ(out Response response, pos))
					{
						continue;
					}

					Debug.Log(
						"Info: VehicleModule::UpdatePosition():Index out of bounds.");
					return Response.AsJson("Index out of range",
						HttpStatusCode.UnprocessableEntity);
				}

				// A fully valid batch answers 202 Accepted rather than 200.
				return Response.AsJson("Success",
					HttpStatusCode.Accepted);
			}
			catch (Exception e)
			{
				Debug.Log("Exception: VehicleModule::UpdatePosition(): " + e.Message);
				return Response.AsJson(e.Message, HttpStatusCode.InternalServerError);
			}
		}

		/// <summary>
		///     Handles updating of vehicle position in LLA format
		/// </summary>
		/// <param name="response">Data to pass to Nancy</param>
		/// <param name="vehiclePositionLLA">Position object holding the data</param>
		/// <returns>Bool</returns>
		private bool InternalUpdatePosLLA(out Response response,
			VehiclePositionLLA vehiclePositionLLA)
		{
			Debug.Log("Trying Update Position " + vehiclePositionLLA.Id);

			int buffersLength = MovementUtility.rotData.Capacity;

			if (buffersLength > vehiclePositionLLA.Id &&
			    vehiclePositionLLA.Id > -1)
			{
				// The queue only takes XYZ, so LLA input is converted against GPSUtility.Origin
				// first.
				UnityEngine.Vector3 xyz
					= GPSUtility.LatLongAltToXYZ(vehiclePositionLLA.Data, GPSUtility.Origin);
				VehiclePositionXYZ vehiclePosition = new VehiclePositionXYZ
				{
					Id = vehiclePositionLLA.Id,
					X = xyz.x,
					Y = xyz.y,
					Z = xyz.z
				};

				LogXYZPosition(vehiclePosition);


				TaskUtility.vehiclePosQueue.Enqueue(vehiclePosition);
				response = Response.AsJson(vehiclePosition, HttpStatusCode.OK);
				return true;
			}
			response = null;
			return false;
		}

		/// <summary>
		///     Handles updating of vehicle position in LLA format.
		/// </summary>
		/// <returns>Response</returns>
		private Response UpdatePositionLLA()
		{
			try
			{
				VehiclePositionLLA vehiclePositionLLA
					= this.Bind<VehiclePositionLLA>();

				if (InternalUpdatePosLLA(out Response response,
					vehiclePositionLLA))
				{
					return response;
				}

				Debug.Log(
					"Info: VehicleModule::UpdatePosition():Index out of bounds.");
				return Response.AsJson("Index out of range",
					HttpStatusCode.UnprocessableEntity);
			}
			catch (Exception e)
			{
				Debug.Log("Exception: VehicleModule::UpdatePosition(): " + e.Message);
				return Response.AsJson(e.Message, HttpStatusCode.InternalServerError);
			}
		}

		/// <summary>
		///     Handles updating of vehicle position in LLA format by looping through
		///     the array.
		/// </summary>
		/// <returns>Response</returns>
		private Response UpdatePositionLLAGroup()
		{
			try
			{
				PosLLAGroup data = this.Bind<PosLLAGroup>();

				foreach (var group in data.positions)
				{
					// Same partial-queue behaviour as the XYZ batch: earlier entries stay queued
					// if a later one is out of range.
					if (InternalUpdatePosLLA(out Response response,
						group))
					{
						continue;
					}

					Debug.Log(
						"Info: VehicleModule::UpdatePosition():Index out of bounds.");
					return Response.AsJson("Index out of range",
						HttpStatusCode.UnprocessableEntity);
				}

				return Response.AsJson("Success",
					HttpStatusCode.Accepted);
			}
			catch (Exception e)
			{
				Debug.Log("Exception: VehicleModule::UpdatePosition(): " + e.Message);
				return Response.AsJson(e.Message, HttpStatusCode.InternalServerError);
			}
		}

		/// <summary>
		///     Fetches all vehicle rotation data 
		/// </summary>
		/// <returns>Response</returns>
		private object GetRotAll()
		{
			try
			{
				// Results carry W, X, Y and Z, with Id as the index in rotData.
				Quaternion[] rotData = MovementUtility.rotData.ToArray();
				int length = rotData.Length;

				VehicleRotation[] result = new VehicleRotation[length];
				for (int i = 0; i < length; i++)
				{
					VehicleRotation pos = new VehicleRotation
					{
						Id = i,
						W = rotData[i].w,
						X = rotData[i].x,
						Y = rotData[i].y,
						Z = rotData[i].z
					};
					result[i] = pos;
				}
				return result;
			}
			catch (Exception e)
			{
				Debug.Log("Exception: VehicleModule::GetRotAll():" + e.Message);
				return Response.AsJson(e.Message, HttpStatusCode.InternalServerError);
			}
		}

		/// <summary>
		///     Fetches vehicle rotation data by index
		/// </summary>
		/// <param name="index">Index of the vehicle to fetch</param>
		/// <returns>Response</returns>
		private object GetRotByIndex(int index)
		{
			try
			{
				// Same Capacity bound as the position routes.
				int length = MovementUtility.rotData.Capacity;
				//ID must be in the size range of the array
				if (length > index && index > -1)
				{
					Quaternion rot = MovementUtility.rotData[index];
					VehicleRotation vehicleRot
						= new VehicleRotation
						{
							Id = index,
							W = rot.w,
							X = rot.x,
							Y = rot.y,
							Z = rot.z
						};


					return vehicleRot;
				}
				Debug.Log(
					"Info: VehicleModule::GetRotByIndex(int index):Index out of bounds.");
				return Response.AsJson("Index out of range",
					HttpStatusCode.UnprocessableEntity);
			}
			catch (Exception e)
			{
				Debug.Log("Exception: VehicleModule::GetRotByIndex(int index):" +
				          e.Message);
				return Response.AsJson(e.Message, HttpStatusCode.InternalServerError);
			}
		}

		/// <summary>
		/// Fetches a slices of vehicle rotation data between start index and end index
		/// </summary>
		/// <param name="startIndex">Start index of data to fetch from</param>
		/// <param name="endIndex">End index of data to fetch from</param>
		/// <returns>Response</returns>
		private object GetRotByIndex(int startIndex, int endIndex)
		{
			try
			{
				int length = MovementUtility.rotData.Capacity;
				//ID must be in the size range of the array
				if (length > startIndex && startIndex > -1 &&
				    endIndex > startIndex && endIndex < length)
				{
					//Do +1 since if end - start = 1, it means loop runs one time. But it should run two times
					int bound = endIndex - startIndex + 1;

					// Inclusive range as in the position slices, e.g. start 0, end 1 returns two
					// rotations.
					VehicleRotation[] result = new VehicleRotation[bound];

					for (int i = startIndex;
					     i < bound + startIndex; i++)
					{
						Quaternion rot = MovementUtility.rotData[i];
						result[i - startIndex] = new VehicleRotation
						{
							Id = i,
							W = rot.w,
							X = rot.x,
							Y = rot.y,
							Z = rot.z
						};
					}

					return result;
				}

				Debug.Log("Info: VehicleModule::GetRotByIndex(int start, int end):Index out of bounds.");
				return Response.AsJson("Index out of range",
					HttpStatusCode.UnprocessableEntity);
			}
			catch (Exception e)
			{
				Debug.Log(
					"Exception: VehicleModule::GetRotByIndex(int start, int end):" +
					e.Message);
				return Response.AsJson(e.Message, HttpStatusCode.InternalServerError);
			}
		}

		/// <summary>
		///     Fetches length of the rotation data structure
		/// </summary>
		/// <returns>Response</returns>
		private object GetRotLength()
		{
			try
			{
				// Capacity, matching the bound checked by the rotation routes.
				return new VehicleArrayLength
				{
					length = MovementUtility.rotData.Capacity
				};
			}
			catch (Exception e)
			{
				Debug.Log("Exception: VehicleModule::GetRotLength():" + e.Message);
				return Response.AsJson(e.Message, HttpStatusCode.InternalServerError);
			}
		}
		#endregion
	}
}
