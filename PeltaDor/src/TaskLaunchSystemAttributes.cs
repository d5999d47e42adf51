/*
 * Declares marker attributes. VoidAttribute carries command names, a stored procedure name and a
 * device code, and GetAttribute finds it on methods by name.
 */
using System;

namespace PeltaDor
{
	/// <summary>
	/// Описывает метод
	/// </summary>
	public class VoidAttribute : Attribute
	{
		public string CommandName { get; set; }

		public string CSDCommandName { get; set; }

		public string StoredProcedureName { get; set; }

		public Int32 DeviceCode { get; set; }
	}
	public class EntryPoint : Attribute
	{}
	public class ExecClass : Attribute
	{
		public UInt32[] Info { get; set; }
	}
}
