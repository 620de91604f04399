/*
 * Data contracts that DataContractJsonSerializer fills from the service's JSON replies: XDisk
 * reads lists of Storage_info, XCPU reads CPU_info and XDebug reads Trigger_State. Each DataMember
 * name is the exact JSON key, so a renamed property still binds to its key.
 */
using System;
using System.Runtime.Serialization;

namespace SyvaNo.OverClock.ActiveX
{
	[DataContract]
	public class Storage_info
	{
		[DataMember(Name = "disk_index")]
		public uint disk_index
		{
			get; set;
		}

		[DataMember(Name = "name")]
		public string name
		{
			get; set;
		}

		[DataMember(Name = "type")]
		public uint type
		{
			get; set;
		}

		[DataMember(Name = "read")]
		public UInt64 read
		{
			get; set;
		}

		[DataMember(Name = "write")]
		public UInt64 write
		{
			get; set;
		}
	}

	[DataContract]
	public class CPU_info
	{
		[DataMember(Name = "cpu_usage")]
		public double cpu_usage
		{
			get; set;
		}
	}

	[DataContract]
	public class Trigger_State
	{
		[DataMember(Name = "cpu_bclk")]
		public uint cpu_bclk
		{
			get; set;
		}

		[DataMember(Name = "cpu_ratio")]
		public uint cpu_ratio
		{
			get; set;
		}

		[DataMember(Name = "cpu_idle")]
		public uint cpu_idle
		{
			get; set;
		}

		[DataMember(Name = "cpu_perf_boost")]
		public uint cpu_perf_boost
		{
			get; set;
		}

		/// <summary>
		/// Unlike the other trigger fields this one is a string, and XDebug resets it to "0" rather
		/// than 0.
		/// </summary>
		[DataMember(Name = "sys_pwr")]
		public string sys_pwr
		{
			get; set;
		}
	}
}
