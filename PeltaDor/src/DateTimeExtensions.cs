using System;

namespace PeltaDor {
	/// <summary>
	///     Описывает в себе возможности, для конвертации даты и времени из различных источников, предосталвяя
	///     удобные расширения для работы с объктами
	/// </summary>
	/// <example>
	///     <h1>Часто используемые варианты</h1>
	///     <code>
    /// uint i = 342;
    /// DateTime var = i.XFConvertUnixTimeStampToDateTime();
    /// </code>
	/// </example>
	public static class DateTimeExtensions {
		/// <summary>
		/// Конвертирует время из формата UNIX
		/// </summary>
		/// <param name="timeStamp"></param>
		/// <returns></returns>
		public static DateTime XFConvertUnixTimeStampToDateTime(this UInt32 timeStamp) {
			// This is the Unix epoch. The kind is Unspecified, so callers must treat the result as
			// UTC themselves.
			DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
			// Any uint fits, and the largest value gives a date in 2106.
			dtDateTime = dtDateTime.AddSeconds(timeStamp);
			return dtDateTime;
		}
	}
}
