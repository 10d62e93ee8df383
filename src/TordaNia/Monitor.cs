/*
 * Implements ISimulatorMonitor as a MarshalByRefObject, so remote or cross-domain callers reach
 * this instance by reference. Every member here is a stub. Each bool-returning method returns
 * false and ignores its arguments. GetDeviceList returns null, and the void methods do nothing. As
 * a result, a caller always sees no devices or cubies and every create, open, close, latch or
 * property request reports failure.
 */
using System;
using System.Collections;

using TordaNiaLib.TordaNiaMonitor;

namespace TordaNia
{
	public class Monitor : MarshalByRefObject, ISimulatorMonitor
	{
		#region ISimulatorMonitor Members

		public bool SetDeviceProperties(System.Collections.IDictionary properties)
		{
			return false;
		}

		public bool LoadDeviceSet(string filename)
		{
			return false;
		}

		public bool IsDeviceSetLoaded()
		{
			// Stays false even after LoadDeviceSet or CreateDeviceSet is called, since neither
			// records anything.
			return false;
		}

		public bool CreateCubie(uint deviceID, uint position, System.Collections.IDictionary properties)
		{
			return false;
		}

		public bool IsAnyCubieOpen()
		{
			return false;
		}

		public bool CloseCubie(uint deviceID, uint position)
		{
			return false;
		}

		public bool OpenCubie(uint deviceID, uint position)
		{
			return false;
		}

		public bool IsCubieOpen(uint deviceID, uint position)
		{
			return false;
		}

		public bool IsCubiePresent(uint deviceID, uint position)
		{
			return false;
		}

		public bool IsDeviceOpen(uint deviceID)
		{
			return false;
		}

		public void CloseAllDevices()
		{
		}

		public bool CloseDevice(uint deviceID)
		{
			return false;
		}

		public bool CreateDevice(uint deviceID, ushort deviceType, System.Collections.IDictionary properties)
		{
			return false;
		}

		/// <summary>
		/// Returns null rather than an empty list, so a caller must check for null before
		/// enumerating.
		/// </summary>
		public System.Collections.SortedList GetDeviceList()
		{
			return null;
		}

		public void CloseDeviceSet()
		{
		}

		public bool IsCubieLatched(uint deviceID, uint position)
		{
			return false;
		}

		public bool OpenDeviceToTarget(uint deviceID)
		{
			return false;
		}

		public bool CreateDeviceSet(string filename)
		{
			return false;
		}

		public void LatchAllCubies()
		{
		}

		public void CloseAllCubies()
		{
		}

		public bool ReleaseCubie(uint deviceID, uint position)
		{
			return false;
		}

		/// <summary>
		/// Latching reports failure, and IsCubieLatched likewise always answers false, so the two
		/// stay consistent.
		/// </summary>
		public bool LatchCubie(uint deviceID, uint position)
		{
			return false;
		}

		public bool IsAnyDeviceOpen()
		{
			return false;
		}

		public bool SetCubieProperties(uint deviceID, uint position, System.Collections.IDictionary properties)
		{
			return false;
		}

		public bool OpenDevice(uint deviceID)
		{
			return false;
		}

		#endregion
	}
}
